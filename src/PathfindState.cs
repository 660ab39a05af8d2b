/// <summary>
/// Pathfinding outcome, Valid or Error, with None as the zero default.
/// </summary>
public enum PathfindState
{
	None,
	Valid,
	Error
}
