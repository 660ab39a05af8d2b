using UnityEngine;

/// <summary>
/// Fade state of one overlay layer: planeAnimation runs from 0 (hidden) to 1 (shown) while the
/// layer is the target overlay, and back while it is not. MaterialManager redraws the layer's
/// materials while isMaterialStale is set, and clears it.
/// </summary>
public class OverlayLayerState
{
	public StructureOverlayLayer layer;
	public float planeAnimation;
	public bool isMaterialStale;

	/// <summary>
	/// Whether the layer's structures are shown: from the first frame of the fade in to the last
	/// frame of the fade out.
	/// </summary>
	public bool currentVisibilityState;

	/// <summary>
	/// Starts hidden, with the materials to be drawn at that state.
	/// </summary>
	public OverlayLayerState(StructureOverlayLayer layer)
	{
		this.layer = layer;
		planeAnimation = 0f;
		currentVisibilityState = false;
		isMaterialStale = true;
	}

	/// <summary>
	/// Steps the fade towards the target (3 per second of menu time, as the menu's other
	/// transitions). Returns true when currentVisibilityState changed.
	/// </summary>
	public bool UpdateAnimation(StructureOverlayLayer targetLayer)
	{
		float target = (targetLayer == layer) ? 1f : 0f;
		if (planeAnimation != target)
		{
			float step = TimeManager.deltaMenuTime * 3f;
			float next = (target > planeAnimation) ? Mathf.Min(target, planeAnimation + step) : Mathf.Max(target, planeAnimation - step);
			if (next != planeAnimation)
			{
				planeAnimation = next;
				isMaterialStale = true;
			}
		}
		bool nextVisibilityState = planeAnimation > 0f;
		if (nextVisibilityState == currentVisibilityState)
		{
			return false;
		}
		currentVisibilityState = nextVisibilityState;
		return true;
	}
}
