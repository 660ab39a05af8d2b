// Stand-in for the UI toolkit's Graphic: the colour and raycast flag that Text and Image share; draws nothing.
namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;

		public bool raycastTarget { get; set; } = true;
	}
}
