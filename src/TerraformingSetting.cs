/// <summary>
/// Two-valued terraforming setting; Default is 0 and Off is 1.
/// </summary>
public enum TerraformingSetting
{
	Default,
	Off
}
