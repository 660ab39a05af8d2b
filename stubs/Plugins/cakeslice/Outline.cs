// Stand-in for cakeslice's Outline component: src only holds references to it, so it carries the component's own state (enabled) and draws nothing.
namespace cakeslice
{
	public class Outline : UnityEngine.MonoBehaviour
	{
	}
}
