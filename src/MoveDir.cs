/// <summary>
/// None is -1, so a default-initialized MoveDir is N, not None.
/// </summary>
public enum MoveDir
{
	None = -1,
	N,
	E,
	S,
	W,
	Up,
	Down
}
