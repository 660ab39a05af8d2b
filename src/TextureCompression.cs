/// <summary>
/// Texture compression levels; note that Low is 3, numbered after High at 2.
/// </summary>
public enum TextureCompression
{
	None,
	Normal,
	High,
	Low
}
