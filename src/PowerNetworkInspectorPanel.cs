/// <summary>
/// Panel for inspecting a power network; the menu hides it with the rest when it resets.
/// </summary>
public class PowerNetworkInspectorPanel : MenuPanel
{
}
