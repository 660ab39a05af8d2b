// Stand-in for the UI toolkit's ScrollRect: holds the content it scrolls; no scrolling headless.
namespace UnityEngine.UI
{
	public class ScrollRect : MonoBehaviour
	{
		[SerializeField]
		private RectTransform m_Content;

		public RectTransform content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}
	}
}
