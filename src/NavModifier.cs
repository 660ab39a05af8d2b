/// <summary>
/// Modifiers on navigation; None is zero, the default of any unset field.
/// </summary>
public enum NavModifier
{
	None,
	Unwalkable,
	Difficult,
	GateBlocked,
	WaterBlocked,
	OverheadBlocked
}
