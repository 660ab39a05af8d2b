/// <summary>
/// Terrain function kinds: None at 0, then six function types from Stack to Scale.
/// </summary>
public enum TerrainFunctionType
{
	None,
	Stack,
	Comparator,
	Constant,
	EaseSquare,
	Noise,
	Scale
}
