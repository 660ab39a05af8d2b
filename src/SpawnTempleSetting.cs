/// <summary>
/// Three-state temple spawn setting: None is implicitly 0, which sits between Off at -1 and On at
/// 1.
/// </summary>
public enum SpawnTempleSetting
{
	None,
	Off = -1,
	On = 1
}
