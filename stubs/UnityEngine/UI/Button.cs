// Stand-in for the UI toolkit's Button: a Selectable; what a click on it calls is scene data, not written.
namespace UnityEngine.UI
{
	public class Button : Selectable
	{
	}
}
