/// <summary>
/// Map size choices whose codes rise from ExtremeSmall to Infinite; None is zero.
/// </summary>
public enum MapSizeType
{
	None,
	ExtremeSmall,
	Small,
	Medium,
	Large,
	ExtremeLarge,
	Infinite
}
