// Stand-in for the engine's TerrainData: its size and resolutions, and real height (written by region), splat (alphamap) and detail density arrays (read and written by region).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class TerrainData : Object
	{
		private int heightResolution = 33;
		// Normalised heights 0 to 1, indexed [y, x] (y runs along the terrain's z axis).
		private float[,] heights = new float[33, 33];
		private Vector3 terrainSize = new Vector3(1000f, 600f, 1000f);

		private int alphaResolution = 16;
		// Layer weights per texel, indexed [y, x, layer].
		private float[,,] alphamaps = new float[16, 16, 0];

		private int detailRes = 16;
		// Detail densities per detail layer, each indexed [y, x].
		private List<int[,]> detailLayers = new List<int[,]>();

		public TerrainData()
		{
		}

		/// <summary>Samples per side: a power of two plus one from 33 to 4097; setting it clears the heights.</summary>
		public int heightmapResolution
		{
			get { return heightResolution; }
			set
			{
				// The nearest power of two to value - 1, plus one.
				int n = Math.Max(32, Math.Min(4096, value - 1));
				int power = 1;
				while (power * 2 <= n)
				{
					power *= 2;
				}
				if (n - power > power * 2 - n)
				{
					power *= 2;
				}
				heightResolution = power + 1;
				heights = new float[heightResolution, heightResolution];
			}
		}

		/// <summary>World size: x and z span the terrain, y is the height of a normalised height of 1.</summary>
		public Vector3 size
		{
			get { return terrainSize; }
			set { terrainSize = value; }
		}

		/// <summary>Writes heights[y, x] (each clamped to 0..1) starting at sample (xBase, yBase).</summary>
		public void SetHeights(int xBase, int yBase, float[,] heights)
		{
			int h = heights.GetLength(0);
			int w = heights.GetLength(1);
			CheckRegion(xBase, yBase, w, h, heightResolution, "heights");
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					this.heights[yBase + y, xBase + x] = Math.Max(0f, Math.Min(1f, heights[y, x]));
				}
			}
		}

		/// <summary>As SetHeights; the engine defers its level-of-detail rebuild, which does not exist here.</summary>
		public void SetHeightsDelayLOD(int xBase, int yBase, float[,] heights)
		{
			SetHeights(xBase, yBase, heights);
		}

		/// <summary>Texels per side of the splat maps, 16 to 2048; setting it resets the maps.</summary>
		public int alphamapResolution
		{
			get { return alphaResolution; }
			set
			{
				alphaResolution = Math.Max(16, Math.Min(2048, value));
				alphamaps = NewAlphamaps(alphaResolution, alphamapLayers);
			}
		}

		/// <summary>How many splat layers the maps hold (as many as have been written).</summary>
		public int alphamapLayers
		{
			get { return alphamaps.GetLength(2); }
		}

		/// <summary>Writes map[y, x, layer] starting at texel (x, y); more layers than held add layers.</summary>
		public void SetAlphamaps(int x, int y, float[,,] map)
		{
			int h = map.GetLength(0);
			int w = map.GetLength(1);
			int layers = map.GetLength(2);
			CheckRegion(x, y, w, h, alphaResolution, "alphamaps");
			if (layers > alphamapLayers)
			{
				float[,,] grown = NewAlphamaps(alphaResolution, layers);
				int oldLayers = alphamapLayers;
				if (oldLayers > 0)
				{
					for (int ty = 0; ty < alphaResolution; ty++)
					{
						for (int tx = 0; tx < alphaResolution; tx++)
						{
							for (int l = 0; l < oldLayers; l++)
							{
								grown[ty, tx, l] = alphamaps[ty, tx, l];
							}
						}
					}
				}
				alphamaps = grown;
			}
			for (int ty = 0; ty < h; ty++)
			{
				for (int tx = 0; tx < w; tx++)
				{
					for (int l = 0; l < layers; l++)
					{
						alphamaps[y + ty, x + tx, l] = map[ty, tx, l];
					}
				}
			}
		}

		public float[,,] GetAlphamaps(int x, int y, int width, int height)
		{
			CheckRegion(x, y, width, height, alphaResolution, "alphamaps");
			int layers = alphamapLayers;
			float[,,] result = new float[height, width, layers];
			for (int ty = 0; ty < height; ty++)
			{
				for (int tx = 0; tx < width; tx++)
				{
					for (int l = 0; l < layers; l++)
					{
						result[ty, tx, l] = alphamaps[y + ty, x + tx, l];
					}
				}
			}
			return result;
		}

		/// <summary>Resizes the detail maps, clearing them; the patch size only groups drawing, so it is not kept.</summary>
		public void SetDetailResolution(int detailResolution, int resolutionPerPatch)
		{
			detailRes = Math.Max(0, Math.Min(4048, detailResolution));
			for (int i = 0; i < detailLayers.Count; i++)
			{
				detailLayers[i] = new int[detailRes, detailRes];
			}
		}

		/// <summary>Writes details[y, x] into the given detail layer starting at texel (xBase, yBase).</summary>
		public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
		{
			int h = details.GetLength(0);
			int w = details.GetLength(1);
			CheckRegion(xBase, yBase, w, h, detailRes, "detail layer");
			if (layer < 0)
			{
				throw new ArgumentOutOfRangeException("layer");
			}
			while (detailLayers.Count <= layer)
			{
				detailLayers.Add(new int[detailRes, detailRes]);
			}
			int[,] target = detailLayers[layer];
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					target[yBase + y, xBase + x] = details[y, x];
				}
			}
		}

		/// <summary>The densities [y, x] of a region of a detail layer; a layer never written reads as zeros.</summary>
		public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
		{
			CheckRegion(xBase, yBase, width, height, detailRes, "detail layer");
			if (layer < 0)
			{
				throw new ArgumentOutOfRangeException("layer");
			}
			int[,] result = new int[height, width];
			if (layer < detailLayers.Count)
			{
				int[,] source = detailLayers[layer];
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						result[y, x] = source[yBase + y, xBase + x];
					}
				}
			}
			return result;
		}

		// A fresh set of maps: the first layer covers every texel, as for a newly layered terrain.
		private static float[,,] NewAlphamaps(int resolution, int layers)
		{
			float[,,] maps = new float[resolution, resolution, layers];
			if (layers > 0)
			{
				for (int y = 0; y < resolution; y++)
				{
					for (int x = 0; x < resolution; x++)
					{
						maps[y, x, 0] = 1f;
					}
				}
			}
			return maps;
		}

		private static void CheckRegion(int xBase, int yBase, int width, int height, int resolution, string what)
		{
			if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > resolution || yBase + height > resolution)
			{
				throw new ArgumentException("X or Y base out of bounds: " + what + " region (" + xBase + ", " + yBase + ") size " + width + "x" + height + " does not fit a map of " + resolution + "x" + resolution + ".");
			}
		}
	}
}
