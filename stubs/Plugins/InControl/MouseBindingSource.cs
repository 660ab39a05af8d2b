// Stand-in for InControl's MouseBindingSource and Mouse: a binding to a mouse button or the scroll wheel.
namespace InControl
{
	/// <summary>
	/// Only five controls, without InControl's None, pointer axes or extra buttons, so the numbers
	/// behind these values differ from InControl's.
	/// </summary>
	public enum Mouse
	{
		LeftButton,
		RightButton,
		MiddleButton,
		PositiveScrollWheel,
		NegativeScrollWheel
	}

	public class MouseBindingSource : BindingSource
	{
		public MouseBindingSource(Mouse mouseControl)
		{
			Control = mouseControl;
		}

		public Mouse Control { get; private set; }

		public override string Name
		{
			get
			{
				switch (Control)
				{
					case Mouse.LeftButton: return "Left Mouse Button";
					case Mouse.RightButton: return "Right Mouse Button";
					case Mouse.MiddleButton: return "Middle Mouse Button";
					case Mouse.PositiveScrollWheel: return "Scroll Up";
					case Mouse.NegativeScrollWheel: return "Scroll Down";
					default: return Control.ToString();
				}
			}
		}

		internal override string SaveToken
		{
			get { return "Mouse:" + Control; }
		}

		public override bool Equals(object obj)
		{
			return obj is MouseBindingSource other && other.Control == Control;
		}

		public override int GetHashCode()
		{
			return (int)Control;
		}
	}
}
