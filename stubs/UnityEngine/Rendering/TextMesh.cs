// Stand-in for the engine's TextMesh and its text layout enums: the text and its look, held; nothing is drawn.
namespace UnityEngine
{
	public enum TextAnchor
	{
		MiddleCenter = 4
	}

	public enum TextAlignment
	{
		Center = 1
	}

	public class TextMesh : Component
	{
		private string shownText = "";
		private Color tint = new Color(1f, 1f, 1f, 1f);

		public string text
		{
			get { return shownText; }
			set { shownText = value; }
		}

		/// <summary>0 means the font's own size.</summary>
		public int fontSize { get; set; }

		public TextAlignment alignment { get; set; }

		public TextAnchor anchor { get; set; }

		public Color color
		{
			get { return tint; }
			set { tint = value; }
		}
	}
}
