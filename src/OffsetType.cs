/// <summary>
/// Kinds of offset; None is zero, the default of any unset field.
/// </summary>
public enum OffsetType
{
	None,
	BlockHalf,
	BlockMax,
	TerrainAverage,
	WaterAligned,
	BlockAverage
}
