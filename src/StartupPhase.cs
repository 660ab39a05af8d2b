/// <summary>
/// Startup phases in declared order, from None at 0 through Complete at 6.
/// </summary>
public enum StartupPhase
{
	None,
	LoadManagers,
	LoadPlatform,
	LoadCamera,
	LoadPreferencesAndLanguage,
	LoadBiomes,
	Complete
}
