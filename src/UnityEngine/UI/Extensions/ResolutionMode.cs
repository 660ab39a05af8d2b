/*
 * Resolution modes in the UI extensions namespace: None, PerSegment and PerLine.
 */
namespace UnityEngine.UI.Extensions
{
	public enum ResolutionMode
	{
		None,
		PerSegment,
		PerLine
	}
}
