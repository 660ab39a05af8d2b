/// <summary>
/// Search field actions Changed, Submitted and Escaped, with None as the zero default.
/// </summary>
public enum SearchFieldAction
{
	None,
	Changed,
	Submitted,
	Escaped
}
