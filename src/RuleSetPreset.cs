/// <summary>
/// Rule set presets; LoadedFile and Custom are negative, None is zero, and named presets run from 1
/// to 8.
/// </summary>
public enum RuleSetPreset
{
	LoadedFile = -2,
	Custom = -1,
	None = 0,
	Default = 1,
	Creative = 2,
	Advanced = 3,
	RailMania = 4,
	BeltMania = 5,
	PipeMania = 6,
	DeliveryChallenge = 7,
	BigCity = 8
}
