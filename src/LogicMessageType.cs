/// <summary>
/// Kinds of logic message; None is zero, the default of any unset field.
/// </summary>
public enum LogicMessageType
{
	None,
	ActiveState,
	NumberValue,
	Push,
	SetNumericValue
}
