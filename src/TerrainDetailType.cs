/// <summary>
/// Terrain detail kinds: None at 0 and Grass at 1.
/// </summary>
public enum TerrainDetailType
{
	None,
	Grass
}
