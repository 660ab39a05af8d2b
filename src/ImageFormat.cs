/// <summary>
/// Image file formats with explicit codes: PNG 0 and TGA 1.
/// </summary>
public enum ImageFormat
{
	PNG = 0,
	TGA = 1
}
