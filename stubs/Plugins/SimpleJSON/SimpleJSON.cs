// Stand-in for SimpleJSON's namespace: TargetManager only imports it and reads no JSON through it, so it holds only an internal marker.
namespace SimpleJSON
{
	// A namespace with no type is not written to the assembly, so src could not import it.
	internal static class NamespaceMarker
	{
	}
}
