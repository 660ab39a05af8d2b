using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the terrain chunks (TerrainContainer) by chunk coordinate, with their water and logic
/// planes, and which chunks the player has purchased. A chunk covers terrainSize by terrainSize
/// block columns; chunk (0, 0) starts at block column (terrainOffset, terrainOffset).
/// </summary>
public class TerrainManager : MonoBehaviour
{
	/// <summary>
	/// Block columns per chunk side; set from the save or the new map's settings before chunks are made.
	/// </summary>
	public static int terrainSize = Data.DefaultChunkSize;

	/// <summary>
	/// World block coordinate where chunk (0, 0) starts.
	/// </summary>
	public const int terrainOffset = 0;

	// Highest level of detail: the smallest pixel error the terrain is drawn with.
	private const float highResPixelError = 1f;

	private const float standardPixelError = 2f;

	public GameObject terrainPrefab;

	public WaterPlane waterPlanePrefab;

	public LogicPlane logicPlanePrefab;

	public Dictionary<Coord, TerrainContainer> terrainDictionary = new Dictionary<Coord, TerrainContainer>(new CoordEqualityComparer());

	/// <summary>
	/// Saved chunk data by chunk coordinate: a chunk found here is restored instead of generated.
	/// </summary>
	public Dictionary<Coord, TerrainChunkData> chunkDataCache = new Dictionary<Coord, TerrainChunkData>(new CoordEqualityComparer());

	/// <summary>
	/// Saved blocks by chunk coordinate: a chunk found here shows its blocks instead of generating
	/// its entities.
	/// </summary>
	public Dictionary<Coord, List<BlockData>> blockDataCache = new Dictionary<Coord, List<BlockData>>(new CoordEqualityComparer());

	public Dictionary<Coord, GameObject> waterPlaneDictionary = new Dictionary<Coord, GameObject>(new CoordEqualityComparer());

	public Dictionary<Coord, LogicPlane> logicPlaneDictionary = new Dictionary<Coord, LogicPlane>(new CoordEqualityComparer());

	public HashSet<Coord> purchasedCoords = new HashSet<Coord>(new CoordEqualityComparer());

	/// <summary>
	/// Chunks bought during play (the starting ones excluded); the price of the next chunk grows with it.
	/// </summary>
	public int chunksPurchased;

	public bool isGrassEnabled;

	private bool useShadows;

	private bool useHighRes;

	private static bool isLogicPlaneVisible;

	private static bool isLogicPlaneColliderEnabled;

	private static TerrainManager instance;

	public static TerrainManager Instance => instance;

	private void Awake()
	{
		instance = this;
	}

	#region Coordinates

	public static Coord ChunkCoordForPos(int x, int z)
	{
		return new Coord(Mathf.FloorToInt((float)(x - terrainOffset) / terrainSize), Mathf.FloorToInt((float)(z - terrainOffset) / terrainSize));
	}

	/// <summary>
	/// Where the chunk's terrain object stands: its first heightmap sample, the south-west corner
	/// of its first block column (columns are centred on whole coordinates).
	/// </summary>
	public static Vector2 WorldPosForChunkCoord(Coord coord)
	{
		return new Vector2(coord.x * terrainSize + terrainOffset - 0.5f, coord.z * terrainSize + terrainOffset - 0.5f);
	}

	public TerrainContainer TerrainForCoord(Coord chunkCoord)
	{
		TerrainContainer container;
		terrainDictionary.TryGetValue(chunkCoord, out container);
		return container;
	}

	/// <summary>
	/// The chunk that holds the block column.
	/// </summary>
	public TerrainContainer TerrainForPos(Coord columnCoord)
	{
		return TerrainForCoord(ChunkCoordForPos(columnCoord.x, columnCoord.z));
	}

	public TerrainContainer TerrainForPos(GridPos pos)
	{
		return TerrainForCoord(ChunkCoordForPos(pos.x, pos.z));
	}

	public static TerrainContainer GetContainerForGlobalCoord(int x, int z)
	{
		return Instance.TerrainForCoord(ChunkCoordForPos(x, z));
	}

	/// <summary>
	/// Whether the block column lies on a chunk that is fully in play.
	/// </summary>
	public static bool HasPurchased(int x, int z)
	{
		TerrainContainer container = GetContainerForGlobalCoord(x, z);
		return container != null && container.containerState == TerrainDisplayType.Full;
	}

	/// <summary>
	/// The four chunks around the origin are owned from the start.
	/// </summary>
	public bool IsInitiallyPurchased(Coord chunkCoord)
	{
		return (chunkCoord.x == -1 || chunkCoord.x == 0) && (chunkCoord.z == -1 || chunkCoord.z == 0);
	}

	#endregion

	#region Chunks

