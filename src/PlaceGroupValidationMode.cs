/// <summary>
/// Group placement validation modes: None, which is the zero default, or Full.
/// </summary>
public enum PlaceGroupValidationMode
{
	None,
	Full
}
