/// <summary>
/// Terrain display modes from Hidden through two preview variants to Full, after None at 0.
/// </summary>
public enum TerrainDisplayType
{
	None,
	Hidden,
	PreviewBlank,
	PreviewWithDummyResources,
	Full
}
