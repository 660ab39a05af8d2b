//################################
// Namespaces
//################################
using UnityEngine;



/// <summary>
/// Codes count up from None at 0, so Select is 1 and ModifyTerrainHeight is 19.
/// </summary>
public enum CursorTool
{
	None,
	Select,
	BlockUp,
	BlockDown,
	FlattenUp,
	FlattenDown,
	Water,
	RemoveResource,
	RemoveBlock,
	RemoveBlockFilter,
	Move,
	Cancel,
	CameraLook,
	PaintTerrain,
	GrowGrass,
	CutGrass,
	SelectBlock,
	SelectColumn,
	PickUpItem,
	ModifyTerrainHeight,
	// Appended so the codes above stay.
	BulldozeAll,
	/// <summary>
	/// SelectedForDestroy takes code 21, after BulldozeAll at 20.
	/// </summary>
	SelectedForDestroy
}
