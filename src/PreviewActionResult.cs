/// <summary>
/// Valid is 0, so an unset result reads as valid.
/// </summary>
public enum PreviewActionResult
{
	Valid,
	Invalid
}
