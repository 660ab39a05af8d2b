/// <summary>
/// One planned piece of a path being drawn with the cursor, created together once the path is
/// confirmed.
/// </summary>
public class PathPlannerItem
{
	public StructureType type;
	public GridPos position;
	public int facingDir;
	public int pathDir;
	public StructureLayerResult layerResult;
	public MoveDir inletDir;
	public MoveDir outletDir;
}
