public enum NavPathType
{
	/// <summary>
	/// Zero means no path type.
	/// </summary>
	None,
	TerrainGrass,
	FootPath,
	Road,
	Rail,
	Chute,
	WaterDuct,
	ConveyorBelt,
	ManaPipe,
	WaterPower,
	SteamPipe,
	Unwalkable,
	OceanSurface,
	OceanShore,
	MineShaft,
	// Appended so the codes above stay.
	BuildingAccess,
	Custom
}
