// Stand-in for the engine's Canvas: holds its scale factor; ForceUpdateCanvases brings every CanvasScaler's scale up to date.
using UnityEngine.UI;

namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;

		public static void ForceUpdateCanvases()
		{
			CanvasScaler.ApplyAll();
		}
	}
}
