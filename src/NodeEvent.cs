/// <summary>
/// Events on a node; besides None, only BecameUnoccupied is defined.
/// </summary>
public enum NodeEvent
{
	None,
	BecameUnoccupied
}
