/// <summary>
/// Two enums, preview material kinds and preview kinds, each with None as its zero default.
/// </summary>
public enum PreviewMaterialType
{
	None,
	Valid,
	Invalid,
	Neutral,
	Watered,
	ValidOverlay
}
public enum PreviewType
{
	None,
	Default,
	BuildPath,
	Pipe,
	RevealTerrain,
	AddLogicLink,
	RemoveLogicLink,
	SelectSensorOffset,
	RemoveSensorOffset,
	Move,
	ItemDropoff,
	ItemPickup,
	Harvest,
	Supply,
	AttachToParentMover
}
