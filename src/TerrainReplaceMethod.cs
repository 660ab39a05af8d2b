/// <summary>
/// Terrain replacement methods, with None at 0 before three named methods.
/// </summary>
public enum TerrainReplaceMethod
{
	None,
	FlattenToCornerAverage,
	ClampToBlockMax,
	Replace
}
