/// <summary>
/// Terrain cost modifiers: None at 0 and Hill at 1.
/// </summary>
public enum TerrainCostModifier
{
	None,
	Hill
}
