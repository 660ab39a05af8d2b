/// <summary>
/// Selection outcome, Valid or Invalid, with None as the zero default.
/// </summary>
public enum SelectionResult
{
	None,
	Valid,
	Invalid
}
