/// <summary>
/// Blend operations for terrain generation: Add, Multiply, Min and Max, after None at 0.
/// </summary>
public enum TerrainGenBlend
{
	None,
	Add,
	Multiply,
	Min,
	Max
}
