/// <summary>
/// Tooltip kinds; Default, not None, is the zero value, with None at 1.
/// </summary>
public enum TooltipType
{
	Default,
	None,
	SatisfactionCategory
}
