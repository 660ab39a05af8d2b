/// <summary>
/// Bit indices in a connector's neighbor flags, as GameUtility.SetFlag and IsFlagSet take them:
/// bit 1 marks a linkable building in front (an inlet), bit 2 one behind (an outlet).
/// </summary>
public enum NeighborFlag
{
	Inlet_0 = 1,
	Outlet_0 = 2
}
