// Stand-in for the UI toolkit's Text: holds its string and alignment; draws nothing.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		private string content = "";

		// Null is kept as the empty string.
		public string text
		{
			get { return content; }
			set { content = value ?? ""; }
		}

		public TextAnchor alignment { get; set; }
	}
}
