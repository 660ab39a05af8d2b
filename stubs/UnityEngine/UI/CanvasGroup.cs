// Stand-in for the engine's CanvasGroup: holds the alpha it applies to its children's UI.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}
