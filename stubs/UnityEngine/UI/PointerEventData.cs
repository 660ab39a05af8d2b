// Stand-in for the UI toolkit's PointerEventData: the pointer event handed to the handler interfaces.
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public enum InputButton
		{
			Left = 0
		}

		public PointerEventData(EventSystem eventSystem)
		{
		}

		public InputButton button { get; set; } = InputButton.Left;
	}
}
