/// <summary>
/// Starting-state choices, with None as the zero default before five named presets.
/// </summary>
public enum StartState
{
	None,
	Default,
	Farming,
	Machines,
	Magic,
	Custom
}
