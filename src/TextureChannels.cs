/// <summary>
/// Texture channel layouts: RGBA is the zero default and RGB is 1.
/// </summary>
public enum TextureChannels
{
	RGBA,
	RGB
}
