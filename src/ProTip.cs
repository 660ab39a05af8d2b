/// <summary>
/// Tip topics, from Welcome through MarketCenters in declared order; None is zero, the default of
/// any unset ProTip field.
/// </summary>
public enum ProTip
{
	None,
	Welcome,
	WorkerDrag,
	Chutes,
	Belts,
	ClearChutes,
	SharedInventory,
	Happiness,
	Scaffolds,
	WorkerAllocation,
	Farming,
	Rails,
	RailStops,
	Logistics,
	SteamPower,
	MineShafts,
	ManaTransmission,
	ManaPower,
	TerrainTools,
	MoveTool,
	RotateTool,
	CopyCursor,
	ItemFilter,
	HouseCapacity,
	AddItemToHotbar,
	SelectHotbarPresets,
	MultipleActiveRecipes,
	CostRefund,
	Omnistones,
	MarketRoadNetwork,
	MarketLinkClosest,
	ItemQualityTiers,
	MarketUpgrades,
	MarketCenters
}
