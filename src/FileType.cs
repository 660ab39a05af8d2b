/// <summary>
/// File kinds with explicit codes, from None at 0 to Blueprint at 7.
/// </summary>
public enum FileType
{
    None = 0,
    SaveFile = 1,
    ResourceConfig = 2,
    StartingMap = 3,
    Biome = 4,
    Scenario = 5,
    RuleSet = 6,
    Blueprint = 7,
}
