/// <summary>
/// Terrain texture kinds; Default is 0, then six named textures through Snow at 6.
/// </summary>
public enum TerrainTextureType
{
	Default,
	Sand,
	DarkGrass,
	Stone,
	Mud,
	Lava,
	Snow
}
