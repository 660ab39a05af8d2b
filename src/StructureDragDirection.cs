/// <summary>
/// Drag directions: None, then Origin, then the axes in the order X, Z, Y.
/// </summary>
public enum StructureDragDirection
{
	None,
	Origin,
	X,
	Z,
	Y
}
