// Stand-in for the UI toolkit's Image: holds its sprite and fill amount (0 to 1); draws nothing.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		private float fill = 1f;

		public Sprite sprite { get; set; }

		public float fillAmount
		{
			get { return fill; }
			set { fill = value < 0f ? 0f : (value > 1f ? 1f : value); }
		}
	}
}
