/// <summary>
/// Rendering map choices: Standard, which is the zero default, or Custom.
/// </summary>
public enum RenderingMaps
{
	Standard,
	Custom
}
