/// <summary>
/// A building that spawners on the same object hand their items to (Spawner.parentDepot).
/// </summary>
public class Depot : Building
{
}
