// Stand-in for the engine's Terrain: the terrain component's data and draw settings, held; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Terrain : Behaviour
	{
		private float basemap = 1000f;
		private float detailDistance = 80f;
		private bool drawFoliage = true;
		private float pixelError = 5f;
		private ShadowCastingMode shadowMode = ShadowCastingMode.On;
		private int treeFullLODCount = 50;

		public TerrainData terrainData { get; set; }

		// Heights written with SetHeightsDelayLOD are stored at once here, and no LOD is kept, so
		// there is nothing left to apply.
		public void ApplyDelayedHeightmapModification()
		{
		}

		public Material materialTemplate { get; set; }

		public float basemapDistance
		{
			get { return basemap; }
			set { basemap = value; }
		}

		public float detailObjectDistance
		{
			get { return detailDistance; }
			set { detailDistance = value; }
		}

		public bool drawTreesAndFoliage
		{
			get { return drawFoliage; }
			set { drawFoliage = value; }
		}

		public float heightmapPixelError
		{
			get { return pixelError; }
			set { pixelError = value; }
		}

		public ShadowCastingMode shadowCastingMode
		{
			get { return shadowMode; }
			set { shadowMode = value; }
		}

		public int treeMaximumFullLODCount
		{
			get { return treeFullLODCount; }
			set { treeFullLODCount = value; }
		}
	}
}
