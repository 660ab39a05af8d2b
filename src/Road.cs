/// <summary>
/// An AgentPath subclass that adds no members of its own.
/// </summary>
public class Road : AgentPath
{
}
