/// <summary>
/// A Building subclass that adds no members of its own.
/// </summary>
public class SteamPowerPlant : Building
{
}
