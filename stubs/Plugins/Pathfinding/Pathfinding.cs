// Stand-in for the pathfinding plug-in's namespace: BlockManager and SelectionTool only import it, and the game's NavManager does the pathing, so it holds only an internal marker.
namespace Pathfinding
{
	// A namespace with no type is not written to the assembly, so src could not import it.
	internal static class NamespaceMarker
	{
	}
}
