// Stand-in for the engine's profiling namespace (UnityEngine.Profiling): src imports it and uses nothing in it, and no profiler runs headless, so it holds only an internal marker.
namespace UnityEngine.Profiling
{
	// A namespace with no type is not written to the assembly, so src could not import it.
	internal static class NamespaceMarker
	{
	}
}
