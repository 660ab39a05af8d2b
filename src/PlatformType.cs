/// <summary>
/// Platforms; Standalone is zero, so it is the default value of this enum.
/// </summary>
public enum PlatformType
{
	Standalone,
	Steam
}
