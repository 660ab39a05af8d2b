/// <summary>
/// Ways a load can start; None comes first, so it is zero and the default value.
/// </summary>
public enum LoadMethod
{
	None,
	Full,
	StartingMapInitial,
	ScenarioInitial
}
