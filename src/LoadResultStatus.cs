/// <summary>
/// Outcome of a load; OK is zero, so a default-initialized status reads as OK.
/// </summary>
public enum LoadResultStatus
{
	OK,
	NoSaveFileFound,
	Error
}
