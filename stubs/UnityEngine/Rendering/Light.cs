// Stand-in for the engine's Light: a behaviour that is switched on and off (enabled comes from Behaviour); nothing is lit.
namespace UnityEngine
{
	public class Light : Behaviour
	{
	}
}
