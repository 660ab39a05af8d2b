/// <summary>
/// Structure cursor kinds: None at 0, then Default, Block and Pipe.
/// </summary>
public enum StructureCursorType
{
	None,
	Default,
	Block,
	Pipe
}
