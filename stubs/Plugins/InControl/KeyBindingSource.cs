// Stand-in for InControl's KeyBindingSource: a binding to a keyboard key combination.
namespace InControl
{
	public class KeyBindingSource : BindingSource
	{
		public KeyBindingSource(params Key[] keys)
		{
			Control = new KeyCombo(keys);
		}

		public KeyCombo Control { get; private set; }

		public override string Name
		{
			get { return Control.Name; }
		}

		/// <summary>
		/// A text token, while InControl saves its bindings in binary.
		/// </summary>
		internal override string SaveToken
		{
			get { return "Key:" + string.Join("+", Control.Keys); }
		}

		public override bool Equals(object obj)
		{
			return obj is KeyBindingSource other && other.Control == Control;
		}

		public override int GetHashCode()
		{
			return Control.GetHashCode();
		}
	}
}
