// Stand-in for the UI toolkit's GraphicRaycaster: a marker on a canvas; no raycasts headless.
namespace UnityEngine.UI
{
	public class GraphicRaycaster : MonoBehaviour
	{
	}
}
