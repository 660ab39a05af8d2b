// Stand-in for the UI toolkit's layout groups: they hold their settings; children are not arranged headless.
namespace UnityEngine.UI
{
	public class LayoutGroup : MonoBehaviour
	{
	}

	public class VerticalLayoutGroup : LayoutGroup
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		private int count = 2;

		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);

		// At least 1.
		public int constraintCount
		{
			get { return count; }
			set { count = value < 1 ? 1 : value; }
		}
	}
}