	/// <summary>
	/// Makes the chunk's terrain and its block columns (flat until a heightmap is loaded) and
	/// registers it.
	/// </summary>
	public TerrainContainer Create(Coord coord, bool isTemporary)
	{
		TerrainContainer container = new TerrainContainer();
		container.coord = coord;
		container.worldOffset = new Coord(coord.x * terrainSize + terrainOffset, coord.z * terrainSize + terrainOffset);
		container.isTemporary = isTemporary;
		container.InitDefaultTerrain();
		container.terrain.transform.SetParent(transform, true);
		ApplyDrawSettings(container.terrain);
		terrainDictionary[coord] = container;

		BlockManager bm = BlockManager.Instance;
		for (int x = container.minGridPosCoord.x; x <= container.maxGridPosCoord.x; x++)
		{
			for (int z = container.minGridPosCoord.z; z <= container.maxGridPosCoord.z; z++)
			{
				bm.RegisterTerrainColumn(new TerrainColumn(new Coord(x, z), 0f, 0f, 0f, 0f));
			}
		}
		return container;
	}

	/// <summary>
	/// Removes every chunk with its planes and the saved chunk data. Purchases are kept.
	/// </summary>
	public void ClearTerrain()
	{
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in terrainDictionary)
		{
			if (kvp.Value.terrain != null)
			{
				Destroy(kvp.Value.terrain.gameObject);
			}
		}
		foreach (KeyValuePair<Coord, GameObject> kvp in waterPlaneDictionary)
		{
			Destroy(kvp.Value);
		}
		foreach (KeyValuePair<Coord, LogicPlane> kvp in logicPlaneDictionary)
		{
			Destroy(kvp.Value.gameObject);
		}
		terrainDictionary.Clear();
		waterPlaneDictionary.Clear();
		logicPlaneDictionary.Clear();
		chunkDataCache.Clear();
		blockDataCache.Clear();
	}

	/// <summary>
	/// Gives every chunk its heights: restored from its saved data, or generated.
	/// </summary>
	public void LoadAllHeightmapData()
	{
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in terrainDictionary)
		{
			kvp.Value.ConfirmHeightmap();
		}
	}

	public void AssignAllContainerStates(TerrainDisplayType state)
	{
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in terrainDictionary)
		{
			kvp.Value.AssignState(state);
		}
	}

	/// <summary>
	/// Turns the new map's preview into play: purchased chunks get their real resources, grass and
	/// navigation; the rest are hidden until DisplayUnpurchasedTerrain offers them.
	/// </summary>
	public void FinalizePreviewTerrain()
	{
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in terrainDictionary)
		{
			if (purchasedCoords.Contains(kvp.Key))
			{
				kvp.Value.Purchase();
			}
			else
			{
				kvp.Value.AssignState(TerrainDisplayType.Hidden);
			}
		}
	}

	/// <summary>
	/// Chunks next to a purchased one are shown for sale; the other unpurchased chunks are hidden.
	/// </summary>
	public void DisplayUnpurchasedTerrain()
	{
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in terrainDictionary)
		{
			TerrainContainer container = kvp.Value;
			if (container.containerState == TerrainDisplayType.Full)
			{
				continue;
			}
			container.AssignState(container.HasPurchasedNeighbor() ? TerrainDisplayType.PreviewBlank : TerrainDisplayType.Hidden);
		}
	}

	public void SetDefaultPurchaseState()
	{
		purchasedCoords.Clear();
		for (int x = -1; x <= 0; x++)
		{
			for (int z = -1; z <= 0; z++)
			{
				purchasedCoords.Add(new Coord(x, z));
			}
		}
		chunksPurchased = 0;
	}

	/// <summary>
	/// Pushes height edits made with delayed level of detail (TerrainColumn.ApplyHeightsToMesh) to
	/// every terrain.
	/// </summary>
	public static void ApplyTerrainModification()
	{
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in Instance.terrainDictionary)
		{
			if (kvp.Value.terrain != null)
			{
				kvp.Value.terrain.ApplyDelayedHeightmapModification();
			}
		}
	}

	public static void DrawAllProceduralTerrainTextures()
	{
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in Instance.terrainDictionary)
		{
			kvp.Value.DrawProceduralTerrainTextures();
		}
	}

	/// <summary>
	/// Sizes the terrain data for one chunk: a height sample per column corner and one splat and
	/// detail texel per column.
	/// </summary>
	public static void ConfigureTerrainData(TerrainData terrainData, Vector3 size)
	{
		terrainData.heightmapResolution = terrainSize + 1;
		terrainData.alphamapResolution = terrainSize;
		terrainData.SetDetailResolution(terrainSize, 8);
		terrainData.size = size;
	}

	#endregion

	#region Texture and detail

	public static void SetTerrainTexture(TerrainTextureType textureType, GridPos pos)
	{
		TerrainContainer container = GetContainerForGlobalCoord(pos.x, pos.z);
		if (container != null)
		{
			container.SetAlphamap(pos, new TerrainTextureAmount(textureType, 1f));
		}
	}

	/// <summary>
	/// Removes the detail (grass on layer 0) of one block column.
	/// </summary>
	public static void ClearDetailFromLayer(int layer, GridPos pos)
	{
		TerrainContainer container = GetContainerForGlobalCoord(pos.x, pos.z);
		if (container == null)
		{
			return;
		}
		int localX = pos.x - container.minGridPosCoord.x;
		int localZ = pos.z - container.minGridPosCoord.z;
		container.terrain.terrainData.SetDetailLayer(localX, localZ, layer, new int[1, 1]);
		if (layer == 0)
		{
			container.grassAmountArray[localZ, localX] = 0;
		}
	}

	public void SetGrassVisibility(bool visible)
	{
		isGrassEnabled = visible;
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in terrainDictionary)
		{
			kvp.Value.terrain.drawTreesAndFoliage = visible;
		}
	}

	public void SetShadows(bool shadows)
	{
		useShadows = shadows;
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in terrainDictionary)
		{
			ApplyDrawSettings(kvp.Value.terrain);
		}
	}

	public void SetHighRes(bool highRes)
	{
		useHighRes = highRes;
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in terrainDictionary)
		{
			ApplyDrawSettings(kvp.Value.terrain);
		}
	}

	private void ApplyDrawSettings(Terrain terrain)
	{
		terrain.shadowCastingMode = useShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
		terrain.heightmapPixelError = useHighRes ? highResPixelError : standardPixelError;
	}

	#endregion

	#region Planes

	/// <summary>
	/// The sea surface of a chunk, at sea level over its centre.
	/// </summary>
	public WaterPlane CreateWaterPlane(Coord chunkCoord)
	{
		WaterPlane waterPlane = Instantiate(waterPlanePrefab, PlanePosition(chunkCoord, BlockManager.seaLevel), Quaternion.identity);
		waterPlane.transform.SetParent(transform, true);
		waterPlaneDictionary[chunkCoord] = waterPlane.gameObject;
		return waterPlane;
	}

	/// <summary>
	/// The grid plane of the logic overlay over a chunk, where the overlay cells stand; it follows
	/// the overlay's current state.
	/// </summary>
	public LogicPlane CreateLogicPlane(Coord chunkCoord)
	{
		LogicPlane logicPlane = Instantiate(logicPlanePrefab, PlanePosition(chunkCoord, GridPos.overlayWorldHeight + 1f), Quaternion.identity);
		logicPlane.transform.SetParent(transform, true);
		logicPlaneDictionary[chunkCoord] = logicPlane;
		logicPlane.gameObject.SetActive(isLogicPlaneVisible);
		SetColliderState(logicPlane, isLogicPlaneColliderEnabled);
		return logicPlane;
	}

	private static Vector3 PlanePosition(Coord chunkCoord, float height)
	{
		Vector2 corner = WorldPosForChunkCoord(chunkCoord);
		return new Vector3(corner.x + terrainSize * 0.5f, height, corner.y + terrainSize * 0.5f);
	}

	/// <summary>
	/// Shows or hides the water of every chunk; a hidden chunk's water stays hidden.
	/// </summary>
	public static void SetWaterPlaneState(bool isVisible)
	{
		foreach (KeyValuePair<Coord, GameObject> kvp in Instance.waterPlaneDictionary)
		{
			TerrainContainer container = Instance.TerrainForCoord(kvp.Key);
			bool isChunkShown = container != null && container.containerState != TerrainDisplayType.Hidden;
			kvp.Value.SetActive(isVisible && isChunkShown);
		}
	}

	public static void SetLogicPlaneState(bool isVisible)
	{
		isLogicPlaneVisible = isVisible;
		foreach (KeyValuePair<Coord, LogicPlane> kvp in Instance.logicPlaneDictionary)
		{
			kvp.Value.gameObject.SetActive(isVisible);
		}
	}

	/// <summary>
	/// Whether the cursor's raycasts hit the logic planes (while an overlay is shown).
	/// </summary>
	public static void SetLogicPlaneColliderState(bool isEnabled)
	{
		isLogicPlaneColliderEnabled = isEnabled;
		foreach (KeyValuePair<Coord, LogicPlane> kvp in Instance.logicPlaneDictionary)
		{
			SetColliderState(kvp.Value, isEnabled);
		}
	}

	private static void SetColliderState(LogicPlane logicPlane, bool isEnabled)
	{
		foreach (Collider collider in logicPlane.GetComponentsInChildren<Collider>())
		{
			collider.enabled = isEnabled;
		}
	}

	#endregion
}
