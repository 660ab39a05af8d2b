// Stand-in for the engine's LODGroup and LOD: nothing is culled here, so the detail levels that the game gives are not kept.
using System;

namespace UnityEngine
{
	public struct LOD
	{
		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
		{
		}
	}

	public class LODGroup : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		public void SetLODs(LOD[] scriptingLODs)
		{
			if (scriptingLODs == null)
			{
				throw new ArgumentNullException("scriptingLODs");
			}
		}

		// Bounds serve culling, which does not happen here.
		public void RecalculateBounds()
		{
		}
	}
}
