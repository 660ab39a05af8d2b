//################################
// Namespaces
//################################
using UnityEngine;



/// <summary>
/// Directional values that are relevant to blocks are mapped for convenience.
/// *NOTE: Remember to update the BlockDirection class when changes are made.
/// </summary>
public enum BlockDir
{
	// (0) North
	N,
	// (1) South
	S,
	// (2) East
	E,
	// (3) West
	W,
	// (4) Northeast
	NE,
	// (5) Southeast
	SE,
	// (6) Southwest
	SW,
	// (7) Northwest
	NW,
	// (8) Up
	Up,
	// (9) Down
	Down,
	// (10) Center.  *Important for elevator logic
	Center,
}
