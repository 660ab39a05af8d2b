/// <summary>
/// Sound effect identifiers; None is 0 and the rest are numbered implicitly from 1 in declared
/// order.
/// </summary>
public enum SoundEffectType
{
	None,
	ButtonPressDown,
	ButtonPressUp,
	CloseMenu,
	OpenMenu,
	ObjectHover,
	RotateCursor,
	ActivateSwitch,
	BarrierGateDown,
	BarrierGateUp,
	BuildBlock,
	BuildBuilding,
	DestroyBlock,
	DestroyBuilding,
	DestroyWoodBlock,
	PlaceFootPath,
	PlaceRoad,
	PlaceWoodStructure,
	PlaceBuildingError,
	RemoveWorker,
	SpawnWorker,
	SellGoods,
	TerrainDig,
	UpgradeBuilding,
	Crusher,
	House,
	Market,
	ConnectLogic,
	DisconnectLogic,
	BeginPlacePath,
	ConfirmCommand,
	/// <summary>
	/// Last member, implicitly 31; inserting a member earlier renumbers every member after it.
	/// </summary>
	CompleteTutorialStep
}
