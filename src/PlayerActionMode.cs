/// <summary>
/// Player action modes covering tools, views and pause toggles; Select is zero, so an unset mode
/// reads as Select.
/// </summary>
public enum PlayerActionMode
{
	Select,
	Build,
	Research,
	Menu,
	Remove,
	Economy,
	Production,
	Workers,
	Inventory,
	Pause,
	Unpause,
	ToggleGridView,
	ViewDefault,
	ViewWater,
	ViewSteam,
	ViewMana,
	ViewOmni,
	ViewMining,
	ViewGrid,
	Move,
	GoodsSupply,
	ShowIdleWorkers,
	BlockSelect,
	ColumnSelect,
	Tools,
	PickUpItem
}
