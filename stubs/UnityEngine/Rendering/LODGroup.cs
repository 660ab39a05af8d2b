// Stand-in for the engine's LODGroup and LOD: the detail levels and the group's size worked out from its renderers; nothing is culled.
using System;

namespace UnityEngine
{
	public struct LOD
	{
		public float screenRelativeTransitionHeight;
		public Renderer[] renderers;

		public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
		{
			this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
			this.renderers = renderers;
		}
	}

	public class LODGroup : Component
	{
		private bool isEnabled = true;
		private LOD[] lods = new LOD[0];

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		/// <summary>The largest side of the box around the group's renderers, in world units (set by RecalculateBounds).</summary>
		public float size { get; set; }

		public void SetLODs(LOD[] scriptingLODs)
		{
			if (scriptingLODs == null)
			{
				throw new ArgumentNullException("scriptingLODs");
			}
			lods = (LOD[])scriptingLODs.Clone();
		}

		/// <summary>Sizes the group to the box around every renderer of every level.</summary>
		public void RecalculateBounds()
		{
			bool any = false;
			Vector3 min = Vector3.zero;
			Vector3 max = Vector3.zero;
			foreach (LOD lod in lods)
			{
				if (lod.renderers == null)
				{
					continue;
				}
				foreach (Renderer r in lod.renderers)
				{
					if (r == null)
					{
						continue;
					}
					Bounds b = r.WorldBounds();
					min = any ? Vector3.Min(min, b.min) : b.min;
					max = any ? Vector3.Max(max, b.max) : b.max;
					any = true;
				}
			}
			Vector3 extent = max - min;
			size = any ? Math.Max(extent.x, Math.Max(extent.y, extent.z)) : 0f;
		}
	}
}
