/*
 * Owns the sparse block grid, the terrain column registry, procedural map generation and the
 * deferred metadata pipeline, all behind a singleton set in Awake. RandomizeAndBuildTerrain picks
 * biomes, recreates terrain chunks and seeds the noise offsets; DrawBlocks then loads heightmaps,
 * picks the base origin, flattens it and chooses temple sites, while GenerateEntityForColumn
 * places resources by testing noise against ResourceGenData thresholds. Creation methods reuse or
 * create a Block through CreateEmptyBlock, fill the matching slot and register the entity with
 * TargetManager. Edits call TryQueueMetadata, and ProcessMetadataQueue later recomputes dependent
 * state for those positions and their neighbors. Awake must run first, and LoadGenDataReferences
 * must run before resource generation.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;
using Random = UnityEngine.Random;

public class BlockManager : MonoBehaviour
{

    #region Singleton

    /// <summary>
    /// Assigned on every Awake, so Instance stays null until the first Awake and then points at the
    /// most recent instance. Static helpers such as Log, IsTerrainPos and TerrainBuilding
    /// dereference it without a null check.
    /// </summary>
    private static BlockManager _instance;

    public static BlockManager Instance
    {
        get { return _instance; }
    }

    #endregion

    public float fillSpeed = 10f;
    public float eqPoint = .8f;

    /// <summary>
    /// Any inspector value is replaced in Awake by a new empty GameObject named "Terrain Detail
    /// Objects", moved to the first sibling slot of the scene root.
    /// </summary>
    public GameObject debugTerrainDetails;

    // Terrain plane properties
    public static float universeMax = 1000f;
    /// <summary>
    /// Two roles: the upper bound that LowestNonObstructingFillY scans to, and, negated, the row
    /// GetTerrainGlobalMinY reports when no terrain column exists.
    /// </summary>
    public static int maxY = 128;
    /// <summary>
    /// BiomeCoordForWorldPos adds halfBiome before dividing by biomeSize, so biome cells are
    /// centred on multiples of 128. halfBiome is not derived from biomeSize, so changing one means
    /// changing the other by hand.
    /// </summary>
    public static int biomeSize = 128;
    public static int halfBiome = 64;
    public const bool isEntireHeightmapInitialized = false;

    /// <summary>
    /// A world height in the same units as TerrainColumn heights; GenerateEntityForColumn compares
    /// each column's entityHeight against it to choose land or water resources.
    /// </summary>
    public static float seaLevel = -0.125f;
    /// <summary>
    /// A block row: fish are forced onto it, WaterAligned placement uses it, and IsUnderwater and
    /// IsShallowWater compare rows against it.
    /// </summary>
    public static int seaLevelBlockY = 0;

    /// <summary>
    /// The generator flags below are not serialized and are set per map;
    /// ClearTerrainGeneratorProperties resets all of them except the biome index, radius, mixture,
    /// offsets and cache. This one widens the start search in TryFindStartingPosition, flattens the
    /// base in DrawBlocks and changes resource odds near the base.
    /// </summary>
    [NonSerialized]
    public bool generateMapWithBaseRegion;
    [NonSerialized]
    public bool increaseResourcesNearBase;
    // this flag is used to force more cotton to spawn within a range of the starting pos, so all maps will contain a little cotton near base
    [NonSerialized]
    public bool increaseCottonNearBase;
    // This flag reduces the production of grain, herb, and other crops from far away from the starting position
    [NonSerialized]
    public bool decreaseDistantCrops;
    /// <summary>
    /// Only SpawnTempleSetting.On makes DrawBlocks pick temple sites.
    /// </summary>
    [NonSerialized]
    public SpawnTempleSetting spawnTemples;
    /// <summary>
    /// When set, BasicTerrainHeight scales land above sea level down linearly inside a Manhattan
    /// distance of 60 from the world origin.
    /// </summary>
    [NonSerialized]
    public bool flattenOrigin ;
    /// <summary>
    /// Index into randomlyAvailableBiomes for biome cell (0,0), or -1 when that cell uses
    /// optionalPrimaryBiome instead.
    /// </summary>
    [NonSerialized]
    public int primaryBiomeIndex;
    /// <summary>
    /// Zero has two effects: RandomizeAndBuildTerrain still builds a radius-2 chunk grid, and
    /// BasicTerrainHeight skips the water falloff at the map edge.
    /// </summary>
    [NonSerialized]
    public int maxChunkRadius;
    /// <summary>
    /// Four-entry scratch array overwritten by each CalcBiomeMixtureAtWorldPosition call;
    /// RawHeightForWorldPosition reads it straight after, so its contents are only valid until the
    /// next call.
    /// </summary>
    [NonSerialized]
    public BiomeMixture[] biomeMixture;
    /// <summary>
    /// All three offsets come from InitializeRandomSeed: grass jitters the biome blend position,
    /// shoreline jitters the edge-water falloff, and biome jitters the biome lookup and the
    /// white-noise biome index.
    /// </summary>
    [NonSerialized]
    public Coord randomizedGrassOffset;
    [NonSerialized]
    public Coord randomizedShorelineOffset;
    [NonSerialized]
    public Coord randomizedBiomeOffset;

    /// <summary>
    /// Memo for CachedBiomeForWorldCoord keyed by world tile; it may store null when the resolved
    /// biome is null. Cleared whenever biomes change in RandomizeAndBuildTerrain and in
    /// ClearGridData.
    /// </summary>
    [NonSerialized] 
    public Dictionary<Coord, Biome> biomeIndexCache;
    
    /// <summary>
    /// Master seed from the last InitializeRandomSeed call; SelectTempleLocations reseeds from it,
    /// so temple sites depend only on this value.
    /// </summary>
    public int randomSeed;
    /// <summary>
    /// Separate stream consumed only by GetRandomTerrainSeed; each call advances it.
    /// </summary>
    private System.Random terrainSeedGenerator;
    
    /// <summary>
    /// Set by SelectBaseOrigin to a start column, using that column's globalMinBlockY as the row;
    /// resource odds and base flattening measure distances from it.
    /// </summary>
    public GridPos baseOrigin;
    /// <summary>
    /// Temple site to temple type, filled by SelectTempleLocations and read by
    /// PostProcessTempleRegions and RevealTemple.
    /// </summary>
    public Dictionary<Coord, BuildingType> hiddenBuildings;

    public List<WaterBlock> waterBlocks;
    public List<WaterBlock> waterBlocksToDestroy;

    /// <summary>
    /// Effect pools emptied by ClearGridData; each pooled system gets its sourcePool set to the
    /// pool it came from before PlayFromPool.
    /// </summary>
    public DynamicPool<PooledParticleSystem> regenerateParticles;
    public DynamicPool<PooledParticleSystem> squareBurstParticles;
    public DynamicPool<PooledParticleSystem> targetingBurstParticles;

    private GameManager gm => GameManager.Instance;

    private HashSet<GridPos> tempGridPosSetClampRange;
    private HashSet<GridPos> tempGridPosSetTerrainChange;

    /// <summary>
    /// Deduplicates buildings during UpdateBuildingsAndStructuresForPositions so each runs
    /// CalcAllLinkedPositions once per pass; cleared before and after use.
    /// </summary>
    private HashSet<Building>  tempBuildingHashSet;
    /// <summary>
    /// Column coordinates whose overlay rows are rescanned at the end of
    /// UpdateBuildingsAndStructuresForPositions; rebuilt on every call.
    /// </summary>
    public HashSet<Coord> overlayPositionsToScan;
    /// <summary>
    /// Created lazily by PlayTargetingParticles(GridPos) and then reused for every later target.
    /// </summary>
    public BlinkingMesh blinkingTargetSquare;

    /// <summary>
    /// Reused buffer that ProcessMetadataQueue fills with the neighbor positions around each queued
    /// position.
    /// </summary>
    private GridPosCollection gridPosCollection;

    /// <summary>
    /// Per-type generation settings copied out of cachedResourceConfig by LoadGenDataReferences; a
    /// field is null when the config has no entry for its type. GenerateEntityForColumn reads
    /// genDataStone.version and genDataCotton.version directly, so those two entries must exist
    /// before it runs.
    /// </summary>
    private ResourceGenData genDataStone;
    private ResourceGenData genDataIronOre;
    private ResourceGenData genDataCoal;
    private ResourceGenData genDataGoldOre;
    private ResourceGenData genDataGemRed;
    private ResourceGenData genDataGemYellow;
    private ResourceGenData genDataGemAqua;
    private ResourceGenData genDataGemPurple;
    private ResourceGenData genDataMana;
    private ResourceGenData genDataFish;
    private ResourceGenData genDataWood;
    private ResourceGenData genDataGrain;
    private ResourceGenData genDataHerb;
    private ResourceGenData genDataSugar;
    private ResourceGenData genDataBerries;
    private ResourceGenData genDataCarrot;
    private ResourceGenData genDataPotato;
    private ResourceGenData genDataTomato;
    private ResourceGenData genDataCotton;
    
    /// <summary>
    /// When true, DrawMapItemSource builds render-only placeholders through CreateDummyItemSource
    /// instead of real ItemSources.
    /// </summary>
    public bool isCreatingDummyResources;
    /// <summary>
    /// RandomizeAndBuildTerrain always sets 1; BasicTerrainHeight uses it to choose between the
    /// chunk-relative edge falloff and the fixed 160–192 range.
    /// </summary>
    public int mapGenLogicVersion;

    public static bool isTerrainOneLayered;
    
    #region Dictionaries
    /// <summary>
    /// Keyed by column coordinate and filled through RegisterTerrainColumn; RemoveTerrainColumn
    /// keeps the key but stores null.
    /// </summary>
    public Dictionary<Coord, TerrainColumn> terrainColumns;
    /// <summary>
    /// The main block store. blockColumns and blockChunks are secondary indexes over the same
    /// blocks, kept in step by RegisterBlockAtPosition and DestroyBlock.
    /// </summary>
    public Dictionary<GridPos, Block> blocks;
    /// <summary>
    /// Blocks grouped by terrain chunk coordinate from TerrainManager.ChunkCoordForPos; a chunk's
    /// set is created on first use.
    /// </summary>
    public Dictionary<Coord, HashSet<Block>> blockChunks;
    public Dictionary<Coord, BlockColumn> blockColumns;
    #endregion

    /// <summary>
    /// Re-entry guard for ProcessMetadataQueue. While it is true, TryQueueMetadata sends positions
    /// to secondaryPositionQueue so the set being enumerated is never changed.
    /// </summary>
    public bool isProcessingQueue;
    /// <summary>
    /// These stale flags are raised during UpdateBuildingsAndStructuresForPositions and acted on
    /// after the last metadata pass.
    /// </summary>
    public bool isHouseMarketRoadNetworkStale;
    public bool areAnyMineShaftLinksStale;

    /// <summary>
    /// Read and cleared by ProcessNavUpdateQueue after the final metadata pass.
    /// </summary>
    [NonSerialized]
    public HashSet<GridPos> navAssessmentQueue;
    /// <summary>
    /// Primary metadata queue, filled by TryQueueMetadata and drained by ProcessMetadataQueue.
    /// </summary>
    [NonSerialized]
    public HashSet<GridPos> modifiedPositionQueue;
    /// <summary>
    /// Collects positions queued while a pass is running; ProcessMetadataQueue moves them into the
    /// primary queue and recurses.
    /// </summary>
    [NonSerialized]
    public HashSet<GridPos> secondaryPositionQueue;
    /// <summary>
    /// Access points whose nav links are recalculated in UpdateAccessPointMetadataForPositions;
    /// entries added by other code are handled in the same loop.
    /// </summary>
    [NonSerialized]
    public HashSet<AccessPoint> accessPointMetadataQueue;
    /// <summary>
    /// Building anchor positions whose linked positions ProcessBuildingUpdateQueue recalculates.
    /// </summary>
    [NonSerialized]
    public HashSet<GridPos> buildingMetadataQueue;
    /// <summary>
    /// ItemSources whose growth state ProcessItemSourceUpdateQueue recalculates.
    /// </summary>
    [NonSerialized]
    public HashSet<ItemSource> itemSourceGrowthMetadataQueue;
    /// <summary>
    /// Paired with newlyValidChutes: ProcessChuteRetargetingQueue moves agents from each invalid
    /// chute's nav node to the nearest valid one, then clears both sets.
    /// </summary>
    [NonSerialized]
    public HashSet<GridPos> newlyInvalidChutes;
    [NonSerialized]
    public HashSet<GridPos> newlyValidChutes;
    /// <summary>
    /// Entities whose alert state ProcessEntityStateQueue recalculates; grabbers are added here
    /// during metadata passes.
    /// </summary>
    [NonSerialized]
    public HashSet<WorldEntity> entityStateQueue;
    /// <summary>
    /// Cleared at the end of ProcessChuteRetargetingQueue.
    /// </summary>
    [NonSerialized]
    public HashSet<ItemAgent> agentReassessQueue;

    public bool showDebug;

    public float treeThreshold;
    public float treeScale;
    public float rockThreshold;
    public float rockScale;
    public float ironThreshold;
    public float ironScale;
    public float manaThreshold;
    public float manaScale;
    /// <summary>
    /// lakeScale and lakeThreshold drive HeightLakes; lakeScale divides world coordinates.
    /// </summary>
    public float lakeThreshold;
    public float lakeScale;
    public float grainThreshold;
    public float grainScale;
    public float herbThreshold;
    public float herbScale;
    public float coalThreshold;
    public float coalScale;
    public float gemThreshold;
    public float gemScale;

    /// <summary>
    /// Candidate biomes for non-origin biome cells; BiomeIndexAtBiomeCoord returns indices into
    /// this list.
    /// </summary>
    public List<Biome> randomlyAvailableBiomes;
    public Biome optionalPrimaryBiome;
    
    /// <summary>
    /// Allocates all collections before anything else can use them. The GridPos and Coord sets and
    /// dictionaries use custom equality comparers, and PrefabManager.Instance must already be set
    /// because the particle pools read its prefabs.
    /// </summary>
    private void Awake()
    {
        cachedResourceConfig =
            new Dictionary<ItemType, ResourceGenData>(new ItemEqualityComparer());

        // The singleton is set only after cachedResourceConfig exists, and before the other
        // collections are allocated.
        _instance = this;
        waterBlocks = new List<WaterBlock>();
        waterBlocksToDestroy = new List<WaterBlock>();
        modifiedPositionQueue = new HashSet<GridPos>(new GridPosEqualityComparer());
        navAssessmentQueue = new HashSet<GridPos>(new GridPosEqualityComparer());
        entityStateQueue = new HashSet<WorldEntity>();
        secondaryPositionQueue = new HashSet<GridPos>(new GridPosEqualityComparer());
        accessPointMetadataQueue = new HashSet<AccessPoint>();
        buildingMetadataQueue = new HashSet<GridPos>(new GridPosEqualityComparer());
        itemSourceGrowthMetadataQueue = new HashSet<ItemSource>();
        newlyInvalidChutes = new HashSet<GridPos>(new GridPosEqualityComparer());
        newlyValidChutes = new HashSet<GridPos>(new GridPosEqualityComparer());
        agentReassessQueue = new HashSet<ItemAgent>();
        neighborsToUpdate = new HashSet<GridPos>(new GridPosEqualityComparer());
        hiddenBuildings = new Dictionary<Coord, BuildingType>();

        gridPosCollection = new GridPosCollection();
        // The capacities of 65000 and 5000 only presize the tables; they are not limits.
        biomeIndexCache = new Dictionary<Coord, Biome>(65000, new CoordEqualityComparer());
        
        blocks = new Dictionary<GridPos, Block>(5000, new GridPosEqualityComparer());
        blockColumns = new Dictionary<Coord, BlockColumn>(5000, new CoordEqualityComparer());
        blockChunks = new Dictionary<Coord, HashSet<Block>>(5000, new CoordEqualityComparer());

        terrainColumns = new Dictionary<Coord, TerrainColumn>(65000, new CoordEqualityComparer());

        overlayPositionsToScan = new HashSet<Coord>(new CoordEqualityComparer());
        tempBuildingHashSet = new HashSet<Building>();

        cachedCornerArray = new float[4];

        // The three particle pools take their prefabs from PrefabManager here, so a missing prefab
        // shows up at Awake time.
        regenerateParticles = new DynamicPool<PooledParticleSystem>(PrefabManager.Instance.regenerateResourcesEffect, 5, null, false);
        squareBurstParticles = new DynamicPool<PooledParticleSystem>(PrefabManager.Instance.squareBurstEffect, 5, null, false);
        targetingBurstParticles = new DynamicPool<PooledParticleSystem>(PrefabManager.Instance.targetingBurstEffect, 5, null, false);

        // Nav Manager and Debug Commands are added as fresh root GameObjects at the origin, so
        // their own Awake methods run as the components are added.
        GameObject theNav = new GameObject()
        {
            transform =
            {
                position = Vector3.zero
            }
        };
        theNav.name = "Nav Manager";
        theNav.AddComponent<NavManager>();

        GameObject debugCommands = new GameObject()
        {
            transform =
            {
                position = Vector3.zero
            }
        };
        debugCommands.name = "Debug Commands";
        debugCommands.AddComponent<DebugCommands>();

        // Replaces whatever was assigned in the inspector.
        debugTerrainDetails = new GameObject();
        debugTerrainDetails.transform.position = Vector3.zero;
        debugTerrainDetails.name = "Terrain Detail Objects";
        debugTerrainDetails.transform.SetAsFirstSibling();

        randomlyAvailableBiomes = new List<Biome>();
        // One BiomeMixture for each of the four neighboring biome cells that
        // CalcBiomeMixtureAtWorldPosition weighs.
        biomeMixture = new[]{new BiomeMixture(), new BiomeMixture(), new BiomeMixture(), new BiomeMixture()};
    }

    /// <summary>
    /// Writes only when the singleton's showDebug is set; it dereferences Instance, so it must not
    /// be called before Awake.
    /// </summary>
    public static void Log(string s)
    {
        if(Instance.showDebug)
        {
            Debug.Log(s);
        }
    }

    /// <summary>
    /// Warms each biome generator's cached calculations, then runs DrawBlocks. It neither reseeds
    /// nor recreates chunks; RandomizeAndBuildTerrain does those steps before calling it.
    /// </summary>
    public void BuildTerrainWithCurrentParameters()
    {
        optionalPrimaryBiome?.genFunction.CacheCalculations();

        foreach(var biome in randomlyAvailableBiomes)
        {
            biome.genFunction.CacheCalculations();
        }


        DrawBlocks();
    }

    /// <summary>
    /// Regenerates a preview of only optionalPrimaryBiome, then redraws every terrain's procedural
    /// textures.
    /// </summary>
    public void RebuildSingleBiome()
    {
        RenderManager.Instance.Reset();
        // Turning off the base region and origin flattening lets the preview show the raw biome
        // shape.
        generateMapWithBaseRegion = false;
        flattenOrigin = false;
        // Passing a null list makes optionalPrimaryBiome the only biome. ExtremeSmall maps to
        // radius 0, which builds the radius-2 chunk grid and disables edge water.
        RandomizeAndBuildTerrain(optionalPrimaryBiome, null, BlockManager.MaxChunkRadiusForMapSizeType(MapSizeType.ExtremeSmall));

        // Textures are redrawn after generation because RandomizeAndBuildTerrain does not draw
        // them.
        foreach(var t in TerrainManager.Instance.terrainDictionary)
        {
            t.Value.DrawProceduralTerrainTextures();
        }

    }

    /// <summary>
    /// Resolves the primary biome, replaces the candidate list, resets chunks, seeds the generators
    /// and builds terrain. For example, with a list [A,B,C] and starting biome B, primaryBiomeIndex
    /// is 1 and optionalPrimaryBiome is null; with starting biome D, or with a null list, the index
    /// is -1 and D is kept as optionalPrimaryBiome.
    /// </summary>
    public void RandomizeAndBuildTerrain(Biome startingBiome, List<Biome> otherAvailableBiomes, int inMaxChunkRadius)
    {

        if (otherAvailableBiomes is null || !otherAvailableBiomes.Contains(startingBiome))
        {
            primaryBiomeIndex = -1;
            optionalPrimaryBiome = startingBiome;
        }
        else
        {
            primaryBiomeIndex = otherAvailableBiomes.IndexOf(startingBiome);
            optionalPrimaryBiome = null;
        }

        // Cached biome lookups belong to the previous biome setup.
        biomeIndexCache.Clear();

        // record this in case it wasn't a particular list or null
        if(otherAvailableBiomes != randomlyAvailableBiomes)
        {
            // Clearing is skipped when the caller passes randomlyAvailableBiomes itself, because
            // clearing it first would leave nothing to copy back.
            randomlyAvailableBiomes.Clear();
            if (otherAvailableBiomes != null)
            {
                randomlyAvailableBiomes.AddRange(otherAvailableBiomes);
            }
        }

        // Fixes which edge-falloff formula BasicTerrainHeight uses for this map.
        mapGenLogicVersion = 1;
        int mountainThreshold = 1;

        maxChunkRadius = inMaxChunkRadius;

        // Chunks are created only when the dictionary is empty after ClearTerrain.
        TerrainManager.Instance.ClearTerrain();

        if(TerrainManager.Instance.terrainDictionary.Count == 0)
        {

            // The loops cover -r to r-1 on each axis, so 2r by 2r chunks; radius 0 falls back to
            // 2, giving 16 chunks from -2 to 1.
            int localMaxRadius = maxChunkRadius == 0 ? 2 :maxChunkRadius;
            for(int i = -localMaxRadius; i < localMaxRadius; i++)
            {
                for(int k = -localMaxRadius; k < localMaxRadius; k++)
                {
                    // Only chunks with both indices in -1..0 are real, so with radius 2 the four
                    // central chunks are real and the other 12 are dummies, unless
                    // ForceDummyResources makes every chunk a dummy.
                    var isDummy = GameManager.ForceDummyResources() || i < -mountainThreshold ||
                                  i >= mountainThreshold ||
                                  k < -mountainThreshold ||
                                  k >= mountainThreshold;

                    TerrainManager.Instance.Create(coord: new Coord(i, k), isDummy);
                }
            }
        }

        // Seeding must come before InitializeFromMasterSeed and terrain building, because both
        // read the new seed and offsets.
        InitializeRandomSeed(gm.specifiedRandomSeed);

        // The primary biome's generator is initialized separately because it may not be in
        // randomlyAvailableBiomes.
        optionalPrimaryBiome?.genFunction.InitializeFromMasterSeed();
        foreach(var biome in randomlyAvailableBiomes)
        {
            biome.genFunction.InitializeFromMasterSeed();
        }

        BuildTerrainWithCurrentParameters();
    }

    /// <summary>
    /// Stores the master seed and derives every seed-dependent offset.
    /// </summary>
    public void InitializeRandomSeed(int masterSeed)
    {
        
        randomSeed = masterSeed;
        // A separate generator so that later GetRandomTerrainSeed calls do not shift the offsets
        // below.
        terrainSeedGenerator = RepeatableRandom.SeededInstance(masterSeed);

        // Each offset uses a fresh generator seeded with masterSeed, so each one depends only on
        // the seed and not on how many values were drawn before it.
        var initRng =RepeatableRandom.SeededInstance(masterSeed);
        randomizedGrassOffset = new Coord(initRng.Next(10000, 20000), initRng.Next(10000, 20000));

        var initRng2 = RepeatableRandom.SeededInstance(masterSeed);
        randomizedShorelineOffset = new Coord(initRng2.Next(10001, 20001), initRng2.Next(10001, 20001));

        var initRng3 = RepeatableRandom.SeededInstance(masterSeed);
        // Biome offset components fall in 0..127 on both axes.
        randomizedBiomeOffset = new Coord(initRng3.Next(0, 128), initRng3.Next(128));
    }

    #region Access

    /// <summary>
    /// Returns the column's surface row, or -maxY when no terrain column exists there.
    /// </summary>
    public GridPos GetTerrainPos(int x, int z)
    {
        var y = GetTerrainGlobalMinY(x, z);
        return new GridPos(x, y, z);
    }

    public TerrainColumn GetTerrain(int x, int z)
    {
        var c = new Coord(x, z);
        return GetTerrain(c);
    }

    /// <summary>
    /// Returns null both when the coordinate was never registered and when RemoveTerrainColumn
    /// nulled it.
    /// </summary>
    public TerrainColumn GetTerrain(Coord terrainCoord)
    {
        if (terrainColumns.TryGetValue(terrainCoord, out var t))
        {
            return t;
        }
        return null;
    }
    
    public TerrainColumn GetTerrain(GridPos p)
    {
        var c = new Coord(p.x, p.z);
        return GetTerrain(c);
    }

    /// <summary>
    /// Stores null under the coordinate instead of removing the key; GetTerrain treats both cases
    /// the same.
    /// </summary>
    public void RemoveTerrainColumn(TerrainColumn c)
    {
        if(c is null)
        {
            return;
        }
        terrainColumns[c.coord] = null;
    }

    /// <summary>
    /// Floors each axis, so negative values round down: x = -0.5 gives -1, not 0. Y is scaled by
    /// GridPos.blockHeight before flooring.
    /// </summary>
    public static GridPos ClosestBlockPos(Vector3 vector)
    {
        return new GridPos(Mathf.FloorToInt(vector.x), 
            Mathf.FloorToInt(vector.y * GridPos.blockHeight), 
            Mathf.FloorToInt(vector.z));
    }

    public BlockColumn GetBlockColumn(Coord coord)
    {
        if(blockColumns.TryGetValue(coord, out var t))
        {
            return t;
        }
        return null;
    }

    public BlockColumn GetBlockColumn(int x, int z)
    {
        var coord = new Coord(x, z);
        if(blockColumns.TryGetValue(coord, out var t))
        {
            return t;
        }
        return null;
    }

    /// <summary>
    /// Null means nothing has been registered at that position; blocks exist only where
    /// CreateEmptyBlock put one.
    /// </summary>
    public Block GetBlock(GridPos p)
    {
        if(blocks.TryGetValue(p, out var b))
        {
            return b;
        }

        return null;
    }

    public Block GetBlock(int x,int y, int z)
    {
        GridPos p = new GridPos(x, y, z);
        return GetBlock(p);
    }

    /// <summary>
    /// Routes an edited position into the right queue without processing it.
    /// </summary>
    public void TryQueueMetadata(GridPos p)
    {
        // Positions touched while loading are dropped, not deferred.
        if(GameManager.isLoading)
        {
            return;
        }
        // Adding to modifiedPositionQueue while ProcessMetadataQueue enumerates it would throw, so
        // mid-pass edits wait in the secondary queue.
        if(isProcessingQueue)
        {
            secondaryPositionQueue.Add(p);
            return;
        }

        modifiedPositionQueue.Add(p);
    }

    
    /// <summary>
    /// May return null when the surface position has no registered block.
    /// </summary>
    public Block TopTerrainBlock(int x, int z)
    {
        var y = GetTerrainGlobalMinY(x, z);
        return GetBlock(x, y,z);
    }

    #endregion

    #region Items

    /// <summary>
    /// Places one generated resource at a column, unless the block there already holds an entity.
    /// </summary>
    private void DrawMapItemSource(ItemType type, int x, int y, int z) 
    {

        // Fish always sit on the sea-level row, whatever surface row the caller passed.
        if(type == ItemType.Fish)
        {
            y = BlockManager.seaLevelBlockY;
        }
        GridPos pos = new GridPos(x, y, z);

        // Dummy mode only creates visuals and never checks the block for existing entities.
        if(isCreatingDummyResources)
        {
            CreateDummyItemSource(type, pos);
            return;
        }

        Block b = GetBlock(pos);

        // The generator does not stack a resource on a block that already has any entity.
        if (b != null && b.HasAnyGameEntity())
        {
            return;
        }

        CreateFullyGrownItemSource(type, pos, true);
    }

    /// <summary>
    /// Creates a freshly planted source at grow progress 0 whose capacity is the random capacity
    /// divided by Data.FarmedResourceFactor. It needs an in-bounds position, because
    /// CreateItemSource's result is used without a check.
    /// </summary>
    public void CreateUngrownItemSource(ItemType resourceItem, GridPos actualPosition)
    {
        var s = CreateItemSource(resourceItem, actualPosition, 0f);
        // The inventory must exist before metadata, render and growth state are computed from it.
        s.InitializeInventory(resourceItem, ItemSource.GetRandomCapacity(resourceItem) / Data.FarmedResourceFactor);
        s.CalcInventoryMetadata();
        s.CreateRandomRender();
        s.OnCreatedFromCursor();
        s.CalcGrowthState();
    }
    
    /// <summary>
    /// Builds visuals only, with no Block, ItemSource or target registration; every GameObject it
    /// instantiates is added to RenderManager.tempRenderObjects.
    /// </summary>
    private void CreateDummyItemSource(ItemType resourceItem, GridPos actualPosition)
    {

        // Fish get no placeholder at all.
        if(resourceItem == ItemType.Fish)
        {
            return;
        }
        MeshInstancer theRenderer = null;
        bool isMature = true;
        var actualPos = actualPosition.WorldVector;
        // With mesh instancing on, the item's look comes from a randomly chosen instancer for this
        // position.
        if (RenderManager.Instance.useMeshInstancing)
        {
            theRenderer = RenderManager.Instance.RandomInstancerForItemSource(resourceItem, isMature, actualPosition);
        }

        // Without an instancer the prefab branch below is used instead.
        if(theRenderer != null)
        {
            float whiteN = GameUtility.WhiteNoiseFloat(actualPosition.x, actualPosition.z);
            var offset = ItemSource.RandomLocalPosition(resourceItem, isMature, actualPosition);
            InstanceHandle handle = new InstanceHandle();
            handle.AddData(theRenderer, actualPos + offset, whiteN);

            // When the handle is accepted as a detail instance, no prefab object is made.
            if (ItemSource.TryAddDetailInstance(handle, resourceItem, actualPosition))
            {
                return;
            }

            GameObject resourceDetailPrefab = ItemSource.ResourceDetailPrefab(resourceItem);
            if (null != resourceDetailPrefab)
            {
                // Berries, cotton and herbs are tilted 20 degrees about x; other types stand
                // upright. The y rotation comes from the same white-noise value as the instance
                // data.
                float xRot = 0f;

                switch (resourceItem)
                {
                    case ItemType.Berries:
                    case ItemType.Cotton:
                    case ItemType.Herb:
                        xRot = 20f;
                        break;
                }

                var yRot = whiteN * Mathf.Rad2Deg;
                var rot = Quaternion.Euler(xRot, yRot, 0f);

                GameObject go = Instantiate(resourceDetailPrefab, actualPos + offset, rot);
                go.transform.localScale = Vector3.one;

                // Tracked so RenderManager can dispose of the placeholder objects later.
                RenderManager.Instance.tempRenderObjects.Add(go);

            }
        }
        else
        {
            // Fallback when instancing is off or no instancer was found.
            GameObject resourceRender = ItemSource.RandomRenderPrefab(resourceItem, actualPosition);
            if (null != resourceRender)
            {
                var offset = ItemSource.RandomLocalPosition(resourceItem, true, actualPosition);
                              Vector3 testPos = actualPos + offset;

                GameObject go = Instantiate(resourceRender, testPos,
                    GameUtility.WhiteNoiseRotation(actualPosition.x, actualPosition.z));
                RenderManager.Instance.tempRenderObjects.Add(go);

                if (resourceItem == ItemType.Fish)
                {
                    go.transform.localPosition = Vector3.zero;

                    go.transform.rotation = Quaternion.identity;

                    this.transform.position = actualPosition.VectorWithHeight(0.2f);
                }

                go.transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// Creates a mature source at grow progress 1 with a random capacity that is filled completely.
    /// </summary>
    public void CreateFullyGrownItemSource(ItemType resourceItem, GridPos actualPosition, bool includeUnderground)
{
    ItemSource s = CreateItemSource(resourceItem, actualPosition, 1f);
    if(null == s)
    {
        Debug.LogError("Unable to create " + resourceItem + " at " + actualPosition);
        return;
    }
    // FillDesignatedSlotsToCapacity needs the inventory initialized first, and metadata must be
    // computed after the fill.
    s.InitializeInventory(resourceItem, ItemSource.GetRandomCapacity(resourceItem));
    s.inventory.FillDesignatedSlotsToCapacity();
    s.CalcInventoryMetadata();
    s.CreateRandomRender();
    // An underground source whose type passes the mine-output filter also gets a copy at row 1300
    // through CreateMiningResource. That call passes includeUnderground false, so the copy never
    // makes another copy.
    if(actualPosition.y < GridPos.minOverlayLayer && includeUnderground && Item.MatchesFilterCache(resourceItem, ItemType.FilterMineOutput))
    {
        CreateMiningResource(resourceItem, actualPosition.WithHeight(1300));
    }
}

/// <summary>
/// Does nothing if any block is already registered at that position, so repeat calls create at most
/// one copy.
/// </summary>
public void CreateMiningResource(ItemType resourceItem, GridPos miningPosition)
{
    Block b = GetBlock(miningPosition);
    if (b != null)
    {
        return;
    }

    CreateFullyGrownItemSource(resourceItem, miningPosition, false);
}

/// <summary>
/// Like CreateFullyGrownItemSource but with a given capacity and no underground copy; grow progress
/// is still 1.
/// </summary>
public void CreatePartiallyGrownItemSource(ItemType resourceItem, GridPos actualPosition, int capacity)
{
    ItemSource s = CreateItemSource(resourceItem, actualPosition, 1f);
    s.InitializeInventory(resourceItem, capacity);
    s.inventory.FillDesignatedSlotsToCapacity();
    s.CalcInventoryMetadata();
    s.CreateRandomRender();
}

/// <summary>
/// Takes TargetManager.Index as the new target ID.
/// </summary>
public ItemSource CreateItemSource(ItemType type, GridPos createPos, float growProgress)
{
    uint newTargetID = TargetManager.Index;
    return CreateItemSource(type, createPos, newTargetID, growProgress);
}

/// <summary>
/// Returns null when no terrain chunk covers the position; otherwise instantiates the generic item
/// source, attaches it to the block there (created if absent) and registers it under targetID.
/// </summary>
public ItemSource CreateItemSource(ItemType resourceItem, GridPos createPos, uint targetID, float growProgress)
{
    // InBounds only checks for a terrain chunk, so this can pass even when no block exists yet.
    if(!InBounds(createPos))
    {
        Debug.LogWarning("Out of bounds " + createPos);
        return null;
    }

    // TerrainAverage places the object at the midpoint of the column's terrain height.
    Vector3 useVector = CreateVectorForPos(createPos, OffsetType.TerrainAverage);

    GameObject go = Instantiate(PrefabManager.Instance.genericItemSource, useVector, Quaternion.identity);
    ItemSource s = go.GetComponent<ItemSource>();
    s.LoadDef(resourceItem);
    s.growProgress = growProgress;

    // An existing block is reused so other components on it are kept.
    Block b = GetBlock(createPos);
    if(b == null)
    {
        s.block = CreateEmptyBlock(createPos);
    }
    else
    {
        s.block = b;
    }

    // The block is marked as allowing water fill and its item source slot points back at the new
    // source.
    s.block.allowsWaterFill = true;
    s.block.itemSource = s;
    // Output-only means the source's inventory can only be taken from.
    s.inventory.isOutputOnly = true;
    s.ConfigureForPosition();

    // Registration comes last, after the source is fully set up.
    TargetManager.Add(s, targetID);

    return s;
}

    /// <summary>
    /// Draws a 0.5-wide wireframe box from offset + 0.1 to offset + 0.4 above the position's world
    /// vector using Debug.DrawLine.
    /// </summary>
    private void DrawDebugLines(GridPos p, float offset, Color c)
    {
        var y1 = offset + .1f;
        var y2 = offset + .4f;

        var v = p.WorldVector;

        var p1 = v + new Vector3(0.25f, y1, 0.25f);
        var p2 = v + new Vector3(0.25f, y1, -0.25f);
        var p3 = v + new Vector3(-0.25f, y1, -0.25f);
        var p4 = v + new Vector3(-0.25f, y1, 0.25f);
        var p5 = v + new Vector3(0.25f,y2, 0.25f);
        var p6 = v + new Vector3(0.25f,y2, -0.25f);
        var p7 = v + new Vector3(-0.25f,y2, -0.25f);
        var p8 = v + new Vector3(-0.25f,y2, 0.25f);

        // Each of the 12 edges stays visible for three seconds.
        var debugDur = 3f;
        Debug.DrawLine(p1, p2, c, debugDur);
        Debug.DrawLine(p2, p3, c, debugDur);
        Debug.DrawLine(p3, p4, c, debugDur);
        Debug.DrawLine(p4, p1, c, debugDur);
        Debug.DrawLine(p5, p6, c, debugDur);
        Debug.DrawLine(p6, p7, c, debugDur);
        Debug.DrawLine(p7, p8, c, debugDur);
        Debug.DrawLine(p8, p5, c, debugDur);
        Debug.DrawLine(p1, p5, c, debugDur);
        Debug.DrawLine(p2, p6, c, debugDur);
        Debug.DrawLine(p3, p7, c, debugDur);
        Debug.DrawLine(p4, p8, c, debugDur);
    }

    #endregion

    #region Placement

    /// <summary>
    /// Moves a building to another block and rebuilds its footprint and access points. It logs and
    /// returns if the building or its block is null.
    /// </summary>
    public void MoveBuildingToBlock(Building movedBuilding, GridPos nextPos, int nextFacingDir)
{
    if (null == movedBuilding)
    {
        Debug.LogError("Null building in MovePathToBlock:" + nextPos);
        return;
    }

    var oldBlock = movedBuilding.block;
    if (null == oldBlock)
    {
        Debug.LogError("Null block in MovePathToBlock:" + nextPos + "");
        return;
    }

    // The old obstruction footprint is cleared while the building still points at the old block;
    // it is loaded again after the move.
    movedBuilding.ClearObstructingPositions();

    // The old block's building slot is emptied before the new one is filled, so the building is
    // never in two slots.
    oldBlock.building = null;

    Block newBlock = GetBlock(nextPos);
    if (newBlock == null)
    {
        newBlock = CreateEmptyBlock(nextPos);
    }

    newBlock.building = movedBuilding;

    movedBuilding.block = newBlock;

    movedBuilding.facingDir = nextFacingDir;

    movedBuilding.gameObject.transform.SetPositionAndRotation(nextPos.WorldVector, GridData.RotationForDir(nextFacingDir));
    
    // Each access point is removed from NavManager, recomputed for the new position and facing,
    // then added back, so nav never holds an entry at the old position.
    foreach (var ap in movedBuilding.accessPoints)
    {
        NavManager.Instance.RemoveAccessPoint(ap);

        ap.CalcWorldPos(newBlock.Position, nextFacingDir);
        ap.RecalcNavLink();
        ap.parentBuilding.CalcEntityAlertState();

        NavManager.Instance.AddAccessPoint(ap);
    }

    // Loaded after block and facing are set, so the footprint uses the new position.
    movedBuilding.LoadObstructingPositions();

    movedBuilding.OnWorldPositionChanged();
}

    /// <summary>
    /// Moves a structure into the slot that matches its kind (overlay, path or plain) on the target
    /// block, refunding whatever was already in that slot.
    /// </summary>
    public void MoveStructureToBlock(Structure movedStructure, GridPos nextPos)
    {
        if (null == movedStructure)
        {
            Debug.LogError("Null structure in MovePathToBlock:" + nextPos);
            return;
        }

        // oldBlock must not be null; its position is read before the move.
        Block oldBlock = movedStructure.block;
        GridPos oldBlockPos = oldBlock.Position;
        
        Block block = GetBlock(nextPos);
        if (block == null)
        {
            block = CreateEmptyBlock(nextPos);
        }
        
        // The old slot is cleared only if the block really changed and still points at this
        // structure; moving to the same block keeps the slot filled.
        if (Structure.IsOverlay(movedStructure.type))
            {
                if (null != block.overlayStructure)
                {
                    block.overlayStructure.RemoveAndRefund(true);
                }
                block.overlayStructure = movedStructure;
                
                // The same pattern is repeated for the path and plain slots below.
                if(oldBlock != block && oldBlock.overlayStructure == movedStructure)
                {
                    oldBlock.overlayStructure = null;
                }
                
            }
        else
        {
            if (movedStructure is AgentPath ap)
            {
                if (null != block.pathStructure)
                {
                    block.pathStructure.RemoveAndRefund(true);
                }
                block.pathStructure = ap;
                
                if(oldBlock != block && oldBlock.pathStructure == movedStructure)
                {
                    oldBlock.pathStructure = null;
                }
            }
            else
            {
                if (null != block.structure)
                {
                    block.structure.RemoveAndRefund(true);
                }
                block.structure = movedStructure;
                
                if(oldBlock != block && oldBlock.structure == movedStructure)
                {
                    oldBlock.structure = null;
                }
            }
        }
        
        // The structure's block reference is updated before its layer, height and transform are
        // recomputed from it.
        movedStructure.block = block;

        // worldHeight is the row times GridPos.blockHeight, matching CreateStructure.
        movedStructure.CalcOverlayLayer();
        movedStructure.worldHeight = nextPos.y * GridPos.blockHeight;
        movedStructure.transform.position = nextPos.WorldVector;
        movedStructure.ApplyFacingDirToRender();

        // Notifies the old block, which may now be empty.
        oldBlock.OnComponentRemoved();

        // Only the target position is queued; the caller decides when to run ProcessMetadataQueue.
        TryQueueMetadata(nextPos);
        
      

    }

    #endregion

    #region Updating

    /// <summary>
    /// Recomputes linked positions for the building anchored at each queued position, then clears
    /// the queue.
    /// </summary>
    public void ProcessBuildingUpdateQueue()
    {
        foreach(var p in buildingMetadataQueue)
        {
            // includeObstructed is false, so only a block whose building slot is set counts.
            var b = TryGetBuilding(p, false);
            if(null != b)
            {
                b.CalcAllLinkedPositions();
            }
        }

        buildingMetadataQueue.Clear();
    }

    /// <summary>
    /// Recomputes growth state for each queued source, then clears the queue.
    /// </summary>
    public void ProcessItemSourceUpdateQueue()
    {
        foreach(var s in itemSourceGrowthMetadataQueue)
        {
            s.CalcGrowthState();
        }

        itemSourceGrowthMetadataQueue.Clear();
    }

    /// <summary>
    /// Only agents targeting an invalidated chute are changed; if there is no valid chute to move
    /// to, the agent is left alone.
    /// </summary>
    private void ProcessChuteRetargetingQueue()
    {
        foreach (var p in newlyInvalidChutes)
        {
            NavData oldChuteData = NavManager.Instance.GetData(p);
            foreach (var agent in AgentManager.Instance.agents)
            {
                // Checks every agent once for each invalid chute, so cost grows with agents times
                // invalid chutes.
                if (agent.IsTargeting(oldChuteData))
                {
                    // The nearest valid chute comes from GridPos.TryGetClosestGridPosInList; the
                    // red debug line marks the old chute and the blue one the new target.
                    if (GridPos.TryGetClosestGridPosInList(p, newlyValidChutes, out var validPosition))
                    {
                        NavData newData = NavManager.Instance.GetData(validPosition);
                        if (newData != null)
                        {
                            agent.ReplaceTargetNode(oldChuteData, newData);
                            Debug.DrawLine(agent.transform.position, p.WorldVector, Color.red, 3f);
                            Debug.DrawLine(agent.transform.position, validPosition.WorldVector, Color.blue, 3f);
                        }
                    }
                }
            }
        }
        // All three sets are cleared whether or not any agent was retargeted.
        newlyInvalidChutes.Clear();
        newlyValidChutes.Clear();
        agentReassessQueue.Clear();
    }

    /// <summary>
    /// Recomputes neighbor matching for nav nodes queued outside a metadata pass.
    /// </summary>
    public void ProcessNavUpdateQueue()
    {
        if(navAssessmentQueue.Count > 0)
        {
            CalcMatchingNeighborsForPositions(navAssessmentQueue);
        }
        navAssessmentQueue.Clear();
    }

    /// <summary>
    /// Recomputes alert state for each queued entity, then clears the queue.
    /// </summary>
    public void ProcessEntityStateQueue()
    {
        if(entityStateQueue.Count > 0)
        {
            foreach(var e in entityStateQueue)
            {
                e.CalcEntityAlertState();
            }
        }
        entityStateQueue.Clear();
    }

    /// <summary>
    /// Reused buffer for the ring of positions added around the queued set.
    /// </summary>
    HashSet<GridPos> neighborsToUpdate;
    // Iterating the queue builds up more queued items, create an iternal secondary queue to hold them
    // and copy it to the queue after if for metadata updates since those don't trigger other updates
    public void ProcessMetadataQueue()
    {
        // A nested call returns at once; positions queued meanwhile sit in secondaryPositionQueue
        // until the running pass drains them.
        if(isProcessingQueue)
        {
            Debug.Log("Cancel metadata process - already in progress!");
            return;
        }
        
        // With nothing queued, the follow-up queues below are not run either.
        if(modifiedPositionQueue.Count == 0)
        {
            return;
        }

        // From here until the flag is reset, TryQueueMetadata redirects to the secondary queue.
        isProcessingQueue = true;
        // Debug boxes show each pass: white for processed, red for destroyed, blue for added
        // neighbors.
        bool showDebugMetadataDraw = true;

        // Local metadata is computed before blocks that became empty are destroyed.
        foreach(var p in modifiedPositionQueue)
        {
            Color c = Color.white;
            Block b = GetBlock(p);

            if (b != null)
            {
                b.CalcLocalMetadata();
                if (b.IsEmpty())
                {
                    // calcMetadata is false because UpdateMetadataNear would only queue into the
                    // secondary set and hit the re-entry guard.
                    DestroyBlock(b, false);
                    c = Color.red;
                }
            }

            if (showDebugMetadataDraw)
            {
                DrawDebugLines(p, 0f, c);
            }
        }

        // pick up any additional blocks to update on the outskirts of the queued set
        neighborsToUpdate.Clear();
        // Neighbors are collected in a separate set and merged afterward, because adding to
        // modifiedPositionQueue while enumerating it would throw. The growth is one ring deep, not
        // repeated.
        foreach (var p in modifiedPositionQueue)
        {
            gridPosCollection.LoadListForCenter(p);
            foreach (var p2 in gridPosCollection.positionList)
            {
                if (!modifiedPositionQueue.Contains(p2) && !neighborsToUpdate.Contains(p2))
                {
                    neighborsToUpdate.Add(p2);
                    if (showDebugMetadataDraw)
                    {
                        DrawDebugLines(p2, 0f, Color.blue);
                    }
                }
            }
        }
        // From here on the queue holds both the edited positions and their neighbors.
        foreach (var p2 in neighborsToUpdate)
        {
            modifiedPositionQueue.Add(p2);
        }

        // Process path changes in a distinct step so metadata calculations are all done at the same time
        foreach(var p in modifiedPositionQueue)
        {
            NavManager.Instance.UpdateLocalNavDataAtPosition(p);
        }

        // Water reacts after local nav data is updated and before neighbor matching.
        WaterManager.Instance.OnMetadataChangedForPositions(modifiedPositionQueue);

        // Order matters: nav neighbors first, then path connections, then buildings and
        // structures, which raise the stale flags checked at the end of the call.
        CalcMatchingNeighborsForPositions(modifiedPositionQueue);
        CalcPathConnectionsForPositions(modifiedPositionQueue);
        // Also rescans overlay connections and marks markets and houses stale.
        UpdateBuildingsAndStructuresForPositions(modifiedPositionQueue);

        // Terrain textures and grass are refreshed only for positions on the surface or on row
        // 1300.
        UpdateTerrainDetailsForPositions(modifiedPositionQueue);

        UpdateAccessPointMetadataForPositions(modifiedPositionQueue);

        // Cleared before the flag is reset so that secondary positions can be moved in without
        // mixing with finished ones.
        modifiedPositionQueue.Clear();

        // Reset before recursing so the nested call is not treated as a re-entry.
        isProcessingQueue = false;

        // For example, if pass one queues three positions while running, pass two handles them;
        // the follow-up queues run only once a pass ends with an empty secondary queue.
        if(secondaryPositionQueue.Count > 0)
        {
            foreach(var p in secondaryPositionQueue)
            {
                modifiedPositionQueue.Add(p);
            }
            secondaryPositionQueue.Clear();

            // Each recursive pass again adds neighbors and may queue more; recursion stops when a
            // pass queues nothing new.
            ProcessMetadataQueue();
        }
        else
        {
            // These run once, after the last metadata pass, in nav, building, item-source, chute,
            // entity order.
            ProcessNavUpdateQueue();
            ProcessBuildingUpdateQueue();
            ProcessItemSourceUpdateQueue();
            ProcessChuteRetargetingQueue();
            ProcessEntityStateQueue();

            // Network rebuilds happen only when a pass raised the matching stale flag.
            if(isHouseMarketRoadNetworkStale)
            {
                BuildingManager.CalcAllHouseMarketLinks(true);
            }

            if(areAnyMineShaftLinksStale)
            {
                BuildingManager.ScanStaleMiningNetworks(false);
            }

            if(BuildingManager.isHouseNetworkMetadataStale)
            {
                BuildingManager.CalcHouseNetworkMetadata();
            }
        }
    }

    /// <summary>
    /// Queues the access point at each changed position, then recalculates nav links and
    /// parent-building alert state for everything queued.
    /// </summary>
    private void UpdateAccessPointMetadataForPositions(HashSet<GridPos> positionList)
    {
        foreach(var p in positionList)
        {
            var ap = NavManager.Instance.GetAccessPoint(p);
            if(ap != null)
            {
                accessPointMetadataQueue.Add(ap);
            }
        }

        // Each parent building's alert state is recalculated after its access point's link, so the
        // state sees the new link.
        foreach(var ap in accessPointMetadataQueue)
        {
            ap.RecalcNavLink();
            ap.parentBuilding.CalcEntityAlertState();
        }
        accessPointMetadataQueue.Clear();
    }

    /// <summary>
    /// Only surface rows and row 1300 have textures and grass that depend on metadata.
    /// </summary>
    private void UpdateTerrainDetailsForPositions(HashSet<GridPos> positionList)
    {
        foreach(var p in positionList)
        {
            // The surface row is read again here, so a height change earlier in the pass is
            // already reflected.
            if(p.y == GetTerrainGlobalMinY(p.x, p.z) ||
                p.y == 1300)
            {
                TerrainUtility.TestGrassState(p.x, p.z);

                TerrainUtility.DrawProceduralTerrainTexture(p.x, p.z);
            }
        }
    }

    #endregion

    #region Creation

    /// <summary>
    /// Creates a player-placed building, runs a full metadata pass, then runs the cursor hooks and,
    /// for a Base, lays footpaths around it.
    /// </summary>
    public Building CreateBuildingFromCursor(BuildingType type, GridPos createPos, int placeDir)
    {
        uint newTargetID = TargetManager.Index;

        // The ID is taken from TargetManager.Index at this moment.
        Building b = CreateBuilding(type, createPos, placeDir, newTargetID);

        // Called before the metadata pass so the building's world-position state is current when
        // neighbors recompute.
        b.OnWorldPositionChanged();

        // The new block's metadata is settled before PerfomCreateFromCursor runs.
        ProcessMetadataQueue();

        // The building type is passed back in; for a Base the footpaths below depend on it.
        b.PerfomCreateFromCursor(type);

        // A Base also gets footpaths around its foundation and 3 blocks out on each axis. Each is
        // placed only where a footpath has no support of its own (InvalidReason.None), and one more
        // pass processes them.
        if(b.type == BuildingType.Base)
        {
            // The outer foundation ring plus the four cells three steps out on each axis.
            var positions = Building.FoundationOuterPositions(b.type, createPos, placeDir, true);
            positions.Add(createPos.Offset(new GridPos(0, 0,3)));
            positions.Add(createPos.Offset(new GridPos(0, 0,-3)));
            positions.Add(createPos.Offset(new GridPos(3, 0,0)));
            positions.Add(createPos.Offset(new GridPos(-3, 0,0)));
            foreach (var p in positions)
            {
                if(BlockValidator.SupportStateForStructure(StructureType.FootPath, p, 0) == InvalidReason.None)
                {
                    CreateStructure(StructureType.FootPath, p, 0);    
                }
            }
            
            ProcessMetadataQueue();
        }

        // GameManager is notified after any footpaths exist, and then the build cursor may cancel
        // itself.
        GameManager.Instance.OnPlayerCreatedBuilding(b);
        CustomCursor.Instance.TestBuildCursorCancel();

        return b;
    }

    /// <summary>
    /// Sets one side or one corner of a column to height h, but only if
    /// TerrainColumn.CanAutoFlatten allows the change from the current edge height.
    /// </summary>
    public void TrySmoothEdge(GridPos pos, int dirInt, float h)
    {
        TerrainColumn t = GetTerrain(pos);
        if(null == t)
        {
            return;
        }

        var edgeH = t.GlobalEdgeHeight(dirInt);
        // Skips edges that the column's own rule says cannot be auto-flattened to h.
        if(!TerrainColumn.CanAutoFlatten(h, edgeH))
        {
            return;
        }
        
        // Directions 0–3 are sides; 4–7 are corners 0–3, so dirInt 6 sets corner 2.
        if(dirInt < 4)
        {
            t.SetHeightForCornersOnSide(dirInt, h, true);
        }
        else
        {
            t.SetCorner(dirInt - 4, h, true);
        }

    }

    public void ConvertToFull(Block b)
    {
        if(b == null)
        {
            return;
        }

        Debug.Log("Convert to full not implemented");
    }

    #endregion

    #region Building

    /// <summary>
    /// Converts a block position to a world position for spawning. Overlay rows always use
    /// WorldVector, whatever offset type is asked for.
    /// </summary>
    public static Vector3 CreateVectorForPos(GridPos p, OffsetType offsetType)
    {
        // This test comes before the offset type, so overlay rows never use terrain averages.
        if(p.y >= GridPos.minOverlayLayer)
        {
            return p.WorldVector;
        }
        else if(offsetType == OffsetType.WaterAligned)
        {
            // Keeps x and z and puts the object at the sea-level row.
            return p.VectorWithHeight(BlockManager.seaLevelBlockY);
        }
        else if(offsetType == OffsetType.BlockMax)
        {
            // Uses the world position of the block above, which is the top of this block.
            var b = p.Up;
            return b.WorldVector;
        }
        else if(offsetType == OffsetType.BlockHalf)
        {

            // Base height of the row plus GridPos.CornerMid.
            return new Vector3(p.x, p.y * GridPos.blockHeight + GridPos.CornerMid, p.z);
        }
        else if(offsetType == OffsetType.BlockAverage)
        {
            // A missing column gives a y of 1.
            var c = Instance.GetTerrain(p);
            if(null == c)
            {
                return new Vector3(p.x, 1f, p.z);
            }
            var yPos = (c.globalMin + c.globalMax) / 2f;
            // The terrain midpoint is clamped into this block's vertical span; for a span from 1.0
            // to 1.5, a midpoint of 2.0 becomes 1.5.
            yPos = Mathf.Clamp(yPos, p.y * GridPos.blockHeight, (p.y + 1) * GridPos.blockHeight);
            return new Vector3(p.x, yPos, p.z);
        }
        else if(offsetType == OffsetType.TerrainAverage)
        {
            // Same midpoint without clamping, so it may lie outside the block row.
            var c = Instance.GetTerrain(p);
            if(null == c)
            {
                return new Vector3(p.x, 1f, p.z);
            }
            var yPos = (c.globalMin + c.globalMax) / 2f;
            return new Vector3(p.x, yPos, p.z);
        }
        else{
            return p.WorldVector;
        }
    }

    /// <summary>
    /// Returns null when the position has no terrain chunk or the type has no prefab; otherwise
    /// builds the building, attaches it to the block, registers it and loads its footprint.
    /// </summary>
    public Building CreateBuilding(BuildingType buildingType, GridPos createPos, int placeDir, uint targetID)
    {
        if(!InBounds(createPos))
        {
            Debug.LogWarning("Out of bounds " + createPos);
            return null;
        }

        GameObject prefab = Building.PrefabForBuilding(buildingType);
        if(null == prefab)
        {
            Debug.LogError("Null building prefab on " + buildingType);
            return null;
        }

        // The offset type comes from Building.RenderOffset for the building type.
        var useVector = BlockManager.CreateVectorForPos(createPos, Building.RenderOffset(buildingType));
        GameObject go = Instantiate(prefab, useVector, GridData.RotationForDir(placeDir));
        go.layer = 9;

        Building b = go.GetComponent<Building>();
        b.LoadDef(buildingType);

        // An existing block is reused so its other contents stay.
        Block block = GetBlock(createPos);
        if(block == null)
        {
            b.block = CreateEmptyBlock(createPos);
        }
        else
        {
            b.block = block;
        }

        b.block.allowsWaterFill = true;
        b.block.building = b;
        b.facingDir = placeDir;
        // Registered with BuildingManager before access points are computed.
        BuildingManager.Instance.AddBuilding(b);
        b.CalcAccessPoints();

        TargetManager.Add(b, targetID);
        // The obstruction footprint is loaded last, after facing and block are known.
        b.LoadObstructingPositions();

        return b;
    }

    /// <summary>
    /// True when the row equals the column's surface row; where there is no column this compares
    /// with -maxY.
    /// </summary>
    public static bool IsTerrainPos(GridPos testPos)
    {
        return testPos.y == Instance.GetTerrainGlobalMinY(testPos.x, testPos.z);
    }

    /// <summary>
    /// Surface row of the column, or -maxY when the column is missing.
    /// </summary>
    public int GetTerrainGlobalMinY(int x, int z)
    {
        TerrainColumn t = GetTerrain(x, z);
        if(null != t)
        {
            return t.globalMinBlockY;
        }

        return -maxY;
    }

    

    #endregion

    #region Structures

    /// <summary>
    /// Creates a structure and runs its cursor hook without processing metadata; the position
    /// queued by CreateStructure waits for the next ProcessMetadataQueue.
    /// </summary>
    public Structure CreateSecondaryStructure(StructureType structureType, GridPos createPos, int placeDir)
    {
        Structure s = CreateStructure(structureType, createPos, placeDir);
        s.PerformCreateFromCursor(structureType);

        GameManager.Instance.isSaveFileStale = true;
        
        return s;
    }

    /// <summary>
    /// Works out how a new structure fits the existing block, creates or updates it and runs a full
    /// metadata pass; returns null when the result is Ignore.
    /// </summary>
    public Structure CreateStructureFromCursor(StructureType structureType, GridPos createPos, int placeDir, int pathDir, out StructureLayerResult result)
    {
        // With no block at the position, nothing can conflict, so the default is DefaultValid.
        result = StructureLayerResult.DefaultValid;
        Block b = Instance.GetBlock(createPos);
        if(b != null)
        {
            result = b.LayerResultForPotentialStructure(structureType);
        }

        // Ignore means the placement changes nothing, so no metadata work is done.
        if(result == StructureLayerResult.Ignore)
        {
            return null;
        }
        else
        {
            // Direction-agnostic types are always stored facing 0.
            if(Structure.IsDirectionAgnostic(structureType))
            {
                placeDir = 0;
            }

            Structure s = CreateStructureFromCursor(structureType, createPos, placeDir, pathDir, result, MoveDir.None, MoveDir.None);
            
            // Queued and processed right away so the cursor sees the result on its next refresh.
            TryQueueMetadata(createPos);

            ProcessMetadataQueue();

            CustomCursor.Instance.forceTargetRefresh = true;

            GameManager.Instance.tutorialManager.OnCreatedPath(structureType);

            GameManager.Instance.isSaveFileStale = true;
            
            return s;
        }
    }

    /// <summary>
    /// Applies one already-classified placement: Block logs an error and returns null, Ignore
    /// returns null, Update changes the existing path, Replace removes occupants first, Append
    /// extends a MultiPath or PipePath, and every other result creates a new structure.
    /// </summary>
    public Structure CreateStructureFromCursor(StructureType structureType, GridPos createPos, int placeDir, int pathDir, StructureLayerResult result, MoveDir inletDir, MoveDir outletDir)
    {
        Block b = Instance.GetBlock(createPos);
		
	
		// Block should have been stopped by the cursor, so reaching it is logged as an error.
		if(result == StructureLayerResult.Block)
		{
			Debug.LogError("Got 'blocked' layer result in CreateStructure? Cursor should have been invalid");
            return null;
		}
        else if(result == StructureLayerResult.Ignore)
        {
            return null;
        }

       // Update expects an existing block with a path structure.
       if(result == StructureLayerResult.Update)
		{
            // Update is the result of simply selecting a different piece of existing path
            // going to a station to some material, or switching to a conveyor belt.                        
            if(b.pathStructure is ConveyorBelt)
            {
                // Conveyors and plain paths take the new facing; MultiPath switches to a single
                // path direction.
                b.pathStructure.facingDir = placeDir;
            }
            else if(b.pathStructure is MultiPath existingMp)
            {
                // Replaces the MultiPath's direction set with pathDir alone.
                existingMp.AssignSoloPathState(pathDir);
            }
            else
            {
                b.pathStructure.facingDir = placeDir;
            }

			// An agent standing on the node gets the node's default move direction, so it does not
			// keep a direction from the old layout.
			NavData nd = NavManager.Instance.GetData(createPos);
			if(nd != null && null != nd.occupyingAgent)
			{
				nd.occupyingAgent.moveDir = nd.DefaultMoveDir();
			}

            // Update returns without creating anything new.
            b.pathStructure.PerformCreateFromCursor(structureType);
			TryQueueMetadata(createPos);

            return b.pathStructure;
		}
		else if(result == StructureLayerResult.Replace)
		{
			// need to remove old line before replacing
			// note - should only happen if we are connecting
			// two stations on the same line, or if we are connecting
			// on an open end of a line to a closed end of a second line
            
            if(Structure.IsOverlay(structureType))
            {
                // Replace clears only the slot the new type will use; plain structures clear both
                // the path and the plain slot.
                if(null != b.overlayStructure)
                {
                    b.overlayStructure.RemoveAndRefund(false);
                }
            }
            else if(Structure.IsPath(structureType))
            {
                if(null != b.pathStructure)
                {
                    b.pathStructure.RemoveAndRefund(false);
                }
            }
            else
            {
                if(null != b.pathStructure)
                {
                    b.pathStructure.RemoveAndRefund(false);
                }
                if(null != b.structure)
                {
                    b.structure.RemoveAndRefund(false);
                }  
            }
		}

        Structure s;
        
        // Append reuses the existing path object instead of creating one.
        if(result == StructureLayerResult.Append)
        {
            s = b.pathStructure;
            if(null == s)
            {
                Debug.LogError("Incorrect append attempt");
                return s;
            }            
            // Only MultiPath and PipePath accept extra directions; anything else logs and is
            // returned unchanged.
            if(!(s is MultiPath || s is PipePath))
            {
                Debug.LogError("Incorrect append attempt");
                return s;
            }

            TryQueueMetadata(createPos);
        }
        else
        {
            // CreateStructure also queues the position for metadata.
            s = CreateStructure(structureType, createPos, placeDir);
        }
		
        // Runs for appended structures too, so the cursor hook fires once per placement.
        s.PerformCreateFromCursor(structureType);
        
        if(s is MultiPath mp)
        {
            // Conveyor belts always add direction 0 to a MultiPath; other multipaths add pathDir.
            if(Structure.IsConveyorBelt(structureType))
            {
                mp.AppendPathDir(0);
            }    
            else
            {
                mp.AppendPathDir(pathDir);
            }
        }
        else if(s is PipePath pp)
        {
            // Pipes record the inlet and outlet pair for this cell.
            pp.AddPipeDir(inletDir, outletDir);
        }

        return s;
    }

    /// <summary>
    /// Builds every planned item first and processes metadata once at the end, so connections are
    /// computed against the whole new path.
    /// </summary>
    public void CreateStructurePathFromCursor()
    {
        // Each item goes through the long overload with its stored layer result, so Ignore and
        // Block items create nothing.
        foreach(var p in CustomCursor.Instance.pathPlannerItems)
        {
            CreateStructureFromCursor(p.type, p.position, p.facingDir, p.pathDir, p.layerResult,p.inletDir, p.outletDir);
            GameManager.Instance.tutorialManager.OnCreatedPath(p.type);
        }
        // One metadata pass covers all queued positions and their neighbors.
        ProcessMetadataQueue();

        GameManager.Instance.isSaveFileStale = true;
        
        CustomCursor.Instance.forceTargetRefresh = true;

        GameManager.Instance.isSaveFileStale = true;
    }

    /// <summary>
    /// Returns the type of the overlay structure on the given layer's row at x,z, or None.
    /// </summary>
    StructureType OverlayConnector(StructureOverlayLayer layer, int x, int z)
    {
        var checkPos = new GridPos(x, GridPos.GridHeightForOverlayLayer(layer), z);
        var b = GetBlock(checkPos);
        if (b != null && null != b.overlayStructure)
        {
            return b.overlayStructure.type;
        }

        return StructureType.None;
    }

    /// <summary>
    /// Suggests an overlay connector to place with a path at pos, or returns null. The target must
    /// have no path or overlay, and the connector type for pathType must be available.
    /// </summary>
    public AdditionalStructure CalcAutoConnector(StructureType pathType, GridPos pos, int connectionScanDirection, bool isFirst)
    {
        // A position that already holds a path or overlay cannot take a connector.
        Block block = Instance.GetBlock(pos);
        if (block != null)
        {
            if (null != block.pathStructure || null != block.overlayStructure)
            {
                return null;
            }
        }

        // Structure.PathAutoOverlayStructure maps the path type to its connector type; None means
        // this path has none.
        StructureType overlayConnectionType = Structure.PathAutoOverlayStructure(pathType);
        if(overlayConnectionType == StructureType.None || UnlockManager.GetStructureAvailability(overlayConnectionType) != BuildObjectAvailability.Available)
        {
            return null;
        }

        // Overlay rows link to the building on the surface below; lower rows look for adjacent
        // buildings.
        if (pos.y >= GridPos.minOverlayLayer)
        {
            // The first piece of a path connects Forward and later pieces Backward.
            var connectorType = ConnectorType.Backward;
            if(isFirst)
            {
                connectorType = ConnectorType.Forward;
            }
            // Checks the building obstructing the surface block of this column.
            var b = TerrainBuilding(pos.x, pos.z);
            if (null != b && b.CanLinkToConnector(overlayConnectionType))
            {
                
                // The preview faces the scan direction for Forward and its inverse for Backward.
                var s = new AdditionalStructure(overlayConnectionType, pos, 0, connectorType)
                {
                    previewFacingDir = connectorType == ConnectorType.Forward ? connectionScanDirection : GridData.Inverse(connectionScanDirection)
                };
                return s;
            }

            // Otherwise the connector is proposed only when the surface block already has an
            // overlay of the same type.
            var terrainBlock = Instance.TopTerrainBlock(pos.x, pos.z);
            if(terrainBlock != null)
            {
                if(null != terrainBlock.overlayStructure)
                {
                    if(terrainBlock.overlayStructure.type == overlayConnectionType)
                    {
                        return new AdditionalStructure(overlayConnectionType, pos, 0, connectorType);
                    }
                }
            }
        }
        else
        {
            // isFirst marks the outgoing end of the path.
            bool isOut = isFirst;
            
            // A scan direction of -1 means any of the four sides may be used.
            if(connectionScanDirection != -1)
            {
                var possibleConnector = TryGetBuilding(pos.Offset(connectionScanDirection), true);
                // Grabbers attach only at the outgoing end and need only some building there,
                // without a CanLinkToConnector check.
                if (overlayConnectionType == StructureType.Grabber && null != possibleConnector && isOut)
                {
                    var facingDir = GridData.Inverse(connectionScanDirection);
                    return new AdditionalStructure(overlayConnectionType, pos, facingDir, possibleConnector.block.Position, connectionScanDirection);
                }

                // Other connectors face out of the building at the outgoing end and into it
                // otherwise.
                if (Structure.IsConnector(overlayConnectionType) && null != possibleConnector && possibleConnector.CanLinkToConnector(overlayConnectionType))
                {
                    var actualConnectionDir = isOut ? GridData.Inverse(connectionScanDirection) : connectionScanDirection;
                    return new AdditionalStructure(overlayConnectionType, pos, actualConnectionDir, possibleConnector.block.Position, connectionScanDirection);
                }    
            }
            else
            {
                // The sides are tried in order 0 to 3 and the first linkable building wins.
                for (int q = 0; q < 4; q++)
                {
                    var possibleConnector = TryGetBuilding(pos.Offset(q), true);
                    if (null != possibleConnector && possibleConnector.CanLinkToConnector(overlayConnectionType))
                    {
                        var actualConnectionDir = isOut ? GridData.Inverse(q) : q;
                        return new AdditionalStructure(overlayConnectionType, pos, actualConnectionDir, possibleConnector.block.Position, q);
                    }    
                }

            }
            

            // Surface positions take a connector when the connector's overlay row above already
            // holds an overlay structure.
            if (pos.y == Instance.GetTerrainGlobalMinY(pos.x, pos.z))
            {
                var overlayLayer = Structure.OverlayLayerForStructure(overlayConnectionType);

                if (OverlayConnector(overlayLayer, pos.x, pos.z) != StructureType.None)
                {
                    return new AdditionalStructure(overlayConnectionType, pos, 0);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Instantiates a structure of the given type, puts it into the matching block slot,
    /// initializes it and queues its position for metadata; returns null when the type's default
    /// prefab is null.
    /// </summary>
    public Structure CreateStructure(StructureType structureType, GridPos createPos, int placeDir)
    {
        GameObject sourcePrefab = Data.Instance.defaultStructureDefs[structureType].prefab;
        if(null == sourcePrefab)
	    {
	        Debug.LogWarning("null structure for " + structureType);
	        return null;
	    }

        // A non-null instancer means the structure is drawn by instancing, so no prefab is
        // instantiated.
        var meshInstancer = RenderManager.Instance.MeshInstancerForStructure(structureType);

        GameObject go;
        Structure s;
        var useVector = CreateVectorForPos(createPos, Structure.GetPlacementOffset(structureType));

        // The prefab is rotated to placeDir; the instanced branch keeps the identity rotation.
        if(meshInstancer == null)
        {
            go = Instantiate(sourcePrefab, useVector, GridData.RotationForDir(placeDir));

            s = go.GetComponent<Structure>();
        }
        else
        {
            // A bare object with a Structure component and a 1 × 0.5 × 1 box collider, centred
            // 0.25 up, gives instanced structures something for physics queries to hit.
            go = new GameObject();
            go.transform.position = useVector;
            s = go.AddComponent<Structure>();
            BoxCollider boxCollider = go.AddComponent<BoxCollider>();
            boxCollider.center = new Vector3(0f, 0.25f, 0f);
            boxCollider.size = new Vector3(1f, 0.5f, 1f);
        }

        if(Structure.IsPipe(structureType))
        {
            go.layer = 12; // Always place underneath path
        }
        else
        {
            go.layer = 0;
        }

        // The type is set before the slot choice, which reads it.
        s.type = structureType;
        
        Block b = GetBlock(createPos);
        if(b == null)
        {
            s.block = CreateEmptyBlock(createPos);
        }
        else
        {
            s.block = b;
        }

        // Overlay types take the overlay slot, path types the path slot (and must be AgentPath),
        // all others the plain slot.
        if(Structure.IsOverlay(s.type))
        {
            s.block.overlayStructure = s;
        }
        else if(Structure.IsPath(s.type))
        {
            s.block.pathStructure = (AgentPath)s;
        }
        else
        {
            s.block.structure = s;
        }
        // The overlay layer is computed after the slot assignment.
        s.CalcOverlayLayer();

        // Facing is set before CreateRender so the render uses it.
        s.facingDir = placeDir;
        s.CreateRender();

        // worldHeight is the row times GridPos.blockHeight.
        s.worldHeight = createPos.y * GridPos.blockHeight;

        s.Initialize();

        // BuildingManager may not exist in every scene, so registration is skipped when it is
        // missing.
        if(null != BuildingManager.Instance)
        {
            BuildingManager.Instance.AddStructure(s);
        }

        // Queued but not processed; the caller runs ProcessMetadataQueue.
        TryQueueMetadata(s.block.Position);

        return s;
    }

	/// <summary>
	/// Uses the same adjustment for both the primary and secondary thresholds.
	/// </summary>
	public bool TestForItemSource(ItemType sourceType, int x, int y, int z, float noiseThresholdAdjustment, ResourceGenData genData)
    {
        return TestForItemSource(sourceType, x, y, z, noiseThresholdAdjustment, noiseThresholdAdjustment, genData);
    }

    /// <summary>
    /// Spawns sourceType at x,z when one or two noise fields clear their thresholds plus the
    /// adjustments. A positive adjustment makes the resource rarer and a negative one more common.
    /// Returns true once the noise passes, whether or not DrawMapItemSource placed anything.
    /// </summary>
    public bool TestForItemSource(ItemType sourceType, int x, int y, int z, float noiseThresholdAdjustment, float secondaryAdjustment, ResourceGenData genData)
    {
        // With no genData passed, the cached config is tried; a type missing there yields false.
        if(null == genData)
        {
            if(!cachedResourceConfig.TryGetValue(sourceType, out genData))
            {
                return false;
            }
        }

        // Scales of zero or less are treated as 1.
        var scale = genData.scale;
        if(genData.scale <= 0f)
        {
            scale = 1f;
        }

        var n = 0f;
        // Versions above 0 add the offset in noise space: x=100, scale 40, offset 3 gives 100/40 +
        // 3 = 5.5. Version 0 adds it in world units: (100+3)/40 = 2.575.
        var useLongOffset = genData.version > 0;
        if(useLongOffset)
        {
            var offsetX = genData.offsetX * scale;
            var offsetZ = genData.offsetZ * scale;
            n = Mathf.PerlinNoise((x + offsetX) / scale, (z + offsetZ) / scale);
        }
        else
        {
            n = Noise((x + genData.offsetX) / scale, (z + genData.offsetZ) / scale);
        }
        // For example, threshold 0.8 and adjustment -0.05 accept noise of 0.75 or more.
        if (n < genData.threshold + noiseThresholdAdjustment)
        {
            return false;
        }

        // A secondary threshold of zero or less turns off the second field.
        if (genData.secondaryThreshold > 0f)
        {
            var scale2 = genData.secondaryScale;
            if (scale2 <= 0f)
            {
                scale2 = 1f;
            }

            var n2 = 0f;
            if (useLongOffset)
            {
                var offsetX = genData.offsetX2 * scale2;
                var offsetZ = genData.offsetZ2 * scale2;
                n2 = Mathf.PerlinNoise((x + offsetX) / scale2, (z + offsetZ) / scale2);
            }
            else
            {
                n2 = Noise((x + genData.offsetX2) / scale2, (z + genData.offsetZ2) / scale2);
            }
            if (n2 < genData.secondaryThreshold + secondaryAdjustment )
            {
                return false;
            }
        }

        // Wood may turn into Apple or Pear before it is drawn.
        var newType = SubstituteEntity(sourceType, x, z);


        // The draw uses the substituted type but the thresholds of sourceType.
        DrawMapItemSource(newType, x, y, z);
        return true;
    }

    /// <summary>
    /// Turns Wood into Apple where the Apple noise field beats its threshold, otherwise into Pear
    /// where Pear's does; every other type is returned unchanged. Both fields use the version-0
    /// offset form.
    /// </summary>
    ItemType SubstituteEntity(ItemType type, int x, int z)
    {
        if(type == ItemType.Wood)
        {
            ResourceGenData genData;
            if(!cachedResourceConfig.TryGetValue(ItemType.Apple, out genData))
            {
                return type;
            }

            float scale = genData.scale;
            if(genData.scale <= 0f)
            {
                scale = 1f;
            }
            var n = Noise((x + genData.offsetX) / scale, (z + genData.offsetZ) / scale);
            if(n > genData.threshold)
            {
                return ItemType.Apple;
            }
        }
            if(type == ItemType.Wood)
        {
            ResourceGenData genData;
            if(!cachedResourceConfig.TryGetValue(ItemType.Pear, out genData))
            {
                return type;
            }

            float scale = genData.scale;
            if(genData.scale <= 0f)
            {
                scale = 1f;
            }
            var n = Noise((x + genData.offsetX) / scale, (z + genData.offsetZ) / scale);
            if(n > genData.threshold)
            {
                return ItemType.Pear;
            }
        }
        return type;
    }

    #endregion

    #region Maps

    /// <summary>
    /// Resets only the generator flags; biome lists, radius and seeds are left unchanged.
    /// </summary>
    public void ClearTerrainGeneratorProperties()
    {
        flattenOrigin = false;
        generateMapWithBaseRegion = false;
        increaseCottonNearBase = false;
        increaseResourcesNearBase = false;
        decreaseDistantCrops = false;
        spawnTemples = SpawnTempleSetting.None;
    }

    /// <summary>
    /// Runs the map-level steps after the heightmap exists, then marks the map as displayed.
    /// </summary>
    private void DrawBlocks()
    {
        // Heightmaps are loaded first because base selection reads column heights.
        TerrainManager.Instance.LoadAllHeightmapData();

        // The base origin is chosen before the base region is flattened around it.
        SelectBaseOrigin();

        if(generateMapWithBaseRegion)
        {
            PostProcessBaseRegion();
        }

        // Temple sites are only chosen here; PostProcessTempleRegions or RevealTemple flattens the
        // ground at them.
        if(spawnTemples == SpawnTempleSetting.On)
        {
            SelectTempleLocations();
        }
        

        // TerrainManager applies the accumulated height changes after the base is flattened.
        TerrainManager.ApplyTerrainModification();

        GameManager.Instance.isMapDisplayed = true;
    }
    
    /// <summary>
    /// Same table as InitializeDefaultItemGenData except for Wood (0.57, 12, 0.35), Stone (16, 0.4)
    /// and the six crops from Sugar to Cotton, which use 0.82 and 22 instead of 0.84 and 26.
    /// </summary>
    public static ResourceConfig InitializeLegacyItemGenData()
    {
        var config = new ResourceConfig();
        
        const float defaultCropSecondary = 0.9f;
        const float defaultGemFactor = 15;
        
        const float ironPowerLow = 0.35f;
        const float ironPowerHigh = 30f;
        
        config.Add(new ResourceGenDef(ItemType.Grain, 30, 0.79f, 10, ironPowerLow, ironPowerHigh));
        config.Add(new ResourceGenDef(ItemType.Herb, 60, 0.82f, 10, ironPowerLow, ironPowerHigh));
        config.Add(new ResourceGenDef(ItemType.Apple, 120, 0.82f, 10));
        config.Add(new ResourceGenDef(ItemType.Pear, 200, 0.85f, 10));
        config.Add(new ResourceGenDef(ItemType.Fish, 500, 0.8f, 10));
        
        config.Add(new ResourceGenDef(ItemType.Wood, 40, 0.57f, 12, 0.35f, 40));
        config.Add(new ResourceGenDef(ItemType.Stone, 200, 0.73f, 16, .4f, 50));
        config.Add(new ResourceGenDef(ItemType.Coal, 400, 0.8f, 15, 0.25f, 30));
        config.Add(new ResourceGenDef(ItemType.GoldOre, 1000, .92f, 16));
        config.Add(new ResourceGenDef(ItemType.IronOre,500, 0.78f, 19, .24f, 30));
        config.Add(new ResourceGenDef(ItemType.Mana, 300, 0.8f, 19, 0.35f, 50));
        config.Add(new ResourceGenDef(ItemType.GemRed, 500, defaultCropSecondary, defaultGemFactor));
        config.Add(new ResourceGenDef(ItemType.GemYellow, 500, defaultCropSecondary, defaultGemFactor));
        config.Add(new ResourceGenDef(ItemType.GemAqua, 500, defaultCropSecondary, defaultGemFactor));
        config.Add(new ResourceGenDef(ItemType.GemPurple, 500, defaultCropSecondary, defaultGemFactor));

        config.Add(new ResourceGenDef(ItemType.Sugar, 50, 0.82f, 22, ironPowerLow, ironPowerHigh));
        config.Add(new ResourceGenDef(ItemType.Berries, 80, 0.82f, 22, ironPowerLow, ironPowerHigh));
        config.Add(new ResourceGenDef(ItemType.Carrot, 60, 0.82f, 22, ironPowerLow, ironPowerHigh));
        config.Add(new ResourceGenDef(ItemType.Potato, 60, 0.82f, 22, ironPowerLow, ironPowerHigh));
        config.Add(new ResourceGenDef(ItemType.Tomato, 60, 0.82f, 22, ironPowerLow, ironPowerHigh));
        config.Add(new ResourceGenDef(ItemType.Cotton, 60, 0.82f, 22, ironPowerLow, ironPowerHigh));

       return config;
    }

    /// <summary>
    /// Builds a fresh ResourceConfig on every call, so callers get separate copies.
    /// </summary>
    public static ResourceConfig InitializeDefaultItemGenData()
    {
        var config = new ResourceConfig();
        
        const float defaultCropSecondary = 0.9f;
        const float defaultGemFactor = 15;
        const float defaultSecondaryFactor = 0.84f;
        const float defaultSecondaryScaleFactor = 26f;
        const float cropIronLow = 0.35f;
        const float cropIronHigh = 30f;

        config.Add(new ResourceGenDef(ItemType.Grain, 30, 0.79f, 10, cropIronLow, cropIronHigh));
        config.Add(new ResourceGenDef(ItemType.Herb, 60, 0.82f, 10, cropIronLow, cropIronHigh));
        config.Add(new ResourceGenDef(ItemType.Apple, 120, 0.82f, 10));
        config.Add(new ResourceGenDef(ItemType.Pear, 200, 0.85f, 10));
        config.Add(new ResourceGenDef(ItemType.Fish, 500, 0.8f, 10));
        
        config.Add(new ResourceGenDef(ItemType.Wood, 40, 0.62f, 14, 0.4f, 40));
        config.Add(new ResourceGenDef(ItemType.Stone, 200, 0.73f, 17, 0.42f, 50));
        config.Add(new ResourceGenDef(ItemType.Coal, 400, 0.8f, 15, 0.25f, 30));
        config.Add(new ResourceGenDef(ItemType.GoldOre, 1000, .92f, 16));
        config.Add(new ResourceGenDef(ItemType.IronOre,500, 0.78f, 19, .24f, 30));
        config.Add(new ResourceGenDef(ItemType.Mana, 300, 0.8f, 19, 0.35f, 50));
        config.Add(new ResourceGenDef(ItemType.GemRed, 500, defaultCropSecondary, defaultGemFactor));
        config.Add(new ResourceGenDef(ItemType.GemYellow, 500, defaultCropSecondary, defaultGemFactor));
        config.Add(new ResourceGenDef(ItemType.GemAqua, 500, defaultCropSecondary, defaultGemFactor));
        config.Add(new ResourceGenDef(ItemType.GemPurple, 500, defaultCropSecondary, defaultGemFactor));

        config.Add(new ResourceGenDef(ItemType.Sugar, 50, defaultSecondaryFactor, defaultSecondaryScaleFactor, cropIronLow, cropIronHigh));
        config.Add(new ResourceGenDef(ItemType.Berries, 80, defaultSecondaryFactor, defaultSecondaryScaleFactor, cropIronLow, cropIronHigh));
        config.Add(new ResourceGenDef(ItemType.Carrot, 60, defaultSecondaryFactor, defaultSecondaryScaleFactor, cropIronLow, cropIronHigh));
        config.Add(new ResourceGenDef(ItemType.Potato, 60, defaultSecondaryFactor, defaultSecondaryScaleFactor, cropIronLow, cropIronHigh));
        config.Add(new ResourceGenDef(ItemType.Tomato, 60, defaultSecondaryFactor, defaultSecondaryScaleFactor, cropIronLow, cropIronHigh));
        config.Add(new ResourceGenDef(ItemType.Cotton, 60, defaultSecondaryFactor, defaultSecondaryScaleFactor, cropIronLow, cropIronHigh));
        
        return config;
    }
    
    /// <summary>
    /// Returns the origin column if it is a good start; otherwise, only when a base region is
    /// wanted, searches square rings of distance 1 to 19 around the origin. Returns null if no ring
    /// has a good column.
    /// </summary>
    public TerrainColumn TryFindStartingPosition()
    {
        // The origin is always tested first.
        if(IsGoodStartingPosition(GridPos.Zero))
        {
            return GetTerrain(GridPos.Zero);
        }
        // Without a base region the origin is used even when it is not flat.
        if (!generateMapWithBaseRegion)
        {
            return GetTerrain(GridPos.Zero);
        }

        // Ring d covers x and z from -d to d; the outer columns x = ±d are tested in full, then
        // the top and bottom rows.
        for (var distance = 1; distance < 20; distance++)
        {
            for (var i = -distance; i <= distance; i++)
            {
                // For d=1 the order is (-1,-1), (-1,0), (-1,1), then (-1,±1) again, then (0,1),
                // (0,-1), then the x=1 column.
                if (i == -distance || i == distance)
                {
                    for (int j = -distance ; j <= distance; j++)
                    {
                        var sideTestPos = new GridPos(i, 0, j);
                        if(IsGoodStartingPosition(sideTestPos))
                        {
                            return GetTerrain(sideTestPos);
                        }
                    }
                }

                var topPos = new GridPos(i, 0, distance);
                if(IsGoodStartingPosition(topPos))
                {
                    return GetTerrain(topPos);
                }
                var bottomPos = new GridPos(i, 0, -distance);
                if(IsGoodStartingPosition(bottomPos))
                {
                    return GetTerrain(bottomPos);
                }
            }
        }

        // Reached only when no column within distance 19 qualifies.
        return null;
    }

    /// <summary>
    /// A good start is a column whose whole surface is one height of 0 or more, with all eight
    /// neighbors at exactly that height.
    /// </summary>
    public bool IsGoodStartingPosition(GridPos testPos)
    {
        var tc = GetTerrain(testPos);
        if(tc != null)
        {
            float expectedHeight = tc.globalMin;
            // Columns below zero are rejected.
            if(expectedHeight < 0f)
            {
                return false;
            }
            // Any slope in the column itself rejects it.
            if(tc.globalMin != tc.globalMax)
            {
                return false;
            }
            // Offsets 0–3 are sides and 4–7 diagonals; a missing neighbor also rejects the column.
            for(int i = 0; i < 8; i++)
            {
                var offsetPos = testPos.Offset(i);
                var offsetTC = GetTerrain(offsetPos);
                if(offsetTC ==null || offsetTC.globalMin != expectedHeight || offsetTC.globalMax != expectedHeight)
                {
                     return false;
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Falls back to column (0,0) at its surface row when no start is found, so that column must
    /// exist.
    /// </summary>
    void SelectBaseOrigin()
    {
        var tc = TryFindStartingPosition();

        if(tc != null)
        {
            baseOrigin = new GridPos(tc.coord.x, tc.globalMinBlockY, tc.coord.z);

            Debug.DrawLine(new Vector3(0f, 10f, 0f), baseOrigin.WorldVector, Color.blue, 5f);
        }
        else
        {
            // The fallback does not need a flat column.
            var tile00Column = Instance.GetTerrain(GridPos.Zero);
            baseOrigin = new GridPos(0, tile00Column.globalMinBlockY, 0);
        }
    }

    /// <summary>
    /// Places the four temples in four different quadrants, so hiddenBuildings ends up with exactly
    /// four entries.
    /// </summary>
    void SelectTempleLocations()
    {
        hiddenBuildings.Clear();
        // Seeded from randomSeed, so the same seed always gives the same sites.
        var rng = RepeatableRandom.SeededInstance(randomSeed);
        // startIndex rotates which quadrant each temple gets; the other three follow in order
        // modulo 4.
        var startIndex = rng.Next(4);

        hiddenBuildings[RandomCoordOnQuadrant(startIndex, rng)] = BuildingType.FireTemple;
        hiddenBuildings[RandomCoordOnQuadrant(startIndex + 1, rng)] = BuildingType.EarthTemple;
        hiddenBuildings[RandomCoordOnQuadrant(startIndex + 2, rng)] = BuildingType.WaterTemple;
        hiddenBuildings[RandomCoordOnQuadrant(startIndex + 3, rng)] = BuildingType.AirTemple;
    }

    /// <summary>
    /// Quadrants 0 and 2 lie toward +z and -z, quadrants 1 and 3 toward +x and -x. The far axis is
    /// 72..127 from the origin and the cross axis avoids the middle band.
    /// </summary>
    Coord RandomCoordOnQuadrant(int quadrant, System.Random rng)
    {

        // startIndex + 3 can reach 6, so the value is wrapped into 0..3.
        quadrant %= 4;
       
        int x;
        int z;
        if(quadrant == 0 || quadrant == 2)
        {
            // Next(-48,48) gives -48..47; pushing 8 away from zero gives -56..-9 or 8..55, which
            // keeps temples off the centre line.
            x = rng.Next(-48, 48);

            if(x < 0)
            {
                x -= 8;
            }
            else
            {
                x += 8;
            }

            // Next(72,128) gives 72..127, negated for quadrant 2 (and for quadrant 3 on x).
            z = rng.Next(72, 128);
            if(quadrant == 2)
            {
                z *= -1;
            }
        }
        else
        {
            z = rng.Next(-48, 48);

            if(z < 0)
            {
                z -= 8;
            }
            else
            {
                z += 8;
            }

            x = rng.Next(72, 128);
            if(quadrant == 3)
            {
                x *= -1;
            }
        }

        return new Coord(x, z);
    }

    public void PostProcessHeightmap()
    {
    }

    /// <summary>
    /// Flattens the base: every column within Manhattan distance 7, inside a radius-5 square around
    /// baseOrigin, is set to the base column's top height. The cut corners leave 97 of the 121
    /// columns.
    /// </summary>
    public void PostProcessBaseRegion()
    {
        TerrainColumn tc = GetTerrain(baseOrigin);
        if (tc == null)
        {
            Debug.LogError("NO TERRAIN AT BASE ORIGIN " + baseOrigin);
            return;
        }

        // The target height is the base column's highest corner, raised to 0 if it is below zero.
        float h = tc.globalMax;
        if (h < 0f)
        {
            h = 0f;
        }

        // t is the square radius and maxManhattan trims the corners, where |i|+|k| exceeds 7.
        var t = 5;
        int maxManhattan = 7;
        
        for (int i = -t; i <= t; i++)
        {
            for (int k = -t; k <= t ; k++)
            {
                if (Mathf.Abs(i) + Mathf.Abs(k) <= maxManhattan)
                {
                    GridPos p = new GridPos(baseOrigin.x + i, 0, baseOrigin.z + k);
                    TerrainColumn container = GetTerrain(p);

                    // Every column in the area must exist; a missing one is not skipped here.
                    container.SetCornersToGlobalHeight(h, false);
                    container.ApplyHeightsToMesh(true);
                    
                    // Neighbors' touching edges are matched too, so the flattened area meets its
                    // surroundings without seams.
                    SetAllEdgesAndCornersTouchingPosToHeight(p, h);
                }           
            }
        }
    }

    /// <summary>
    /// Flattens the 3 × 3 ground around every chosen temple site.
    /// </summary>
    public void PostProcessTempleRegions()
    {
        foreach(var p in hiddenBuildings)
        {
            PostProcessTempleCoord(p.Key);
        }
    }

    /// <summary>
    /// Same flattening as the base region on a 3 × 3 patch, skipping missing columns.
    /// </summary>
    private void PostProcessTempleCoord(Coord templeCoord)
    {
        TerrainColumn tc = GetTerrain(templeCoord.x, templeCoord.z);
        if (tc == null)
        {
            Debug.LogError("NO TERRAIN AT TEMPLE ORIGIN " + templeCoord);
            return;
        }

        float h = tc.globalMax;
        if (h < 0f)
        {
            h = 0f;
        }

        // t = 1 gives the 3 × 3 square around the temple.
        int t = 1;

        for (int i = -t; i <= t; i++)
        {
            for (int k = -t; k <= t; k++)
            {
                var p = new GridPos(templeCoord.x + i, 0, templeCoord.z + k);
                TerrainColumn container = GetTerrain(p);
                // Missing columns are skipped, unlike in PostProcessBaseRegion.
                if (container != null)
                {
                    container.SetCornersToGlobalHeight(h, false);
                    container.ApplyHeightsToMesh(true);

                    SetAllEdgesAndCornersTouchingPosToHeight(p, h);
                }
            }
        }
    }

    /// <summary>
    /// Flattens a temple site and places its building there through the normal cursor creation
    /// path, then marks it for environmental effects.
    /// </summary>
    public void RevealTemple(Coord templeCoord)
    {
        if (!hiddenBuildings.TryGetValue(templeCoord, out var bt))
        {
            Debug.LogError("Tried to reveal temple coord " + templeCoord + " but no type assigned");
            return;
        }

        TerrainColumn tc = Instance.GetTerrain(templeCoord.x, templeCoord.z);
        if (tc == null)
        {
            Debug.LogError("NO TERRAIN COLUMN AT TEMPLE LOCATION! " + templeCoord);
            return;
        }

        // The site is flattened before the building is placed on its surface row.
        PostProcessTempleCoord(templeCoord);
        GridPos blockPos = new GridPos(templeCoord.x, tc.globalMinBlockY, templeCoord.z);

        // CreateBuildingFromCursor runs the full metadata pass and the player-building callbacks
        // for the temple.
        var temple = Instance.CreateBuildingFromCursor(bt, blockPos, 0);
        temple.flagForEnvironmenalEffect = true;

        temple.UpdateDisplay();
    }

    /// <summary>
    /// Memoized BiomeForWorldCoord; a coordinate computed once keeps its biome until the cache is
    /// cleared.
    /// </summary>
    public Biome CachedBiomeForWorldCoord(int x, int z)
    {
        var coord = new Coord(x,z);
        
        if (biomeIndexCache.TryGetValue(coord, out var biome))
        {
            return biome;
        }
        var newBiome = BiomeForWorldCoord(x, z);
        biomeIndexCache[coord] = newBiome;
        
        return newBiome;
    }
    
    /// <summary>
    /// Finds the biome for a tile after shifting the tile by up to about ten tiles of noise, so
    /// biome borders follow an irregular line. Index -1 resolves to optionalPrimaryBiome.
    /// </summary>
    public Biome BiomeForWorldCoord(int x, int z)
    {
        // (noise − 0.5) × 20, rounded: noise 0.8 moves x by +6, so x = 60 becomes 66, which is in
        // biome cell (66+64)/128 → 1 instead of 0.
        x += Mathf.RoundToInt((Noise((x + randomizedBiomeOffset.x) / 20f, (z + randomizedBiomeOffset.z) / 20f) - .5f) * 20f);
        // The z shift is computed from the already-shifted x.
        z += Mathf.RoundToInt((Noise((x + randomizedBiomeOffset.z) / 20f, (z + randomizedBiomeOffset.x) / 20f) - .5f) * 20f);
        var bc = BlockManager.Instance.BiomeCoordForWorldPos(x, z);
        var index = BlockManager.Instance.BiomeIndexAtBiomeCoord(bc);
        // -1 comes from an empty candidate list or from primaryBiomeIndex for cell (0,0).
        if(index == -1)
        {
            return optionalPrimaryBiome;
        }
        else
        {
            return randomlyAvailableBiomes[index];
        }
    }

    /// <summary>
    /// Places at most one resource in a column: the first test that passes returns. The priority is
    /// stone, iron, coal, gold, the four gems, mana, fish, wood, grain, herb, the four crops and
    /// cotton. Every adjustment raises or lowers the noise threshold passed to TestForItemSource.
    /// </summary>
    public void GenerateEntityForColumn(int x, int z)
    {
        TerrainColumn tc = GetTerrain(new GridPos(x, 0, z));
        var height = tc.entityHeight;
        int blockHeight = tc.globalMinBlockY;
        // Columns whose surface spans more than one unit get nothing; exactly one unit still
        // allows ores and gems but skips the wood and crop block below.
        float lowestWater = tc.globalMax - tc.globalMin;
        if (lowestWater > 1f)
        {
            // no items on waterfall or other steep terrain
            return;
        }

        float stoneAdjust = 0f;
        float woodAdjust = 0f;
        float magicAdjust = 0f;
        float grainAdjust = 0f;

        // Columns inside the central terrain square are treated separately: no biome adjustments
        // and no outer bonus.
        bool isNoResourceContext = false;
        if (Mathf.Abs(x) < TerrainManager.terrainSize && Mathf.Abs(z) < TerrainManager.terrainSize)
        {
            isNoResourceContext = true;
            var dist = Vector2.SqrMagnitude(new Vector2(baseOrigin.WorldVector.x, baseOrigin.WorldVector.z) -
                                            new Vector2(x, z));
            // With a base region, nothing spawns within 6 tiles (squared distance 36) of the base.
            if (generateMapWithBaseRegion && dist < 36f)
            {
                return;
            }
        }
        else
        {
            // Outside the centre, the biome's own adjustments for stone, wood, mana and grain are
            // added.
            var b = CachedBiomeForWorldCoord(x, z);

            if (b != null)
            {
                stoneAdjust += b.GetResourceAdjustment(ItemType.Stone);
                woodAdjust += b.GetResourceAdjustment(ItemType.Wood);
                magicAdjust += b.GetResourceAdjustment(ItemType.Mana);
                grainAdjust += b.GetResourceAdjustment(ItemType.Grain);
            }
        }

        // Manhattan distance to the base, used by every ramp below.
        var distanceFromBase = Mathf.Abs(x - baseOrigin.x) + Mathf.Abs(z - baseOrigin.z);

        // Within 20 of the base, stone's threshold drops by 0.05 and wood's by 0.04, making both
        // more common.
        if (generateMapWithBaseRegion && increaseResourcesNearBase && distanceFromBase < 20)
        {
            const float maxIncrease = 0.05f;
            stoneAdjust -= maxIncrease;
            woodAdjust -= maxIncrease * .8f;
        }

        // Outer columns raise stone and wood thresholds by 0.05, making them rarer.
        if(!isNoResourceContext)
        {
            // slightly increase resource bounty outside of base
            stoneAdjust += 0.05f;
            woodAdjust += 0.05f;
        }


        // Stone settings of version 1 or later need land above sea level; older versions allow
        // stone underwater.
        if (genDataStone.version >=1)
        {
            if (height > seaLevel && TestForItemSource(ItemType.Stone, x, blockHeight, z, stoneAdjust, genDataStone))
            {
                return;
            }
        }
        else
        {
            if(TestForItemSource(ItemType.Stone, x, blockHeight, z, stoneAdjust, genDataStone))
            {
                return;
            }
        }

        // Ores only spawn above sea level.
        if (height > seaLevel)
        {


            var ironCoalAdjust = 0f;
            if(generateMapWithBaseRegion)
            {
                // InverseLerp(30,20,d) is 0 at 30 or more, 0.5 at 25 and 1 at 20 or less, raising
                // the iron and coal thresholds by up to 1 near the base.
                ironCoalAdjust = Mathf.InverseLerp(30, 20, distanceFromBase);
            }

            var ironCoalAdjust0 = Mathf.Lerp(0f, 1f, ironCoalAdjust);
            if (TestForItemSource(ItemType.IronOre, x, blockHeight, z, ironCoalAdjust0, genDataIronOre))
            {
                return;
            }

            var ironCoalAdjust1 = Mathf.Lerp(0f, 1f, ironCoalAdjust);
            if (TestForItemSource(ItemType.Coal, x, blockHeight, z, ironCoalAdjust1, genDataCoal))
            {
                return;
            }

            // Gold becomes rarer within 70 of the base whether or not there is a base region: +0.5
            // at distance 60, +1 at 50 or less.
            var goldAdjust = Mathf.InverseLerp(70, 50, distanceFromBase);
            if (TestForItemSource(ItemType.GoldOre, x, blockHeight, z, goldAdjust, genDataGoldOre))
            {
                return;
            }

            
        }

        if (height > seaLevel)
        {
            // Gems and mana get up to +0.5 on their threshold within 50 of the base, easing off to
            // 0 at 80.
            magicAdjust += Mathf.InverseLerp(80, 50, distanceFromBase) * 0.5f;

            if (TestForItemSource(ItemType.GemRed, x, blockHeight, z, magicAdjust, genDataGemRed))
            {
                return;
            }
            if (TestForItemSource(ItemType.GemYellow, x, blockHeight, z, magicAdjust, genDataGemYellow))
            {
                return;
            }
            if (TestForItemSource(ItemType.GemAqua, x, blockHeight, z, magicAdjust, genDataGemAqua))
            {
                return;
            }
            if (TestForItemSource(ItemType.GemPurple, x, blockHeight, z, magicAdjust, genDataGemPurple))
            {
                return;
            }
            if (TestForItemSource(ItemType.Mana, x, blockHeight, z, magicAdjust, genDataMana))
            {
                return;
            }
        }

        // Fish need a surface below sea level and use no adjustment.
        if (height < seaLevel)
        {
            if (TestForItemSource(ItemType.Fish, x, blockHeight, z, 0f, genDataFish))
            {
                return;
            }
        }

        // Wood and crops need land above sea level and less than one unit of surface drop.
        if (height > seaLevel && lowestWater < 1f)
        {
            if(!isNoResourceContext)
            {
                // Outer columns get up to +0.15 for wood as entityHeight rises from 5 to 10.
                woodAdjust += Mathf.InverseLerp(5, 10, height) * .15f;
            }

            if (TestForItemSource(ItemType.Wood, x, blockHeight, z, woodAdjust, genDataWood))
            {
                return;
            }

            // grainAdjust2 applies only to grain: -0.04 without a base region, +0.04 within 10 of
            // the base, and a ramp from -0.12 to 0 between distances 20 and 35 when resources are
            // increased.
            var grainAdjust2 = 0f;
            if (!generateMapWithBaseRegion)
            {
                grainAdjust2 -= 0.04f;
            }
            else
            {
                // Distances 10 to 19 fall into the ramp branch, where InverseLerp gives 0 and the
                // full -0.12 applies.
                if (distanceFromBase < 10)
                {
                    grainAdjust2 += 0.04f;
                }
                else if (distanceFromBase < 35 && increaseResourcesNearBase)
                {
                    // For example, distance 27.5 gives InverseLerp 0.5 and an adjustment of -0.06.
                    var farmAdjust = Mathf.InverseLerp(20, 35, distanceFromBase);
                    grainAdjust2 += Mathf.Lerp(-.12f, 0f, farmAdjust);
                }
                else
                {
                    grainAdjust2 += 0f;
                }
            }

            if(!isNoResourceContext)
            {
                // Outer columns get up to +0.15 as entityHeight rises from 7 to 14.
                grainAdjust += Mathf.InverseLerp(7, 14, height) * .15f;
            }

            // Past distance 100, crops get 0.0005 per tile: distance 300 adds 0.1.
            if(decreaseDistantCrops && distanceFromBase > 100)
            {
                grainAdjust += (distanceFromBase - 100) * 0.0005f;
            }
            

            // Herbs copy grainAdjust before grainAdjust2 is applied, so the near-base grain bonus
            // never reaches herbs or later crops.
            var herbAdjust = grainAdjust;

            if (TestForItemSource(ItemType.Grain, x, blockHeight, z, grainAdjust2 + grainAdjust, genDataGrain))
            {
                return;
            }

            // Outer columns lower the herb and crop thresholds by 0.02.
            if(!isNoResourceContext)
            {
                herbAdjust -= 0.02f;
            }

            if (TestForItemSource(ItemType.Herb, x, blockHeight, z, herbAdjust, genDataHerb))
            {
                return;
            }
            


            if (TestForItemSource(ItemType.Sugar, x, blockHeight, z, herbAdjust, genDataSugar))
            {
                return;
            }

            if (TestForItemSource(ItemType.Berries, x, blockHeight, z, herbAdjust, genDataBerries))
            {
                return;
            }

            if (TestForItemSource(ItemType.Carrot, x, blockHeight, z, herbAdjust, genDataCarrot))
            {
                return;
            }

            if (TestForItemSource(ItemType.Potato, x, blockHeight, z, herbAdjust, genDataPotato))
            {
                return;
            }

            if (TestForItemSource(ItemType.Tomato, x, blockHeight, z, herbAdjust, genDataTomato))
            {
                return;
            }

            // Central columns can be given extra cotton: the primary threshold drops by a further
            // 0.03 and the secondary by 0.5, and the call returns whether cotton spawned or not.
            if(increaseCottonNearBase && isNoResourceContext && genDataCotton.version >= 1)
            {
                var cottonAdjust = herbAdjust - 0.03f;
                TestForItemSource(ItemType.Cotton, x, blockHeight, z, cottonAdjust,-.5f, genDataCotton);
                return;
            }
            
            // Cotton is tried last with the shared herb adjustment.
            TestForItemSource(ItemType.Cotton, x, blockHeight, z, herbAdjust, genDataCotton);
        }
    }

    /// <summary>
    /// Single place where noise is sampled, so every height and resource function reads the same
    /// Perlin field.
    /// </summary>
    public static float Noise(float x, float z)
    {
        return Mathf.PerlinNoise(x, z);
    }

    /// <summary>
    /// Blends the four biome heights at a point by their normalized weights; weights of zero are
    /// skipped.
    /// </summary>
    public float RawHeightForWorldPosition(float x, float z)
    {
        float height = 0f;
        CalcBiomeMixtureAtWorldPosition(x, z);
        for(int i = 0; i < 4; i++)
        {
            // In a cell's interior only entry 0 has a weight, at 1.
            if(biomeMixture[i].normalizedAmount > 0f)
            {
                height += RawHeightForWorldPosition(x, z, biomeMixture[i].biomeIndex) * biomeMixture[i].normalizedAmount;
            }
        }

        return height;
    }
    

    /// <summary>
    /// Shifts by halfBiome so cells are centred on multiples of biomeSize: x = -64 maps to 0, x =
    /// -65 to -1, x = 63 to 0 and x = 64 to 1.
    /// </summary>
    public Coord BiomeCoordForWorldPos(float x, float z)
    {
        return new Coord(Mathf.FloorToInt((x + halfBiome) / (float)biomeSize),
                        Mathf.FloorToInt((z + halfBiome) / (float)biomeSize));
    }

    /// <summary>
    /// Fills biomeMixture with up to four biomes and their weights for a world point. Points well
    /// inside a cell get one biome at weight 1; others weigh the four cells around them by
    /// distance.
    /// </summary>
    public void CalcBiomeMixtureAtWorldPosition(float x, float z)
    {
        var edgeThreshold = 10f;

        // The remainder takes the sign of x, so modX lies between -128 and 128; the interior test
        // uses its absolute value.
        var modX = x % biomeSize;
        var modZ = z % biomeSize;

        // Jitter of up to ±2.5 units is applied after the remainders are taken, so it moves cell
        // lookups but not the interior test.
        x += (Noise((x + randomizedGrassOffset.x) / 20f, (z + randomizedGrassOffset.z) / 20f) - .5f) * 5f;
        z += (Noise((x + randomizedGrassOffset.z) / 20f, (z + randomizedGrassOffset.x) / 20f) - .5f) * 5f;

        // The interior test is |mod| < 64 − 10 = 54 on both axes.
        if (Mathf.Abs(modX) < halfBiome - edgeThreshold && Mathf.Abs(modZ) < halfBiome - edgeThreshold)
        {
            biomeMixture[0].biomeIndex = BiomeIndexAtBiomeCoord(BiomeCoordForWorldPos(x, z));
            biomeMixture[0].normalizedAmount = 1f;
            biomeMixture[0].rawAmount = 1f;
            
            biomeMixture[1].Clear();
            biomeMixture[2].Clear();
            biomeMixture[3].Clear();
            return;
        }


        // Candidates 0–3 pair the ceil and floor cells on x and z; when x/128 is a whole number,
        // floor and ceil name the same cell.
        float sum = 0f;
        for(int i = 0; i < 4; i++)
        {
            Coord c;
            // A candidate cell's centre is its coordinate times biomeSize.
            if(i == 0)
            {
                c = new Coord(Mathf.CeilToInt(x / (float)biomeSize), 
                 Mathf.CeilToInt(z / (float)biomeSize));
            }
            else if(i == 1)
            {
                c = new Coord(Mathf.CeilToInt(x / (float)biomeSize), 
                 Mathf.FloorToInt(z / (float)biomeSize));
            }
            else if(i == 2)
            {
                c = new Coord(Mathf.FloorToInt(x / (float)biomeSize), 
                 Mathf.FloorToInt(z / (float)biomeSize));
            }
            else
            {
                c = new Coord(Mathf.FloorToInt(x / (float)biomeSize), 
                 Mathf.CeilToInt(z / (float)biomeSize));
            }
            var biomeIndex = BiomeIndexAtBiomeCoord(c);
            var biomeCenter = new Vector2((float)c.x * biomeSize, (float)c.z * biomeSize);

            // Distance to a cell centre is the larger axis distance.
            float distance = Mathf.Max(Mathf.Abs(x - biomeCenter.x), Mathf.Abs(z - biomeCenter.y));
            biomeMixture[i].biomeIndex = biomeIndex;
            biomeMixture[i].distance = distance;

            // The raw weight is 1 at distance 54 or less and 0 at 74 or more, linear in between.
            // Ignoring jitter, at x = 64, z = 0 both cells are 64 away, each raw weight is 0.5,
            // and the four normalized weights are 0.25, giving each biome half.
            var raw = Mathf.InverseLerp(74f, 54f, distance);
            sum += raw;
            biomeMixture[i].rawAmount = raw;
            
        }

        float total;

        // Normalizing makes the four weights sum to 1.
        if(sum == 0f)
        {
            total = 1f;
        }
        else
        {
            total = 1f / sum;
        }

        biomeMixture[0].normalizedAmount = biomeMixture[0].rawAmount * total;
        biomeMixture[1].normalizedAmount = biomeMixture[1].rawAmount * total;
        biomeMixture[2].normalizedAmount = biomeMixture[2].rawAmount * total;
        biomeMixture[3].normalizedAmount = biomeMixture[3].rawAmount * total;
    }

    /// <summary>
    /// Maps a biome cell to an index into randomlyAvailableBiomes, or -1 for optionalPrimaryBiome.
    /// </summary>
    public int BiomeIndexAtBiomeCoord(Coord biomeCoord)
    {
        // Cell (0,0) always uses the chosen primary biome.
        if(biomeCoord.x == 0 && biomeCoord.z == 0)
        {
            return primaryBiomeIndex;
        }
        
        // With no candidates every cell falls back to optionalPrimaryBiome.
        if(randomlyAvailableBiomes.Count == 0)
        {
            return -1;
        }
            
        // A single candidate fills every non-origin cell without sampling noise.
        if(randomlyAvailableBiomes.Count == 1)
        {
            return 0;
        }

        var modifiedBiomeCoord = biomeCoord.Offset(randomizedBiomeOffset);
        // PositiveModulo keeps negative white-noise values in range: with three biomes, -4 maps to
        // 2.
        return Utility.PositiveModulo(GameUtility.GetWhiteNoise(modifiedBiomeCoord.x, modifiedBiomeCoord.z), randomlyAvailableBiomes.Count);
    }

    /// <summary>
    /// Height of one biome at a point; a null biome yields -10, well below sea level.
    /// </summary>
    public float RawHeightForWorldPosition(float x, float z, int biomeIndex)
    {
        Biome b;
        if(biomeIndex == -1)
        {
            b = optionalPrimaryBiome;
        }
        else
        {
            b = randomlyAvailableBiomes[biomeIndex];
        }

        // -1 with no optionalPrimaryBiome also reaches this case.
        if(b is null)
        {
            return -10f;
        }

        return b.genFunction.Process(x,z, 0f);
    }

    /// <summary>
    /// Final generated height: blended biome height, optional flattening near the origin, water
    /// falloff at the map edge, then rounding to a multiple of 0.5.
    /// </summary>
    public float BasicTerrainHeight(float x, float z)
    {
        var rawHeight = RawHeightForWorldPosition(x, z);

        // At Manhattan distance 30 from the origin, land height is halved; at 60 or more it is
        // untouched.
        if (flattenOrigin && rawHeight > seaLevel)
        {
            float dist = Mathf.Abs(x) + Mathf.Abs(z);
            if (dist < 60f)
            {
                rawHeight *= (dist / 60f);
            }
        }
        // Version 1 or later uses the chunk-relative near/far ramp below.
        var actualLevel= mapGenLogicVersion >= 1;

        // make the edges water so there is no drop off past bounds
        if (maxChunkRadius > 0)
        {
            // Only the outermost chunk ring is checked, and only where the height is above -3.
            var absX = Mathf.Abs(x);
            var absZ = Mathf.Abs(z);

            // For example, with radius 3 the ring starts beyond 2 terrainSize from the origin on
            // either axis.
            if ((absX > (maxChunkRadius - 1) * TerrainManager.terrainSize || absZ > (maxChunkRadius - 1) * TerrainManager.terrainSize) && rawHeight > -3f)
            {
                // The radial ramp runs over squared distance from 0.9 to 1.3 times the map
                // half-width.
                var maxDist = maxChunkRadius * TerrainManager.terrainSize;
                float maxMag = Mathf.Pow(maxDist * 1.3f, 2);
                float minMag = Mathf.Pow(maxDist * 0.9f, 2);

                // The distances get up to ±2.5 units of noise so the shoreline is not straight.
                absX += (Noise((x + randomizedShorelineOffset.x) / 20f, (z + randomizedShorelineOffset.z) / 20f) - .5f) * 5f;
                absZ += (Noise((x + randomizedShorelineOffset.z) / 20f, (z + randomizedShorelineOffset.x) / 20f) - .5f) * 5f;
                float nearFarFactor;

                // The near/far ramp goes from 0 at half a chunk inside the map edge to 1 at the
                // edge.
                if (actualLevel)
                {
                     var maxOffsetDistance = maxDist + 0;
                     nearFarFactor = Mathf.InverseLerp(maxDist - TerrainManager.terrainSize * 0.5f, maxOffsetDistance, Mathf.Max(absX, absZ));
                }
                else
                {
                    // The older logic uses a fixed 160–192 distance ramp regardless of chunk size.
                    nearFarFactor = Mathf.InverseLerp(160, 192, Mathf.Max(absX, absZ));
                }

                float mag = new Vector2(x, z).sqrMagnitude;
                // The larger of the two ramps wins, and the height is pulled toward -3 by that
                // amount.
                float mixFactor = Mathf.Max(Mathf.InverseLerp(minMag, maxMag, mag), nearFarFactor);
                if(mixFactor > 0f)
                {
                    rawHeight = Mathf.Lerp(rawHeight, -3f, mixFactor);
                }
            }
        }

        // Rounds to the nearest 0.5. Mathf.Round sends halves to the even integer, so 0.75 gives
        // 1.0 and 0.25 gives 0.
        float rounding = 2f;
        rawHeight = Mathf.Round(rawHeight * rounding);
        rawHeight /= rounding;

        return rawHeight;
    }

    /// <summary>
    /// Rough height from one noise sample at scale 58, shaped into three linear bands.
    /// </summary>
    private float HeightRough(float x, float z)
    {
        var terrainRandO = Vector2.zero;

        var scale = 58f;

        var n = Noise((x) / scale, (z) / scale);

        // expand slightly
        n = (n - .5f) * 2f;
        // After the expansion n lies roughly in -1..1; the sign keeps the squared term on the same
        // side as n.
        var sign = n < 0f ? -1f : 1f;

        // (n² · sign + n) / 2 keeps -1, 0 and 1 in place while flattening values near zero; n =
        // 0.5 gives 0.375.
        var mod = (Mathf.Pow(n, 2) * sign + n) * .5f;

        // Rescaled to about -0.1..0.2; n = 0 gives 0.05.
        mod = mod * .15f + 0.05f;

        // FLATTEN 

        const float shallows = 0.07f;
        const float steepInversion = 0.5f;
        const float steepLowFactor = 0.1f;

        // Values from 0 to 0.07 are halved, so 0.05 becomes 0.025.
        if (mod >= 0f && mod <= shallows)
        {
            mod *= steepInversion;
        }
        else if (mod <= steepLowFactor)
        {
            // Values from 0.07 to 0.1, and all negatives, drop by 0.035, so the band stays
            // continuous at 0.07.
            var newBase = shallows * steepInversion;
            mod -= newBase;
        }
        else
        {
            // Above 0.1 the slope is 4 from a base of 0.065: 0.10625 becomes 0.065 + 0.025 = 0.09.
            var newBase = steepLowFactor - (shallows * steepInversion);
            var origOffset = mod - steepLowFactor;
            origOffset *= 4f;
            mod = newBase + origOffset;
        }

        return mod;
    }

    /// <summary>
    /// Fine height: 0 for noise between 0.25 and 0.58, rising to 0.4 above and falling to -0.1
    /// below.
    /// </summary>
    private float HeightFine(float x, float z)
    {
        var terrainRandO = Vector2.zero;

        var scale = 25f;

        var n = Noise((x + terrainRandO.x) / scale, (z + terrainRandO.y) / scale);

        float shoreLine = 0.58f;
        float buildableThreshold = 0.25f;

        float ret = 0f;
        // Noise 0.79 is halfway from 0.58 to 1, giving 0.2.
        if (n >= shoreLine)
        {
            ret = Mathf.InverseLerp(shoreLine, 1f, n) * .4f;
        }
        else if (n <= buildableThreshold)
        {
            // Noise 0 gives (0.25 − 0) × -0.4 = -0.1.
            ret = (buildableThreshold - n) * -.4f;
        }

        return ret;

    }

    /// <summary>
    /// Returns 0, or a negative depth equal to how far the noise rises above lakeThreshold.
    /// </summary>
    private float HeightLakes(float x, float z)
    {
        var terrainRandO = Vector2.zero;

        float scale = lakeScale;

        var n = Noise((x + terrainRandO.x) / scale, (z + terrainRandO.y) / scale);

        // With threshold 0.7 and noise 0.8 the depth is -0.1.
        if (n > lakeThreshold)
        {
            return lakeThreshold - n;
        }
        else
        {
            return 0f;
        }
    }

    /// <summary>
    /// Broad landscape noise at scale 130, in the raw Perlin range.
    /// </summary>
    float MajorLandscape(float x, float z)
    {
        var scale = 130f;
        return (Noise(x / scale, z / scale));
    }

    /// <summary>
    /// Plateau height gated by two noise masks: both must pass their thresholds, and the height is
    /// scaled by both ramps.
    /// </summary>
    float HeightForPlateau(float x, float z)
    {
        float scale = 60f;

        float n = Noise((x) / scale, (z) / scale);

        var zeroThreshold = new Vector2(0.5f, 0.55f);
        // Ramps from 0 at noise 0.5 to 1 at 0.55; noise 0.525 gives 0.5.
        float mod = Mathf.InverseLerp(zeroThreshold.x, zeroThreshold.y, n);
        if(mod <= 0f)
        {
            return 0f;
        }

        scale = 25f;

        float n2 = Noise((x) / scale, (z) / scale);

        var thresholdS = new Vector2(0.5f, 0.525f);
        // A second, tighter mask at scale 25 ramping over 0.5–0.525.
        float secondaryMod = Mathf.InverseLerp(thresholdS.x, thresholdS.y, n2);
        if(secondaryMod <= 0f)
        {
            return 0f;
        }

        scale = 15f;

        float n3 = Noise((x) / scale, (z) / scale);

        // At most about 0.15 when both masks are 1: a base of 0.05 plus a tenth of a third noise
        // sample.
        return (0.05f + (n3 / 10f)) * secondaryMod * mod;


    }

    /// <summary>
    /// Smoothed 0–1 mask rising over noise 0.45–0.55 at scale 35.
    /// </summary>
    float HeightFineRoughness(float x, float z)
    {
        var scale = 35f;
        var threshold = new Vector2(.45f, .55f);

        float n = Noise((x) / scale, (z) / scale);
        
        // SmoothStep eases both ends, so the mask has no sharp edge.
        return Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(threshold.x, threshold.y, n));
    }

    /// <summary>
    /// Pulls height toward 0.4 along narrow noise bands, and only inside regions allowed by a
    /// second mask.
    /// </summary>
    float HeightRiverChannel(float x, float z, float h)
    {
        if(h > 0.75f) // prevent rivers in the highlands from doing bad things
        {
            return h;
        }

        var c = new Vector2(x, z);
         var scale = 70f;

        // Region mask: no river where noise at scale 70 is below 0.5, full strength from 0.55.
        var n = Noise(c.x / scale, c.y / scale);

        var threshold = new Vector2(.5f, .55f);
        // bias is 0 at noise 0.5 or less and 1 at 0.55 or more.
        var bias = Mathf.InverseLerp(threshold.x, threshold.y, n);

        if(bias <= 0f)
        {
            return h;
        }

        scale = 65f;
        var n2 = Noise(c.x / scale, c.y / scale);

        // 1 when n2 is exactly 0.5 and falling by 2 per unit away, so only a thin band around 0.5
        // scores high.
        var centerColorDelta = 1 - Mathf.Abs((n2 - 0.5f) * 2f);
        var colorRange = new Vector2(.87f, .94f);

        // The band must score 0.87–0.94, which means n2 within about 0.065 of 0.5; within 0.03 it
        // has full effect.
        float colorBias = Mathf.InverseLerp(colorRange.x, colorRange.y, centerColorDelta);
        if(colorBias <= 0f)
        {
            return h;
        }

        var newHeight = 0.4f;
        // The target 0.4 can be above h, so low ground in a channel is raised.
        float final = Mathf.Lerp(h, newHeight, colorBias);

        

        // h = 0.2 with full channel strength and bias 0.5 becomes 0.4, then 0.3.
        if(bias < 1f)
        {
            final = Mathf.Lerp(h, final, bias);
        }

        return final;
    }

    #endregion

    #region PostLoad

    /// <summary>
    /// Rebuilds all derived state in one pass over every block, without the queue: local metadata,
    /// column metadata, water neighbors, a full nav scan, then path connections and final structure
    /// setup.
    /// </summary>
    public void CalculateAllMetadataAndMeshes()
    {
        foreach (var bKVP in blocks)
        {
            bKVP.Value.CalcLocalMetadata();
        }
        // Column metadata needs every block's local metadata first.
        foreach(var bcKVP in blockColumns)
        {
            bcKVP.Value.CalcColumnMetadata();
        }
        // Water neighbors and the nav scan need all metadata in place.
        WaterManager.Instance.LoadAllNeighbors();

        // Path connections below read the nav data built by this scan.
        NavManager.Instance.ScanAll();

        // Each block's slots are finalized in the order structure, path, overlay.
        foreach (var bKVP in blocks)
        {
            var bl = bKVP.Value;

            bl.CalcPathConnectionsAndDisplay();

            if (null != bl.structure)
            {
                bl.structure.FinalizeLoadFromData();
            }

            if (null != bl.pathStructure)
            {
                bl.pathStructure.FinalizeLoadFromData();
            }

            if (null != bl.overlayStructure)
            {
                bl.overlayStructure.FinalizeLoadFromData();
            }
        }
    }

    /// <summary>
    /// Runs FinalizeLoadFromData on every registered chute; does nothing if none exist.
    /// </summary>
    public void ScanAllChutes()
    {
        var chutes = BuildingManager.Instance.structures.GetList(StructureType.Chute);
        if(chutes is null)
        {
            return;
        }

        foreach (var s in chutes)
        {
            ((Chute)s).FinalizeLoadFromData();
        }
    }

    /// <summary>
    /// Rescans connections of every structure whose default def is in the Overlay category.
    /// </summary>
    public void ScanAllOverlayConnections()
    {
        foreach(var kvp in BuildingManager.Instance.structures.dictionary)
        {
            if(Data.GetStructureDefDefault(kvp.Key).category == StructureCategory.Overlay)
            {
                foreach(var s in kvp.Value)
                {
                    s.ScanConnections();
                }
            }
        }
    }

    #endregion

    #region Ground
    /// <summary>
    /// Registers an empty block at the position through CreateEmptyBlock and returns it.
    /// </summary>
    public Block CreateGround(GridPos position, GroundType groundType)
    {
        return CreateEmptyBlock(position);
    }

    #endregion

    #region Nav Metadata

    /// <summary>
    /// Queues the block's position and processes it right away.
    /// </summary>
    public void UpdateMetadataNear(Block b)
    {
        if(b == null)
        {
            Debug.Log("Block is null, can't update metadata");
            return;
        }

        // Inside a running pass this goes to the secondary queue and the next call returns at the
        // guard, so the work waits for the next pass.
        TryQueueMetadata(b.Position);
        ProcessMetadataQueue();
    }

    /// <summary>
    /// Recomputes neighbor matching for every nav node at the given positions and tells each
    /// occupying agent whose path is Valid.
    /// </summary>
    public void CalcMatchingNeighborsForPositions(HashSet<GridPos> positionList)
    {
        foreach (var p in positionList)
        {
            NavData d = NavManager.Instance.GetData(p);
            if (d != null)
            {
                d.CalcMatchingNeighbors();

                // Agents without a valid path are not notified.
                if (null != d.occupyingAgent && d.occupyingAgent.pathState == PathfindState.Valid)
                {
                    d.occupyingAgent.OnNearbyNodeChanged();
                }
            }
        }
    }

    /// <summary>
    /// Recomputes path connections and display for every existing block at the given positions.
    /// </summary>
    private void CalcPathConnectionsForPositions(HashSet<GridPos> positionList)
    {
        foreach(var p in positionList)
        {
            Block b = GetBlock(p);
            if(null != b)
            {
                b.CalcPathConnectionsAndDisplay();
            }
        }
    }

    /// <summary>
    /// Recomputes neighbor metadata for every slot at the changed positions, links each touched
    /// building once, rescans overlay rows, and marks cached market and house networks stale when
    /// they overlap the changes.
    /// </summary>
    private void UpdateBuildingsAndStructuresForPositions(HashSet<GridPos> positionList)
    {
        tempBuildingHashSet.Clear();

        overlayPositionsToScan.Clear();

        foreach (var p in positionList)
        {
            // Only non-overlay rows trigger rescans of the overlay rows above them.
            if(p.y < GridPos.minOverlayLayer)
            {
                overlayPositionsToScan.Add(new Coord(p.x, p.z));
            }

            Block b = Instance.GetBlock(p);
            if (b != null)
            {
                // Both obstructing and anchored buildings are collected, so any change in a
                // footprint counts.
                if (null != b.obstructingBuilding && !tempBuildingHashSet.Contains(b.obstructingBuilding))
                {
                    tempBuildingHashSet.Add(b.obstructingBuilding);
                }

                if (null != b.building && !tempBuildingHashSet.Contains(b.building))
                {
                    tempBuildingHashSet.Add(b.building);
                }

                if (null != b.structure)
                {
                    b.structure.CalcNeighborMetadata();
                }

                if (null != b.pathStructure)
                {
                    b.pathStructure.CalcNeighborMetadata();

                    // Roads and footpaths affect house and market links.
                    if (b.pathStructure.type == StructureType.Road || b.pathStructure.type == StructureType.FootPath)
                    {
                        isHouseMarketRoadNetworkStale = true;
                        BuildingManager.isHouseNetworkMetadataStale = true;
                    }

                    // Connected mines are flagged rather than rebuilt here;
                    // ScanStaleMiningNetworks runs after the last pass.
                    if(b.pathStructure is MineShaft ms)
                    {
                        ms.FlagConnectedMinesAsStale();
                    }
                }

                if (null != b.overlayStructure)
                {
                    b.overlayStructure.CalcNeighborMetadata();

                    // Grabbers are queued for an alert-state refresh at the end of the metadata
                    // cycle.
                    if(b.overlayStructure is Grabber ov)
                    {
                        entityStateQueue.Add(ov);
                    }
                }

                // Lets the source check whether it is still valid at its position.
                if (null != b.itemSource)
                {
                    b.itemSource.AssessValidityOnMetadataChange();
                }
            }
        }

        // Markets and lodges mark the house network stale; mines mark their shaft network stale.
        foreach (var b in tempBuildingHashSet)
        {
            if(b is Market ||b.type == BuildingType.Lodge)
            {
                isHouseMarketRoadNetworkStale = true;

                BuildingManager.isHouseNetworkMetadataStale = true;
            }

            if(b is Mine m)
            {
                m.isMineShaftNetworkStale = true;
                areAnyMineShaftLinksStale = true;
            }

            // Each building recomputes its linked positions once per call.
            b.CalcAllLinkedPositions();
        }
        tempBuildingHashSet.Clear();

        // Every visible overlay layer of each collected column is rescanned.
        foreach (var coord in overlayPositionsToScan)
        {
            ScanOverlayConnectionLayers(coord);
        }

        // The flag may still be set from an earlier pass, so this check runs against the current
        // position set.
        if(isHouseMarketRoadNetworkStale)
        {
            foreach(var t in Crafting.marketTypes)
            {
                var marketTypes = BuildingManager.Instance.buildings.GetList(t);
                if(null != marketTypes)
                {
                    foreach(Market m in marketTypes)
                    {
                        // Uses GridPos.IsSetInSet between the cached network and the changed
                        // positions; networks already stale are skipped.
                        if(!m.isCachedNetworkStale && GridPos.IsSetInSet(m.cachedInfluenceNetwork, positionList))
                        {
                            m.isCachedNetworkStale = true;
                        }
                    }
                }
            }

            // Houses are checked the same way against their cached nav footprint.
            foreach(var house in BuildingManager.Houses())
            {
                if(!house.isCachedNavFootprintStale && GridPos.IsSetInSet(house.cachedNavFootprint, positionList))
                {
                    house.isCachedNavFootprintStale = true;
                }
            }
        }
    }

    #endregion

    #region Blocks

    /// <summary>
    /// In bounds means a terrain chunk covers the position; it says nothing about blocks.
    /// </summary>
    public bool InBounds(GridPos pos)
    {
        return null != TerrainManager.Instance.TerrainForPos(pos);
    }

    /// <summary>
    /// Replaces any existing entry for the coordinate, including one nulled by RemoveTerrainColumn.
    /// </summary>
    public void RegisterTerrainColumn(TerrainColumn c)
    {
        terrainColumns[c.coord] = c;
    }

    /// <summary>
    /// Adds the block to all three indexes, creating the column and the chunk set on first use.
    /// </summary>
    private void RegisterBlockAtPosition(Block b, GridPos position)
    {
        blocks[position] = b;
        
        var bc = new Coord(position.x, position.z);
        // Column entries are created lazily, so a column exists only once a block has been
        // registered in it.
        var bColumn = GetBlockColumn(bc.x, bc.z);
        if(null == bColumn)
        {
            bColumn = new BlockColumn();
            blockColumns[bc] = bColumn;
        }
        bColumn.Register(b, position.y);

        // The chunk key comes from TerrainManager.ChunkCoordForPos, which groups the block with
        // its terrain chunk.
        var chunkCoord = TerrainManager.ChunkCoordForPos(position.x, position.z);
        if(!blockChunks.TryGetValue(chunkCoord, out var blockSet))
        {
            blockSet = new HashSet<Block>();
            blockChunks[chunkCoord] = blockSet;
        }

        blockSet.Add(b);
    }

    #endregion

    #region Terrain Manipulation

    /// <summary>
    /// Lowers the ground corners at a block through its ground component, then processes the
    /// metadata queue; a missing block or ground only triggers the processing.
    /// </summary>
    public void SmoothCornersDown(GridPos position)
    {
        Block b = GetBlock(position);
        if(null != b)
        {


            // Queued metadata is processed even when nothing was smoothed.
            if(b.ground != null)
            {
                b.ground.SmoothCornersDown();
            }
        }
        // Processes whatever the smoothing queued.
        ProcessMetadataQueue();
    }

    /// <summary>
    /// Raises the column's corners; the column must exist.
    /// </summary>
    public void SmoothCornersUp(GridPos position)
    {
        TerrainColumn b = GetTerrain(position);
        b.SmoothCornersUp();
        ProcessMetadataQueue();
    }

    /// <summary>
    /// Sets the edge or corner that each of the eight neighbors shares with position to
    /// worldHeight, so a flattened column meets them without steps.
    /// </summary>
    public void SetAllEdgesAndCornersTouchingPosToHeight(GridPos position, float worldHeight)
    {
        for(int i = 0; i < 8; i++)
        {
            GridPos p = position.Offset(i);
            TerrainColumn tc = GetTerrain(p);
            if(tc != null)
            {
                // For a side neighbor, the side facing back toward position is set, which is the
                // inverse direction.
                if(i < 4)
                {
                    tc.SetHeightForCornersOnSide(GridData.Inverse(i), worldHeight, false);
                    tc.ApplyHeightsToMesh(true);
                }
                else
                {
                    // For a diagonal neighbor (i = 4..7), the inverse corner of i − 4 is set, the
                    // one touching position.
                    tc.SetCorner(GridData.Inverse(i - 4), worldHeight, false);
                    tc.ApplyHeightsToMesh(true);
                }
            }
        }
    }

    /// <summary>
    /// After terrain under a position changes, moves or removes what sat on the old surface block
    /// so it follows the new surface row.
    /// </summary>
    public void TestRepositionTerrainStructure(GridPos oldPosition)
    {
        Block oldBlock = GetBlock(oldPosition);
        if (oldBlock != null)
        {
            TerrainColumn tColumn = GetTerrain(oldPosition);
            // The new position keeps x and z and takes the column's current surface row.
            GridPos newPos = new GridPos(oldPosition.x, tColumn.globalMinBlockY, oldPosition.z);
            // Need to trigger a reposition
            if (null != oldBlock.pathStructure)
            {
                // Paths are removed rather than moved, after queuing the old position.
                TryQueueMetadata(oldPosition);
                oldBlock.pathStructure.RemoveFromGame(false);
                return;

            }

            // Item sources move to a new block when the surface row changed; otherwise they only
            // move their transform.
            if (null != oldBlock.itemSource)
            {
                // Compares the column's surface row with the row of the source's current block.
                if (tColumn.globalMinBlockY != oldBlock.itemSource.block.Position.y)
                {
                    oldBlock.itemSource.MoveToBlock(newPos);
                }
                else
                {
                    // The instanced render handle is updated to match the moved transform.
                    oldBlock.itemSource.gameObject.transform.position = CreateVectorForPos(newPos, OffsetType.TerrainAverage);
                    if(oldBlock.itemSource.instanceHandle != null)
                    {
                        oldBlock.itemSource.instanceHandle.UpdatePosition(oldBlock.itemSource.gameObject.transform.position);
                    }
                }
            }

            // Water columns follow only when the row changed.
            if (null != oldBlock.waterColumn && tColumn.globalMinBlockY != oldBlock.waterColumn.block.Position.y)
            {
                oldBlock.waterColumn.MoveToBlock(newPos);

            }
        }
    }

    /// <summary>
    /// Fills the column up to worldHeight and processes the metadata queue; the column must exist.
    /// </summary>
    public void FillTerrainToWorldHeight(GroundType groundType, GridPos position, float worldHeight)
    {
        GetTerrain(position).FillToGlobalHeight(worldHeight);
        ProcessMetadataQueue();
    }

    #endregion

    #region Creation

    /// <summary>
    /// Creates and registers a blank block; nothing is queued, so callers queue metadata after
    /// filling its slots.
    /// </summary>
    public Block CreateEmptyBlock(GridPos createPosition)
    {
        var b = Block.Create();
        // Registered before its data position is set, since the indexes only need the position
        // argument.
        RegisterBlockAtPosition(b, createPosition);

        // The block's own record of its position is set after registration.
        b.data.position = createPosition;

        return b;
    }

    #endregion



    #region Destroy

    /// <summary>
    /// Tears down every block and its attached components, then clears the grid indexes, generator
    /// state, water registries, particle pools and terrain.
    /// </summary>
    public void ClearGridData()
    {
        foreach(var kvp in blocks)
        {
            Block b = kvp.Value;
            // Attached components go first, then the block itself.
            b.DestroyAttachedComponents();

            Block.DestroyBlock(b);
        }

        blocks.Clear();

        blockColumns.Clear();
        blockChunks.Clear();
        terrainColumns.Clear();

        // Temples, biomes and cached biome lookups are generator state for the old map.
        hiddenBuildings.Clear();
        randomlyAvailableBiomes.Clear();
        biomeIndexCache.Clear();
        optionalPrimaryBiome = null;

        // The genData fields are left as they are; LoadGenDataReferences reloads them from the
        // config once it is filled again.
        cachedResourceConfig.Clear();

        // Water columns live in WaterManager, so they are cleared there.
        WaterManager.Instance.waterColumnDict.Clear();
        WaterManager.Instance.waterColumnList.Clear();

        // Pools are reset so that pooled effects from the old map are dropped.
        regenerateParticles.Reset();
        squareBurstParticles.Reset();
        targetingBurstParticles.Reset();

        TerrainManager.Instance.ClearTerrain();
    }

    #endregion



    /// <summary>
    /// Generation settings by item type, using ItemEqualityComparer; allocated in Awake and emptied
    /// by ClearGridData. TestForItemSource falls back to it, SubstituteEntity reads Apple and Pear
    /// from it, and LoadGenDataReferences copies from it.
    /// </summary>
    public Dictionary<ItemType, ResourceGenData> cachedResourceConfig;

    /// <summary>
    /// Copies each type's entry into its field. A missing type sets the field to null, and
    /// TestForItemSource then finds nothing in the dictionary either and returns false.
    /// </summary>
    public void LoadGenDataReferences()
    {
        cachedResourceConfig.TryGetValue(ItemType.Stone, out genDataStone);
        cachedResourceConfig.TryGetValue(ItemType.IronOre, out genDataIronOre);
        cachedResourceConfig.TryGetValue(ItemType.Coal, out genDataCoal);
        cachedResourceConfig.TryGetValue(ItemType.GoldOre, out genDataGoldOre);

        cachedResourceConfig.TryGetValue(ItemType.GemRed, out genDataGemRed);
        cachedResourceConfig.TryGetValue(ItemType.GemYellow, out genDataGemYellow);
        cachedResourceConfig.TryGetValue(ItemType.GemAqua, out genDataGemAqua);
        cachedResourceConfig.TryGetValue(ItemType.GemPurple, out genDataGemPurple);
        cachedResourceConfig.TryGetValue(ItemType.Mana, out genDataMana);
        cachedResourceConfig.TryGetValue(ItemType.Fish, out genDataFish);
        cachedResourceConfig.TryGetValue(ItemType.Wood, out genDataWood);

        cachedResourceConfig.TryGetValue(ItemType.Grain, out genDataGrain);
        cachedResourceConfig.TryGetValue(ItemType.Herb, out genDataHerb);
        cachedResourceConfig.TryGetValue(ItemType.Sugar, out genDataSugar);
        cachedResourceConfig.TryGetValue(ItemType.Berries, out genDataBerries);
        cachedResourceConfig.TryGetValue(ItemType.Carrot, out genDataCarrot);
        cachedResourceConfig.TryGetValue(ItemType.Potato, out genDataPotato);
        cachedResourceConfig.TryGetValue(ItemType.Tomato, out genDataTomato);
        cachedResourceConfig.TryGetValue(ItemType.Cotton, out genDataCotton);

    }

    #region Queue Processing

    /// <summary>
    /// Returns the building anchored at the position, else its item source, else null; obstructing
    /// buildings are not returned.
    /// </summary>
    public BehaviorTarget TargetAtPosition(GridPos pos)
    {
        Block b = GetBlock(pos);
        if(b != null)
        {
            // A building takes priority over an item source on the same block.
            if(null != b.building)
            {
                return b.building;
            }
            else if(null != b.itemSource)
            {
                return b.itemSource;
            }
        }

        return null;
    }

    /// <summary>
    /// A position supplies water when its row is below sea level, when it is row 0 over a column
    /// whose surface is below sea level, or when it or the block under it holds a water column.
    /// </summary>
    public bool IsWaterSupplier(GridPos pos)
    {
        // The row is an int compared with -0.125, so rows -1 and lower qualify.
        if(pos.y < seaLevel)
        {
            return true;
        }

        // Row 0 supplies water when its column's surface row is -1 or lower.
        if(pos.y == 0)
        {
            TerrainColumn tc = GetTerrain(pos);
            if(null != tc && tc.globalMinBlockY < seaLevel)
            {
                return true;
            }
        }

        // Checks the block itself first, then the block below.
        Block b = GetBlock(pos);

        if(b != null)
        {
            if(null != b.waterColumn)
            {
                return true;
            }
        }
        b = GetBlock(pos.Down);

        if(b != null)
        {
            if(null != b.waterColumn)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tests only the four side neighbors, not diagonals.
    /// </summary>
    public bool IsWaterAdjacent(GridPos centerPos)
    {
        for(int i = 0; i < 4; i++)
        {
            var p = centerPos.Offset(i);

            if(IsWaterSupplier(p))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Tests every outer foundation cell of the building footprint, using FoundationOuterPositions
    /// with false.
    /// </summary>
    public bool IsWaterAdjacent(GridPos centerPos, BuildingType buildingType, int placeDir)
    {
        foreach(var p in Building.FoundationOuterPositions(buildingType, centerPos, placeDir, false))
        {
            if(IsWaterSupplier(p))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes every occupant, takes the block out of all three indexes, optionally updates nearby
    /// metadata, then destroys the block.
    /// </summary>
    public void DestroyBlock(Block b, bool calcMetadata)
    {
        if(b == null)
        {
            return;
        }

        // Each slot's occupant is removed with RemoveFromGame(false) in the order structure,
        // building, item source, path, overlay.
        if(null != b.structure)
        {
            b.structure.RemoveFromGame(false);
        }

        if(null != b.building)
        {
            b.building.RemoveFromGame(false);
        }

        if(null != b.itemSource)
        {
            b.itemSource.RemoveFromGame(false);
        }

        if(null != b.pathStructure)
        {
            b.pathStructure.RemoveFromGame(false);
        }

        if(null != b.overlayStructure)
        {
            b.overlayStructure.RemoveFromGame(false);
        }
        
        // The column and chunk indexes are updated from the same position as the main store.
        blocks.Remove(b.Position);

        var bColumn = GetBlockColumn(b.Position.x, b.Position.z);
        bColumn?.Remove(b.Position.y);

        var chunkCoord = TerrainManager.ChunkCoordForPos(b.Position.x, b.Position.z);
        if(blockChunks.TryGetValue(chunkCoord, out var blockSet))
        {
            blockSet.Remove(b);
        }

        // UpdateMetadataNear reads b.Position, so it runs before Block.DestroyBlock.
        if(calcMetadata)
        {
            UpdateMetadataNear(b);
        }

        // The block is destroyed only after every index no longer refers to it.
        Block.DestroyBlock(b);
    }

    /// <summary>
    /// Maps direction 0 to 2, 1 to 0 and 2 to 1; any other value maps to 3.
    /// </summary>
    private int ConnectionDir(int dirInt)
    {
        switch(dirInt)
        {
            case 0:
                return 2;
            case 1:
                return 0;
            case 2:
                return 1;
            default:
                return 3;
        }
    }

    #endregion

    #region Fill

    /// <summary>
    /// Shared four-corner buffer, overwritten by each
    /// CombinedFoundationDataForPosAndProposedStructure call and passed straight to
    /// FillDataForCorners.
    /// </summary>
    public float[] cachedCornerArray;

    /// <summary>
    /// Classifies a position's support as if a proposed structure were already in place: each
    /// corner takes the higher of the ground height and the structure's edge height.
    /// </summary>
    public GroundFillData CombinedFoundationDataForPosAndProposedStructure(GridPos pos, AdditionalStructure additionalStructure)
    {
        // Starts from FoundationDataForPos, so an empty cell over solid support already reads as
        // fully supported.
        var terrainFillData = Instance.FoundationDataForPos(pos);

        for (int i = 0; i < 4; i++)
        {
            cachedCornerArray[i] = terrainFillData.GetGlobalCornerHeight(i);
        }

        // With no proposed structure, the result is the ground classification recomputed from the
        // ground corners.
        if (additionalStructure != null)
        {
            var blockElevation = additionalStructure.position.y * GridPos.blockHeight;
            for (int i = 0; i < 4; i++)
            {
                // Corner i is world direction i + 4, raised by the structure's row times
                // blockHeight.
                var structureCornerHeight = Structure.LocalNavEdgeHeightForWorldDir(i + 4, additionalStructure.structureType, additionalStructure.facingDir) + blockElevation;
                cachedCornerArray[i] = Mathf.Max(cachedCornerArray[i], structureCornerHeight);
            }
        }

        // The classification is relative to the base of this block row.
        var blockBase = pos.y * GridPos.blockHeight;

        return FillDataForCorners(cachedCornerArray, blockBase);
    }

    /// <summary>
    /// Uses the block's cached combined fill data when a block exists; otherwise computes
    /// terrain-only fill for the row.
    /// </summary>
    public GroundFillData CombinedFillDataForPos(GridPos pos)
    {
        Block block = Instance.GetBlock(pos);
        if (block != null)
        {
            return block.data.combinedFillData;
        }

        return Instance.TerrainFillStateForPos(pos);
    }

    /// <summary>
    /// Classifies four corner heights against a row base, from Full through cliff cases, flat
    /// support, ramps and uneven ground.
    /// </summary>
    public static GroundFillData FillDataForCorners(float[] corners, float relativeToHeight)
    {
        // Starting at ±universeMax means any real corner replaces both values.
        float lowest = BlockManager.universeMax;
        float highest = -BlockManager.universeMax;
        for(int i = 0; i < 4; i++)
        {
            if(corners[i] < lowest)
            {
                lowest = corners[i];
            }

            if(corners[i] > highest)
            {
                highest = corners[i];
            }
        }

        // Full when even the lowest corner reaches the top of the row.
        if (lowest >= relativeToHeight + GridPos.blockHeight)
        {
            return new GroundFillData(GroundFillState.Full, -1, corners);
        }

        // Corners below the base make a cliff side when any corner is above the base; otherwise
        // the row is empty.
        if (lowest < relativeToHeight)
        {
            if (highest > relativeToHeight)
            {
                return new GroundFillData(GroundFillState.CliffSide, -1, corners);
            }
            else
            {
                return new GroundFillData(GroundFillState.None, -1, corners);
            }
        }


        // All corners exactly at the base is flat ground that can hold things above.
        if (highest == relativeToHeight && lowest == relativeToHeight)
        {
            return new GroundFillData(GroundFillState.EmptyButSupported, -1, corners);
        }

        if (highest < relativeToHeight)
        {
            return new GroundFillData(GroundFillState.None, -1, corners);
        }

        // A spread over 1 is a cliff base.
        if (highest - lowest > 1f)
        {
            return new GroundFillData(GroundFillState.CliffBase, -1, corners);
        }

        float c0 = corners[0];
        float c1 = corners[1];
        float c2 = corners[2];
        float c3 = corners[3];

        /*
            Everything starting here is 
            1. bounded by lowest == relativeToHeight and highest below a full level
            2. has a range of <= 1
        */
        if (c0 == c1 && c2 == c3)
        {
            // Corners [0.5, 0.5, 0, 0] on a base of 0 give rampIndex 3, and a spread of 0.5 stays
            // PartialRamp; only more than 0.5 is steep.
            int rampIndex = c0 > c3 ? 3 : 1;
            // The same 0.5 cutoff separates steep from partial for both ramp axes and for uneven
            // ground.
            if(highest - lowest > 0.5f)
            {
                return new GroundFillData(GroundFillState.SteepRamp, rampIndex, corners);
            }

            return new GroundFillData(GroundFillState.PartialRamp, rampIndex, corners);
        }

        if (c1 == c2 && c3 == c0)
        {
            // Corners [0, 0.5, 0.5, 0] give rampIndex 0.
            int rampIndex = c0 < c1 ? 0 : 2;
            if(highest - lowest > 0.5f)
            {
                return new GroundFillData(GroundFillState.SteepRamp, rampIndex, corners);
            }

            return new GroundFillData(GroundFillState.PartialRamp, rampIndex, corners);
        }

        // Anything left has no matching pair of corners and counts as uneven.
        if (highest - lowest > 0.5f)
        {
            return new GroundFillData(GroundFillState.SteepUneven, -1, corners);
        }

        return new GroundFillData(GroundFillState.PartialUneven, -1, corners);

    }

    /// <summary>
    /// Terrain-only fill for a row, ignoring block contents.
    /// </summary>
    public GroundFillData TerrainFillStateForPos(GridPos pos)
    {
        TerrainColumn tc = GetTerrain(pos);
        if (null == tc)
        {
            // No column means an empty row with all-zero corners.
            return new GroundFillData(GroundFillState.None, -1, new float[4]);
        }

        GroundFillData result = tc.FillDataForBlock(pos.y);

        return result;
    }

    /// <summary>
    /// Scans upward from startPos for the first row whose combined fill is not Full, returning maxY
    /// if every row up to maxY − 1 is Full.
    /// </summary>
    public static int LowestNonObstructingFillY(GridPos startPos)
    {
        // Starts at startPos.y itself, so a row that is not full returns immediately.
        for (int i = startPos.y; i < maxY; i++)
        {
            GridPos p = new GridPos(startPos.x, i, startPos.z);
            var fillData = BlockManager.Instance.CombinedFillDataForPos(p);
            if (fillData.fillState != GroundFillState.Full)
            {
                return i;
            }
        }

        return maxY;
    }

    /// <summary>
    /// Water is blocked by full terrain, by a Dam whose logic value is false, and by any structure
    /// marked Solid; all other rows can hold water.
    /// </summary>
    public bool CanContainWater(GridPos p)
    {
        // Uses terrain fill only, so blocks do not count here.
        if(TerrainFillStateForPos(p).fillState == GroundFillState.Full)
        {
            return false;
        }

        Block b = GetBlock(p);
        if(b != null)
        {
            if(null != b.structure)
            {
                // A Dam lets water through only while its logic structure's value is true.
                if(b.structure.type == StructureType.Dam && !((Dam)b.structure).logicStructure.currentBoolValue)
                {
                    return false;
                }

                // Only the plain structure slot is checked, not paths or overlays.
                if(b.structure.waterPermeability == WaterPermeability.Solid)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the combined fill data, but turns an empty row into full support when the block
    /// below can support blocks or the terrain below is full.
    /// </summary>
    public GroundFillData FoundationDataForPos(GridPos pos)
    {
        GroundFillData terrainFillData = CombinedFillDataForPos(pos);
        // Only a None result is upgraded; any other state is returned as computed.
        if (terrainFillData.fillState == GroundFillState.None)
        {
            Block blockBelow = GetBlock(pos.Down);
            // A supporting block below takes priority over the terrain check.
            if (null != blockBelow && blockBelow.data.canSupportBlocksAbove)
            {
                return GroundFillData.FullSupportFill(pos.worldY);
            }

            // Falls back to full terrain in the row below.
            if (TerrainFillStateForPos(pos.Down).fillState == GroundFillState.Full)
            {
                return GroundFillData.FullSupportFill(pos.worldY);
            }
        }

        return terrainFillData;
    }

    /// <summary>
    /// Building one step away in the facing direction, counting obstructing footprints.
    /// </summary>
    public static Building FacingBuilding(GridPos testPos, int testFacingDir)
    {
        return Instance.TryGetBuilding(testPos.Offset(testFacingDir), true);
    }

    /// <summary>
    /// Returns the building anchored at p, or, when includeObstructed is true, the building whose
    /// footprint covers p.
    /// </summary>
    public Building TryGetBuilding(GridPos p, bool includeObstructed)
    {        
        Block b = Instance.GetBlock(p);
        if(b == null)
        {
            return null;
        }

        if(null != b.building)
        {
            return b.building;
        }
        else if(includeObstructed)
            {
                // A block may be covered by a building anchored elsewhere; this returns that
                // building.
                return b.obstructingBuilding;
            }

        return null;
    }

    /// <summary>
    /// Building whose footprint covers the surface block of the column; null when there is no
    /// block.
    /// </summary>
    public static Building TerrainBuilding(int x, int z)
    {
        return Instance.TopTerrainBlock(x, z)?.obstructingBuilding;
    }

    /// <summary>
    /// Finds the building on the highest block of a column that has one; blocks without buildings
    /// are passed over.
    /// </summary>
    public static Building HighestBuilding(GridPos p)
    {
        Building highestBuilding = null;
        int highestY = int.MinValue;
        BlockColumn bColumn = Instance.GetBlockColumn(p.x, p.z);
        if(null != bColumn)
        {
            foreach(var g in bColumn)
            {
                // Blocks no higher than the current best are skipped before the building lookup.
                if(g.Position.y > highestY)
                {
                  
                    var building = g.GetBuilding();
                  
                    // highestY moves only when a building is found, so an empty higher block does
                    // not hide a lower building.
                    if(null != building)
                    {
                        highestBuilding = building;
                        highestY = g.Position.y;
                    }
                }
            }
        }

        return highestBuilding;
    }

    /// <summary>
    /// Each call advances terrainSeedGenerator; InitializeRandomSeed must have run. Results are in
    /// 0..int.MaxValue − 1.
    /// </summary>
    public static int GetRandomTerrainSeed()
    {
        return Instance.terrainSeedGenerator.Next(0, int.MaxValue);
    }
    
    #endregion
    
    /// <summary>
    /// Chunk radius for a map size: 2 to 5 from Small to ExtremeLarge.
    /// </summary>
    public static int MaxChunkRadiusForMapSizeType(MapSizeType type)
    {
        switch (type)
        {
            case MapSizeType.Small:
                return 2;
                
            case MapSizeType.Medium:
                return 3;
                
            case MapSizeType.Large:
                return 4;
                
            case MapSizeType.ExtremeLarge:
                return 5;
                
            // ExtremeSmall and unlisted sizes return 0, which RandomizeAndBuildTerrain treats as a
            // radius-2 chunk grid without edge water.
            default:
                return 0;
        }
    }

    /// <summary>
    /// Water here means a nav node of type ocean shore or ocean surface; without nav data it is
    /// false.
    /// </summary>
    public static bool IsWater(GridPos p)
    {
        NavData n = NavManager.Instance.GetData(p);
        return n != null && (n.navPathType == NavPathType.OceanShore || n.navPathType == NavPathType.OceanSurface);
    }

    /// <summary>
    /// Looks only at the column's surface row, whatever p.y is.
    /// </summary>
    public static bool IsShallowWater(GridPos p)
    {
        return Instance.GetTerrainGlobalMinY(p.x, p.z) < seaLevelBlockY;
    }

    /// <summary>
    /// Compares the row alone, with no terrain or water lookup.
    /// </summary>
    public static bool IsUnderwater(GridPos p)
    {
        return p.y < seaLevelBlockY;
    }

    /// <summary>
    /// The diameter doubles with each size step, from 32 for ExtremeSmall to 512 for ExtremeLarge.
    /// </summary>
    public static int DiameterForMapSizeType(MapSizeType type)
    {
        switch (type)
        {
            case MapSizeType.ExtremeSmall:
                return 32;
            case MapSizeType.Small:
                return 64;
            case MapSizeType.Medium:
                return 128;
            case MapSizeType.Large:
                return 256;
            case MapSizeType.ExtremeLarge:
                return 512;
            // Unlisted sizes report the same diameter as Large.
            default:
                return 256;
        }
    }
    
    /// <summary>
    /// Decides how a structure at p relates to neighboring buildings: the first side (0–3) whose
    /// nav neighbor is covered by a building decides the result, and arrowDir is that side. Returns
    /// InOut with arrowDir -1 when no side decides.
    /// </summary>
    public AccessType DefaultAccessForPos(StructureType structureType, GridPos p, out int arrowDir, out BuildingType buildingType)
    {
        buildingType = BuildingType.None;
        NavData searchPosData = NavManager.Instance.GetData(p);
        if (searchPosData != null)
        {
            // arrowDir is set to each side as it is tried.
            for (int i = 0; i < 4; i++)
            {
                arrowDir = i;
                NavData checkNextForBuilding = searchPosData.navNeighbors[i];
                if (checkNextForBuilding != null && null != checkNextForBuilding.parentBlock)
                {
                    // buildingType keeps the type of the last building seen, even when the method
                    // ends with InOut.
                    if (null != checkNextForBuilding.parentBlock.obstructingBuilding)
                    {
                        Building b = checkNextForBuilding.parentBlock.obstructingBuilding;
                        
                        buildingType = b.type;
                        // An output access node of that building gives Out.
                        if(b.IsOutputAccessNode(searchPosData))
                        {
                            return AccessType.Out;
                        }

                        // Rails treat the building as input only when the neighbor is its anchor
                        // or the block one step further belongs to the same building; otherwise
                        // the next side is tried.
                        if (Structure.IsRail(structureType))
                        {
                            // Note from the code: In here means actually out.
                            if (null != checkNextForBuilding.parentBlock.building)
                            {
                                return AccessType.In; // means actually out
                            }

                            // Looks one step further in the same direction, past the covered
                            // neighbor.
                            GridPos testBuildingPos = checkNextForBuilding.position.Offset(i);
                            if (Instance.TryGetBuilding(testBuildingPos, false) ==
                                checkNextForBuilding.parentBlock.obstructingBuilding)
                            {
                                return AccessType.In; // means actually out
                            }
                        }
                        else
                        {
                            // For any non-rail structure, the first covering building gives In.
                            return AccessType.In;
                        }

    
                    }
                }
            }
        }

        // No side decided, so there is no arrow.
        arrowDir = -1;
        return AccessType.InOut;
    }

    /// <summary>
    /// Tries every source once, starting at a random index and wrapping around; the first one that
    /// regenerates plays effects and stops the loop. Returns false for an empty list or when none
    /// regenerate.
    /// </summary>
    public bool RegenerateRandomResources(List<ItemSource> itemSourceList)
    {
        if (itemSourceList.Count == 0)
        {
            return false;
        }

        int count = itemSourceList.Count;
        int startIndex = 0;
        // Random.Range with ints excludes the maximum, so the start is 0..count − 1.
        if (count > 1)
        {
            startIndex = Random.Range(0, count);
        }

        // With count 5 and start 3 the order is 3, 4, 0, 1, 2.
        for (int i = 0; i < count; i++)
        {
            int j = (i + startIndex) % count;
            ItemSource m = itemSourceList[j];
            // Particles play at the source's block, not at its offset render position.
            if (m.TryRegenerate())
            {
                PlayRegenParticles(m.block.Position.WorldVector);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Plays a burst at the target, sized to its highlight cube.
    /// </summary>
    public void PlayTargetingParticles(BehaviorTarget t)
    {
        if(null == t)
        {
            return;
        }

        var ps = targetingBurstParticles.PooledObject();
        ps.transform.position = t.transform.position;
        var s = t.CubeHighlightSize();
        // Local x comes from the highlight size's x and local y from its z, each times 1.1; local
        // z is fixed at 1.2.
        ps.transform.localScale = new Vector3(s.x * 1.1f, s.z * 1.1f, 1.2f);
        // The burst is tied to its pool before playing.
        ps.sourcePool = targetingBurstParticles;

        ps.PlayFromPool();
    }

    /// <summary>
    /// Plays a fixed-size burst at a grid cell and shows the blinking target square 0.2 above it.
    /// </summary>
    public void PlayTargetingParticles(GridPos p)
    {
        var ps = targetingBurstParticles.PooledObject();
        ps.transform.position = p.WorldVector;
        ps.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        ps.sourcePool = targetingBurstParticles;

        ps.PlayFromPool();

        // The square is instantiated once and moved for later targets.
        if(null == blinkingTargetSquare)
        {
            blinkingTargetSquare = Instantiate(PrefabManager.Instance.blinkingTile).GetComponent<BlinkingMesh>();
        }
        // Raised 0.2 above the cell's world position.
        blinkingTargetSquare.transform.position = p.WorldVector + new Vector3(0f, 0.2f, 0f);
        blinkingTargetSquare.Show();
    }

    /// <summary>
    /// Plays two effects from two pools at the same point.
    /// </summary>
    private void PlayRegenParticles(Vector3 worldPos)
    {
        var ps = regenerateParticles.PooledObject();
        ps.transform.position = worldPos;
        ps.sourcePool = regenerateParticles;

        ps.PlayFromPool();

        // The square burst is a second pooled effect at the same point.
        var ps2 = squareBurstParticles.PooledObject();
        ps2.transform.position = worldPos;
        ps2.sourcePool = squareBurstParticles;
        ps2.PlayFromPool();
    }

    #region Recovery

    /// <summary>
    /// Checks terrain-related placement rules: underwater rows fail first, then types that need
    /// terrain require a terrain nav node.
    /// </summary>
    public static InvalidReason BuildResultTerrainTest(BuildingType buildingType, GridPos testPos)
    {
        // The underwater check comes before the terrain check, so an underwater position reports
        // water even for types that need terrain.
        if (IsUnderwater(testPos))
        {
            return InvalidReason.TargetBlockedByWater;
        }


        // A missing nav node counts as not terrain.
        if (Building.RequiresTerrain(buildingType))
        {
            NavData nd = NavManager.Instance.GetData(testPos);
            if (null == nd || !nd.IsTerrain())
            {
                return InvalidReason.RequiresTerrain;
            }
        }

        return InvalidReason.None;
    }

    /// <summary>
    /// Checks whether a building could be moved to centerPos. Floating types at the sea-level row
    /// always pass; otherwise the centre must be flat supported ground and no other foundation cell
    /// may be empty, a cliff side or full.
    /// </summary>
    public bool IsRepositionTargetFoundationSupported(BuildingType buildingType, GridPos centerPos, int placeDir)
    {
        // Floating buildings skip the foundation checks only on the sea-level row.
        if (Building.CanFloatOnWater(buildingType) &&
            centerPos.y == BlockManager.seaLevelBlockY)
        {
            return true;
        }

        // Each foundation cell is classified with FoundationDataForPos, so support from the row
        // below counts.
        foreach(var p in Building.FoundationPositions(buildingType, centerPos, placeDir))
        {
            GroundFillData combinedGround = FoundationDataForPos(p);
            // Needs placement above block with max height
            if (p.Matches(centerPos))
            {
                // The centre accepts only EmptyButSupported.
                if (combinedGround.fillState != GroundFillState.EmptyButSupported)
                {
                    return false;
                }

                continue;
            }

            // Other cells accept ramps, uneven ground, cliff bases and flat support.
            if (combinedGround.fillState == GroundFillState.None
                || combinedGround.fillState == GroundFillState.CliffSide
                || combinedGround.fillState == GroundFillState.Full)
            {
                return false;
            }
        }

        return true;
    }

    #endregion

    /// <summary>
    /// Adds one unit of water or fertilizer to a farm tile; other structures and other actions are
    /// ignored without a message.
    /// </summary>
    public static void TryApplyFarmingAction(Structure s, FarmingAction action)
    {
        if (null == s)
        {
            Debug.LogWarning("Null structure, can't apply " + action);
            return;
        }

        // Only FarmTile structures respond.
        if (s is FarmTile ft)
        {
            if (action == FarmingAction.ApplyWater)
            {
                ft.waterAmount.ModifyValue(1f);
                return;
            }

            if (action == FarmingAction.ApplyFertilizer)
            {
                ft.fertilizerAmount.ModifyValue(1f);
                return;
            }
        }
    }

    #region Overlay

    /// <summary>
    /// Rescans the overlay structure on each visible overlay layer's row above baseCoord.
    /// </summary>
    public static void ScanOverlayConnectionLayers(Coord baseCoord)
    {
        foreach(var kvp in Data.Instance.visibleOverlayLayers)
        {
            ScanOverlayConnection(GameUtility.OverlayPosition(baseCoord, kvp.layer));
        }
    }

    /// <summary>
    /// Clears and rescans the entity links of the overlay structure at one overlay-row position, if
    /// there is one.
    /// </summary>
    public static void ScanOverlayConnection(GridPos overlayLayerPos)
    {
        Block b = Instance.GetBlock(overlayLayerPos);
        if(b != null)
        {
            if(null != b.overlayStructure)
            {
                // Links are cleared first so that connections which no longer exist do not stay.
                b.overlayStructure.ClearAllEntityLinks();
                b.overlayStructure.ScanConnections();
            }
        }
    }

    #endregion

    /// <summary>
    /// Adds 101 × 101 grass instances on a half-unit grid from -25 to 25 on x and z, each jittered
    /// by up to ±0.25, at local height 0.
    /// </summary>
    public void LoadDefaultGrass()
    {
        var theRenderer = RenderManager.Instance.MeshInstancerForDetail(TerrainDetailType.Grass);
        for(int i = -50; i <= 50; i++)
        {
           for(int k = -50; k <=50; k++)
            {
                InstanceHandle handle = new InstanceHandle();
                // Jitter comes from UnityEngine.Random, so the layout does not depend on the map
                // seed.
                Vector3 localPos =  new Vector3(
                    (float)i / 2f + UnityEngine.Random.Range(-.25f, .25f), 
                     0f, 
                        (float)k / 2f + UnityEngine.Random.Range(-.25f, .25f));

                
                handle.AddData(theRenderer, localPos, 0f);
            }
        }
    }
}
