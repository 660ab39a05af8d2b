// Stand-in for the UI toolkit's LayoutElement: holds the sizes it asks of its layout group (-1 for none).
namespace UnityEngine.UI
{
	public class LayoutElement : MonoBehaviour
	{
		public float minHeight { get; set; } = -1f;

		public float preferredWidth { get; set; } = -1f;
	}
}
