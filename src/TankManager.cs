/// <summary>
/// Shared sizes of the water tank simulation.
/// </summary>
public static class TankManager
{
	/// <summary>
	/// Number of flow directions a water column keeps: the four compass directions.
	/// </summary>
	public static int flowDirMax = 4;
}
