/*
 * Wraps one square chunk of Unity terrain and keeps its data in step with the grid columns held by
 * BlockManager. Heights live in heightmapCondensed, one byte per vertex with (terrainSize+1)
 * vertices per side. ConfirmHeightmap fills it from terrain generation, pushes it into the grid
 * columns and then onto the mesh, while ApplyColumnsToHeightmap copies column heights back into
 * it. InitDefaultTerrain must run first, since it creates the Terrain, the grid bounds and both
 * per-chunk arrays that every later method reads. Purchase then promotes the chunk to Full and
 * runs grass, textures, entities and navigation scans in that order.
 */
using System.Collections.Generic;
using UnityEngine;

/*
 * Represents a new chunk of terrain
 * Gets stored as a terrain container in the TerrainManager in a dictionary with X,Z values as keys
 * 
 */
public class TerrainContainer
{
    /// <summary>
    /// Chunk index, not a world position: WorldVectorAtCenter multiplies it by terrainSize, and it
    /// keys the TerrainManager caches and neighbor lookups.
    /// </summary>
    public Coord coord; // stored X / Z values, defined by the chunk being represented by this object
    /// <summary>
    /// Subtracted from world positions by SetWorldPosToHeight, GetAlphamap and SetAlphamap, while
    /// other methods use minGridPosCoord; InitDefaultTerrain gives minGridPosCoord the same x and
    /// z.
    /// </summary>
    public Coord worldOffset; // the minimum block world position coordinate that is represented by this terrain

    // save data components
    public Terrain terrain;
    /// <summary>
    /// Set by AssignState: true for Hidden and both preview states, false only for Full. It drives
    /// the faded material and HasPurchasedNeighbor.
    /// </summary>
    public bool isTemporary;
    /// <summary>
    /// True only in PreviewBlank; OnHighlightStateChanged restores the normal material only for
    /// such chunks.
    /// </summary>
    public bool isPurchaseable;
    /// <summary>
    /// Set to true by AssignState when the chunk becomes Full; nothing in this class sets it back
    /// to false.
    /// </summary>
    public bool requiresNavigation; // whether or not this terrain needs to be considered for navigation
    /// <summary>
    /// Half of the vertical range. Heights are normalized over [-32, 32] and the terrain object
    /// sits at y = -32 with a height of 64, so world height 0 maps to 0.5 and 16 maps to 0.75.
    /// </summary>
    private float mapHeightRadius = 32f;
    private int terrainSize { get { return TerrainManager.terrainSize; } }
    /// <summary>
    /// Inclusive grid bounds of the chunk's columns: max = min + terrainSize - 1. Loops from min to
    /// max therefore visit exactly terrainSize columns per axis.
    /// </summary>
    public Coord minGridPosCoord;
    public Coord maxGridPosCoord;
    /// <summary>
    /// Indexed [x, z], the reverse of Unity's [z, x] height arrays. The extra row and column hold
    /// the far edge vertices, which are the same vertices as the neighbor's first row or column.
    /// </summary>
    public byte[,] heightmapCondensed;
    /// <summary>
    /// Reused scratch set: ScanNeighborMetadata creates it on first use and clears it after each
    /// scan.
    /// </summary>
    private HashSet<GridPos> positionsNeedingNeighborMetadata;
    /// <summary>
    /// Static, so one buffer is shared by every container. DrawProceduralTerrainTextures
    /// reallocates it only when the size or layer count changes and overwrites every element on
    /// each call.
    /// </summary>
    private static float[,,] terrainTextureMap;

    /// <summary>
    /// Grass density per cell, indexed [z, x]. Values come from TerrainUtility.GrassAmount and
    /// mirror detail layer 0 on the terrain.
    /// </summary>
    public int[,] grassAmountArray;

    public TerrainDisplayType containerState;
    public bool hasLoadedHeightmap;
    public bool hasLoadedFullResources;

    /// <summary>
    /// Offsets by half a chunk on x and z with y fixed at 0. For example, coord (2, 3) with
    /// terrainSize 64 gives (160, 0, 224).
    /// </summary>
    public Vector3 WorldVectorAtCenter(){
        return new Vector3(coord.x * terrainSize + terrainSize * 0.5f, 0, coord.z * terrainSize + terrainSize * 0.5f);
    }

    /// <summary>
    /// Writes one heightmap sample. The local x goes in as Unity's x base and the local z as its y
    /// base. The delayed path uses SetHeightsDelayLOD, which defers the terrain's LOD rebuild, so a
    /// batch of single-sample edits avoids a rebuild per call.
    /// </summary>
    public void SetWorldPosToHeight(int worldX, int worldZ, float worldHeight, bool delayed)
    {
        int lx = worldX - worldOffset.x;
        int lz = worldZ - worldOffset.z;


        // The upper bound is inclusive because the heightmap has terrainSize+1 samples per side,
        // so the shared far edge can be written.
        if ((lx < 0) || (lz < 0) || (lx > TerrainManager.terrainSize) || (lz > TerrainManager.terrainSize))
        {
            Debug.LogError("Out of bounds: " + lx +"/" + lz);
            return;
        }

        // InverseLerp clamps, so any height below -32 or above 32 is stored as 0 or 1.
        float normalHeight = Mathf.InverseLerp(-mapHeightRadius, mapHeightRadius, worldHeight);
        float[,] newHeights = new float[1, 1];
        newHeights[0, 0] = normalHeight;
        if ((terrain == null) || (terrain.terrainData == null))
        {
            Debug.LogError("null terrain or terrain data");
            return;
        }

        if (delayed)
        {
            terrain.terrainData.SetHeightsDelayLOD(lx, lz, newHeights);
        }
        else
        {
            terrain.terrainData.SetHeights(lx, lz, newHeights);
        }
    }

    /// <summary>
    /// Reads the splat weights of one alphamap pixel and returns one entry per splat texture. Array
    /// index i is cast to TerrainTextureType, so the enum order has to match the order of
    /// PrefabManager's splat textures.
    /// </summary>
    public TerrainTextureAmount[] GetAlphamap(GridPos p){

        int lx = p.x - worldOffset.x;
        int lz = p.z - worldOffset.z;


        if ((lx < 0) || (lz < 0) || (lx > TerrainManager.terrainSize) || (lz > TerrainManager.terrainSize))
        {
            Debug.LogError("Out of bounds: " + lx + "/" + lz);
            return null;
        }
        // Integer ratio from grid cells to alphamap pixels. For example, an alphamap resolution of
        // 128 with terrainSize 64 gives a ratio of 2, so local x 10 reads pixel 20.
        int adjustedX = lx * (terrain.terrainData.alphamapResolution / TerrainManager.terrainSize);
        int adjustedZ = lz * (terrain.terrainData.alphamapResolution / TerrainManager.terrainSize);
        float[,,] alphamaps = terrain.terrainData.GetAlphamaps(adjustedX, adjustedZ, 1, 1);

        int splitMapCount = PrefabManager.Instance.terrainSplatTextures.Count;
        TerrainTextureAmount[] allAmounts = new TerrainTextureAmount[splitMapCount];
        for (int i = 0; i < splitMapCount; i ++){
            allAmounts[i] = new TerrainTextureAmount(  (TerrainTextureType)i, alphamaps[0, 0, i]  );
        }
        return allAmounts;
    }

    /// <summary>
    /// Overwrites one alphamap pixel. Layers not named in amounts are set to 0. If a type is listed
    /// twice, the later entry wins. Weights are written as given and are not normalized.
    /// </summary>
    public void SetAlphamap(GridPos worldPos, params TerrainTextureAmount[] amounts)
    {
        int lx = worldPos.x - worldOffset.x;
        int lz = worldPos.z - worldOffset.z;


        if ((lx < 0) || (lz < 0) || (lx > TerrainManager.terrainSize) || (lz > TerrainManager.terrainSize))
        {
            Debug.LogError("Out of bounds: " + lx + "/" + lz);
            return;
        }
        int adjustedX = lx * (terrain.terrainData.alphamapResolution / TerrainManager.terrainSize);
        int adjustedZ = lz * (terrain.terrainData.alphamapResolution / TerrainManager.terrainSize);

        int splitMapCount = PrefabManager.Instance.terrainSplatTextures.Count;



        // Starts all zero, which is what clears the layers missing from amounts.
        float[,,] alphamap = new float[1, 1, splitMapCount];
        for (int i = 0; i < amounts.Length; i++)
        {
            // These loops each run once; they only index the single 1x1 pixel.
            for (int x = 0; x < 1; x++)
            {
                for (int z = 0; z < 1; z++)
                {
                    alphamap[x, z, (int)amounts[i].type] = amounts[i].amount;
                }
            }
        }

        terrain.terrainData.SetAlphamaps(adjustedX, adjustedZ, alphamap);
    }

    /// <summary>
    /// Sets the chosen layer to weight 1 and every other layer to 0 across a terrainSize-square
    /// block starting at alphamap pixel (0, 0). The array is filled [y, x] to match Unity's [z, x]
    /// alphamap layout.
    /// </summary>
    public void Paint(TerrainTextureType textureType)
    {
        int splitMapCount = PrefabManager.Instance.terrainSplatTextures.Count;
        float[,,] splatmapData = new float[TerrainManager.terrainSize, TerrainManager.terrainSize, splitMapCount];
        int tSize = TerrainManager.terrainSize;
        for (int y = 0; y < tSize; y++)
        {
            for (int x = 0; x < tSize; x++)
            {
                splatmapData[y, x, ((int)textureType)] = 1;
            }
        }

        terrain.terrainData.SetAlphamaps(0, 0, splatmapData);
    }

    /// <summary>
    /// Builds the scene object and per-chunk storage. The prefab is placed at y = -mapHeightRadius
    /// and the TerrainData is sized to a height of 2 * mapHeightRadius, so normalized heights 0..1
    /// span world heights -32..32. The same TerrainData is given to the Terrain and its
    /// TerrainCollider, so later height edits change collisions as well.
    /// </summary>
    public void InitDefaultTerrain()
    {
        Vector2 centerWorldPos = TerrainManager.WorldPosForChunkCoord(coord);

        // WorldPosForChunkCoord returns a Vector2 whose y component is used as the world z.
        GameObject terrainObj = (GameObject)MonoBehaviour.Instantiate(TerrainManager.Instance.terrainPrefab, new Vector3(centerWorldPos.x, -mapHeightRadius, centerWorldPos.y), Quaternion.identity);
        Terrain terrainComponent = terrainObj.GetComponent<Terrain>();
        terrainObj.hideFlags = HideFlags.HideInHierarchy;
        TerrainData terrainData = new TerrainData();
        // this is the physical size of the terrain
        // the heightmaps are stored in 0-1, and then remapped when this vector4 is applied to the heightmap

        TerrainManager.ConfigureTerrainData(terrainData, new Vector3(terrainSize, mapHeightRadius * 2, terrainSize));
        terrainComponent.terrainData = terrainData;
        terrainObj.GetComponent<TerrainCollider>().terrainData = terrainData;

        terrainComponent.detailObjectDistance = 100;
        terrainComponent.treeMaximumFullLODCount = 1000;
        // Trees and foliage are drawn only when the grass preference is on and
        // DebugCommands.customGrass is off.
        bool drawGrassValue = Preferences.GetBoolValue("PrefVideoKeyDrawTerrainGrass");
        if (DebugCommands.customGrass){
            drawGrassValue = false;
        }
        terrainComponent.drawTreesAndFoliage = drawGrassValue;

        terrain = terrainComponent;


        // new grid position coordinates needed to link heightmap to columns in BlockManager
        minGridPosCoord = new Coord(worldOffset.x, worldOffset.z);
        // Subtracting 1 keeps the bounds inclusive. For example, with terrainSize 64 and offset
        // 128, x runs from 128 to 191.
        int gridMax = TerrainManager.terrainSize - 1;
        maxGridPosCoord = new Coord(worldOffset.x + gridMax, worldOffset.z + gridMax);


        // EXCLUSIVE to each container
        heightmapCondensed = new byte[terrainSize + 1, terrainSize + 1];



        terrainComponent.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        terrainComponent.heightmapPixelError = 2;
        terrainComponent.basemapDistance = 256;
        int mapSize = TerrainManager.terrainSize;
        // Sized terrainSize per side, one entry per column, unlike the heightmap, which stores
        // vertices.
        grassAmountArray = new int[mapSize, mapSize];
    }


    /// <summary>
    /// Chooses exactly one texture per cell with the three-argument TextureForLocalCoord and writes
    /// one-hot weights for the whole chunk in a single SetAlphamaps call. It reads
    /// grassAmountArray, so grass has to be generated or loaded first; Purchase orders the calls
    /// that way.
    /// </summary>
    public void DrawProceduralTerrainTextures()
    {
        BlockManager blockManager = BlockManager.Instance;
        int mapSize = TerrainManager.terrainSize;
        int splitMapCount = PrefabManager.Instance.terrainSplatTextures.Count;

        // draw based on procedural generation

        if (terrainTextureMap == null || terrainTextureMap.GetLength(0) != mapSize || terrainTextureMap.GetLength(1) != mapSize || terrainTextureMap.GetLength(2) != splitMapCount)
        {
            terrainTextureMap = new float[mapSize, mapSize, splitMapCount];
        }

        for (int y = 0; y < mapSize; y++)
        {
            for (int x = 0; x < mapSize; x++)
            {
                // Loop y is the local z. The grass array is read [y, x], while the texture lookup
                // gets (x, z).
                int mapTextureIndex = (int)TextureForLocalCoord(x, y, grassAmountArray[y, x]);
                for (int z = 0; z < splitMapCount; z++)
                {
                    terrainTextureMap[y, x, z] = (z == mapTextureIndex) ? 1 : 0;
                }
            }
        }
        terrain.terrainData.SetAlphamaps(0, 0, terrainTextureMap);
    }

    /// <summary>
    /// Single-cell version of DrawProceduralTerrainTextures. Local coordinates are used directly as
    /// alphamap pixel coordinates and must lie in [0, terrainSize) to index grassAmountArray.
    /// </summary>
    public void DrawProceduralTerrainTexture(int localX, int localZ)
    {
        int splitMapCount = PrefabManager.Instance.terrainSplatTextures.Count;

        float[,,] alphaMapArea = new float[1, 1, splitMapCount];

        TerrainTextureType textureType = TextureForLocalCoord(localX, localZ, grassAmountArray[localZ, localX]);

        alphaMapArea[0, 0, (int)textureType] = 1;
        terrain.terrainData.SetAlphamaps(localX, localZ, alphaMapArea);
    }

    /// <summary>
    /// Temporary chunks are textured as if they had no grass. Other chunks read the current density
    /// from detail layer 0 of the terrain instead of grassAmountArray.
    /// </summary>
    public TerrainTextureType TextureForLocalCoord(int x, int z)
    {
        if (isTemporary)
        {
            return TextureForLocalCoord(x, z, 0);
        }
        int layerIndex = 0;
        int[,] densities = terrain.terrainData.GetDetailLayer(x, z, 1, 1, layerIndex);
        return TextureForLocalCoord(x, z, densities[0, 0]);
    }

    // the grassAmount determines whether or not this column uses grass as a texture
    public TerrainTextureType TextureForLocalCoord(int x, int z, int grassAmount)
    {
        BlockManager blockManager = BlockManager.Instance;


        // Converts local to world using minGridPosCoord; the y of 0 is only a placeholder for the
        // column lookups.
        GridPos worldPos = new GridPos(x + minGridPosCoord.x, 0, z + minGridPosCoord.z);


        // first, if the terrain is too steep, return a stone graphic
        TerrainColumn column = blockManager.GetTerrain(worldPos);

        float min;
        float max;
        int minBlockHeight;
        // Without a column, the four corner heights are read from this container's byte heightmap,
        // and the lowest corner is floored to a block index. For example, a lowest corner of 2.5
        // with a blockHeight of 1 gives block 2.
        if (column == null)
        {
            // fallback to testing raw data
            min = float.MaxValue;
            max = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                float globalCorner = GetHeightmapValue(worldPos.x, worldPos.z, i);
                if (globalCorner < min)
                {
                    min = globalCorner;
                }
                if (globalCorner > max)
                {
                    max = globalCorner;
                }
            }
            minBlockHeight = Mathf.FloorToInt(min / GridPos.blockHeight);
        }
        else
        {
            min = column.globalMin;
            max = column.globalMax;
            minBlockHeight = column.globalMinBlockY;
        }

        // A rise of one world unit or more across the column's corners counts as steep. For
        // example, corners spanning 2.0 to 3.1 give 1.1, so the result is Stone.
        if (max - min >= 1)
        {
            return TerrainTextureType.Stone;
        }

        // if the terrain is sandy, return a sandy graphic
        if (minBlockHeight < BlockManager.seaLevel)
        {
            return TerrainTextureType.Sand;
        }

        // next check to see if we should override based on the content in this column
        Block surfaceBlock = blockManager.TopTerrainBlock(worldPos.x, worldPos.z);

        if (surfaceBlock != null)
        {
            TerrainTextureType textureOverride = surfaceBlock.TerrainTextureOverride();
            if (textureOverride != TerrainTextureType.Default)
            {
                return textureOverride;
            }
        }

        // Looks in the same column at the fixed height 1300.
        GridPos aboveTerrainPos = worldPos.WithHeight(1300);
        Block aboveTerrainBlock = BlockManager.Instance.GetBlock(aboveTerrainPos);
        if (aboveTerrainBlock != null)
        {
            if (aboveTerrainBlock.itemSource != null)
            {
                return TerrainTextureType.Stone;
            }
            if (aboveTerrainBlock.pathStructure != null)
            {
                return TerrainTextureType.Stone;
            }
        }

        // next check the biome at that location
        Biome biome = blockManager.CachedBiomeForWorldCoord(worldPos.x, worldPos.z);

        if (biome != null)
        {
            // start by checking biome overrides at that location
            TerrainTextureType textureOverride = biome.primaryTexture;

            // A biome whose primary texture is Default falls through to the grass test.
            if (textureOverride != TerrainTextureType.Default)
            {
                return textureOverride;
            }
        }

        // check to see if return dark grass based on deets

        if (grassAmount > 0)
        {
            return TerrainTextureType.DarkGrass;
        }

        return TerrainTextureType.Default;
    }

    // called durign terrain creation
    public void LoadOrGenerateGrass()
    {
        // Chunks in TerrainManager's chunk data cache restore their saved grass detail; all others
        // are generated procedurally.
        TerrainChunkData chunkData;
        if (TerrainManager.Instance.chunkDataCache.TryGetValue(coord, out chunkData))
        {
            chunkData.LoadDetail();
        }
        else
        {
            DrawProceduralGrass();
        }
    }

    // draws the grass onto the terrain mesh based on the random map function
    public void DrawProceduralGrass()
    {
        BlockManager bm = BlockManager.Instance;
        if (bm.optionalPrimaryBiome != null && bm.optionalPrimaryBiome.isEmpty)
        {
            return;
        }

        int detailLayer = 0;
        int terrainSize = TerrainManager.terrainSize;
        for (int y = 0; y < terrainSize; y++)
        {
            for (int x = 0; x < terrainSize; x++)
            {
                // determine the sample location
                int globalX = x + minGridPosCoord.x;
                int globalZ = y + minGridPosCoord.z;

                // don't allow grass to grow on slopes, cliffs, under buildings, in pools
                TerrainColumn column = bm.GetTerrain(new GridPos(globalX, 0, globalZ));
                // Cells where CanGrassGrow is false are zeroed so that stale grass from a previous
                // run is cleared.
                if (!column.CanGrassGrow()) {
                    grassAmountArray[y, x] = 0;
                    continue;
                }

				float baseGrass = 0;

                // check for anything within biome that should override the grass value
                Biome biome = bm.CachedBiomeForWorldCoord(globalX, globalZ);

                if (biome != null) {
                    if (biome.primaryTexture == TerrainTextureType.Sand) {
                        // Sand biomes skip the cell and leave its previous value in place. On a
                        // freshly allocated array that value is 0.
                        continue;
                    }else if (biome.primaryTexture == TerrainTextureType.DarkGrass) {
                        baseGrass = 0.25f;
                    }
                }

                // calculating a procedural height value for this column
                // add offset in an attempt to make it so that grassy puddles dont line up with tallest terrain
                float height = BlockManager.Noise((globalX + bm.randomizedGrassOffset.x) / 20f, (globalZ + bm.randomizedGrassOffset.z) / 20f);

                height += baseGrass;

                // extra effects apply only on surface column
                if (column.globalMinBlockY == 0) {
                    height -= 0.5f;
                } else if (column.globalMinBlockY >= 3) {
                    height -= (column.globalMinBlockY - 2) * .1f;
                }
                height = Mathf.Clamp01(height);
                
                // Clamped to 0..1 before TerrainUtility.GrassAmount converts it into a detail
                // density.
                grassAmountArray[y, x] = TerrainUtility.GrassAmount(height);
            }
        }
        terrain.terrainData.SetDetailLayer(0, 0, detailLayer, grassAmountArray);
    }

    // needed to communicate to save data
    public int GetGrassAmount(int localX, int localZ)
    {
        // The array is indexed [z, x], so the arguments are swapped here.
        return grassAmountArray[localZ, localX];
    }


    /// <summary>
    /// Converts a 0..1 amount with TerrainUtility.GrassAmount and writes the same value to the
    /// terrain's detail layer 0 and to grassAmountArray, keeping the two consistent.
    /// </summary>
    public void SetGrassAmount(int localX, int localZ, float normalizedAmount)
    {
        int layerIndex = 0;

        int[,] map = new int[1, 1];
        int resultAmount = TerrainUtility.GrassAmount(normalizedAmount);

        map[0, 0] = resultAmount;

        terrain.terrainData.SetDetailLayer(localX, localZ, layerIndex, map);

        grassAmountArray[localZ, localX] = resultAmount;
    }

    public void LoadHeightmapDataFromTerrainGen()
    {
        // generate a terrain heightmap from local data within the BlockManager (generated from Block Layout or TerrainGen)
        BlockManager bm = BlockManager.Instance;
        // Inclusive loops sample all (terrainSize+1)^2 vertices, including the far edges shared
        // with the neighboring chunks.
        for (int x = 0; x <= terrainSize; x++)
        {
            for (int z = 0; z <= terrainSize; z++)
            {
                float height = bm.BasicTerrainHeight(x + minGridPosCoord.x, z + minGridPosCoord.z);
                heightmapCondensed[x, z] = GridPos.ByteFromWorldHeight(height);
            }
        }
    }

    // called during terrain creation 
    public void AdjustHeightmapSeams()
    {
        // check if you can pull from neighbors
        for (int i = 0; i < 4; i++)
        {
            // The copies below assume Offset(1) is the +x neighbor, 3 is -x, 0 is +z and 2 is -z.
            // Each branch copies the neighbor's matching edge vertices into this chunk so both
            // sides store identical bytes. Neighbors that are not loaded are skipped.
            Coord newC = coord.Offset(i);
            TerrainContainer otherContainer = TerrainManager.Instance.TerrainForCoord(newC); // NOTE: this can be null when debugging a container from within a selected world tile
            if ((otherContainer != null))
            {
                // if so, pull and synch
                if (i == 1)
                {
                    // east is 0

                    int itemToTake = 0;
                    // A +x neighbor's column x = 0 becomes this chunk's x = terrainSize.
                    int thisItem = TerrainManager.terrainSize;
                    for (int other = 0; other <= TerrainManager.terrainSize; other++)
                    {
                        heightmapCondensed[thisItem, other] = otherContainer.heightmapCondensed[itemToTake, other];
                    }
                }
                if (i == 3)
                {
                    // east is nsize

                    int itemToTake = TerrainManager.terrainSize;
                    // A -x neighbor's far column x = terrainSize becomes this chunk's x = 0.
                    int thisItem = 0;
                    for (int other = 0; other <= TerrainManager.terrainSize; other++)
                    {
                        heightmapCondensed[thisItem, other] = otherContainer.heightmapCondensed[itemToTake, other];
                    }
                }

                if (i == 0)
                {
                    // north is 0

                    int itemToTake = 0;
                    // Corner vertices are written twice. For example, (terrainSize, terrainSize)
                    // is set by i == 0 and then by i == 1, so the +x neighbor's value is the one
                    // kept.
                    int thisItem = TerrainManager.terrainSize;
                    for (int other = 0; other <= TerrainManager.terrainSize; other++)
                    {
                        heightmapCondensed[other, thisItem] = otherContainer.heightmapCondensed[other, itemToTake];
                    }
                }
                if (i == 2)
                {
                    // south is nsize

                    int itemToTake = TerrainManager.terrainSize;
                    // A -z neighbor's far row z = terrainSize becomes this chunk's z = 0.
                    int thisItem = 0;
                    for (int other = 0; other <= TerrainManager.terrainSize; other++)
                    {
                        heightmapCondensed[other, thisItem] = otherContainer.heightmapCondensed[other, itemToTake];
                    }
                }
            }
        }
    }
    
    // called during terrain creation 
    public void ApplyHeightmapToMesh()
    {
        if ((terrain == null) || (terrain.terrainData == null))
        {
            Debug.LogError("null terrain or terrain data");
            return;
        }
        // Rebuilds every vertex: byte to world height, world height to the 0..1 range, and a
        // transpose from [x, z] to Unity's [z, x]. This is applied in one SetHeights call.
        float[,] newHeights = new float[terrainSize + 1, terrainSize + 1];
        for (int z = 0; z <= terrainSize; z++)
        {
            for (int x = 0; x <= terrainSize; x++)
            {
                float height = GridPos.WorldHeightFromByte(heightmapCondensed[x, z]);
                float normalHeight = Mathf.InverseLerp(-mapHeightRadius, mapHeightRadius, height);
                newHeights[z, x] = normalHeight;
            }
        }
        terrain.terrainData.SetHeights(0, 0, newHeights);
    }

    public void TestForHiddenBuildings(){
        // Matches are collected first and removed after the loop, because removing dictionary
        // entries while enumerating it would throw.
        List<Coord> toRemove = new List<Coord>();
        foreach(KeyValuePair<Coord, BuildingType> keyValuePair in BlockManager.Instance.hiddenBuildings){
            Debug.Log("Assessing: "+keyValuePair.Key +" "+keyValuePair.Value + ":"+ keyValuePair.Key.IsContainedWithinInclusiveBounds(minGridPosCoord, maxGridPosCoord));
            // Inclusive bounds, so a building at maxGridPosCoord still counts as inside this
            // chunk.
            if (keyValuePair.Key.IsContainedWithinInclusiveBounds(minGridPosCoord, maxGridPosCoord)){
                BlockManager.Instance.RevealTemple(keyValuePair.Key);
                toRemove.Add(keyValuePair.Key);
            }
        }
        foreach(Coord c in toRemove){
            BlockManager.Instance.hiddenBuildings.Remove(c);
        }
    }

    // this function synchronizes the physical column height (from gameplay) to the heightmap condensed (which is the basis for the mesh)
    public void ApplyColumnsToHeightmap()
    {
        BlockManager bm = BlockManager.Instance;
        int terrainSize = TerrainManager.terrainSize;

        // Loop y is the local z. Only this chunk's own columns are visited; edge columns also fill
        // the far vertex row through ApplyColumnToHeightmap.
        for (int y = 0; y < terrainSize; y++)
        {
            for (int x = 0; x < terrainSize; x++)
            {
                TerrainColumn col = bm.GetTerrain(x + minGridPosCoord.x, y + minGridPosCoord.z);
                ApplyColumnToHeightmap(col);
            }
        }
    }

    /// <summary>
    /// Writes the column's corner heights into the vertex grid. Corner 2 goes to the column's own
    /// vertex, 1 to x+1, 3 to z+1 and 0 to x+1 and z+1, the same mapping GetHeightmapValue reads
    /// back. Null columns are ignored.
    /// </summary>
    public void ApplyColumnToHeightmap(TerrainColumn col)
    {
        if (col == null){
            return;
        }
        int localX = col.coord.x - minGridPosCoord.x;
        int localZ = col.coord.z - minGridPosCoord.z;

        // use the max value, which is tracked as the highest point within the active region it represents
        float height = col.globalCorners[2];

        heightmapCondensed[localX, localZ] = GridPos.ByteFromWorldHeight(height);

        // save it to the new location, too
        if (localX + 1 == terrainSize)
        {
            heightmapCondensed[localX + 1, localZ] = GridPos.ByteFromWorldHeight(col.globalCorners[1]);
            if (localZ + 1 == terrainSize)
            {
                heightmapCondensed[localX + 1, localZ + 1] = GridPos.ByteFromWorldHeight(col.globalCorners[0]);
            }
        }
        if (localZ + 1 == terrainSize)
        {
            heightmapCondensed[localX, localZ + 1] = GridPos.ByteFromWorldHeight(col.globalCorners[3]);
        }
    }
    
    // called after processing function
    public void ApplyHeightmapToAllColumns()
    {
        BlockManager blockManager = BlockManager.Instance;


        // Every column in the inclusive bounds rebuilds its data from this container's heightmap;
        // a missing column is logged and skipped.
        for (int x = minGridPosCoord.x; x <= maxGridPosCoord.x; x++)
        {
            for (int z = minGridPosCoord.z; z <= maxGridPosCoord.z; z++)
            {
                TerrainColumn column = blockManager.GetTerrain(x, z);

                if (column != null){
                    column.LoadDataFromHeightmap(this);
                }else{
                    Debug.LogError("Missing terrain column at " + x +" "+z);
                }
            }
        }
    }

   


    // used to call corners within the column at a global position
    public float GetHeightmapValue(int globalX, int globalZ, int cornerIndex)
    {
        // Picks the vertex for a corner index. Any index outside 0..3 returns 0.
        if (cornerIndex == 0)
        {
            return GetHeightmapValue(globalX + 1, globalZ + 1);
        }
        else if (cornerIndex == 1)
        {
            return GetHeightmapValue(globalX + 1, globalZ);
        }
        else if (cornerIndex == 2)
        {
            return GetHeightmapValue(globalX, globalZ);
        }
        else if (cornerIndex == 3)
        {
            return GetHeightmapValue(globalX, globalZ + 1);
        }
        return 0;
    }
        
    public float GetHeightmapValue(int globalX, int globalZ)
    {
        int localX = globalX - minGridPosCoord.x;
        int localZ = globalZ - minGridPosCoord.z;

        // Accepts a local index equal to terrainSize so corners on the far edge resolve. Anything
        // outside the chunk logs an error and reads as height 0.
        if ((localX < 0) || (localZ < 0) || (localX > terrainSize) || (localZ > terrainSize))
        {
            Debug.LogError(" out of bounds at: " + globalX + "/" + globalZ);
            return 0;
        }
        return GridPos.WorldHeightFromByte(heightmapCondensed[localX, localZ]);
    }

    public void ScanLocalNavData()
    {
        // Reused per column and cleared each time. It collects every height at which navigation
        // data is refreshed for that column.
        List<int> activeHeights = new List<int>();

        BlockManager bm = BlockManager.Instance;
        NavManager nm = NavManager.Instance;

        for (int x = minGridPosCoord.x; x <= maxGridPosCoord.x; x++)
        {


            for (int z = minGridPosCoord.z; z <= maxGridPosCoord.z; z++)
            {
                activeHeights.Clear();
                // add y values
                activeHeights.Add(1000);
                activeHeights.Add(1100);
                activeHeights.Add(1200);
                activeHeights.Add(1300);

                // start with measuring the terrain
                TerrainColumn col = bm.GetTerrain(x, z);
                if (col != null)
                {
                    activeHeights.Add(col.globalMinBlockY);
                    if (col.globalMinBlockY < BlockManager.seaLevelBlockY){
                        activeHeights.Add(BlockManager.seaLevelBlockY);
                    }
                }

                // next measure any blocks that might have been built on top
                BlockColumn blockCol = bm.GetBlockColumn(x, z);
                if (blockCol != null)
                {
                    foreach (Block block in blockCol)
                    {
                        int blockTopPosition = block.Position.y;
                        // Block heights go through a linear Contains check so that one height is
                        // not added twice by several blocks.
                        if (!activeHeights.Contains(blockTopPosition))
                        {
                            activeHeights.Add(blockTopPosition);
                        }
                        //if it is a structure, look up one more to see if it can support an item
                        if ((block.structure != null) || (block.pathStructure != null))
                        {
                            if (!activeHeights.Contains(blockTopPosition + 1))
                            {
                                activeHeights.Add(blockTopPosition + 1);
                            }
                        }

                    }

                }

                // create nav data at these points

                foreach (int height in activeHeights)
                {
                    nm.UpdateLocalNavDataAtPosition(new GridPos(x, height, z));
                }
            }
        }
    }

    public void ScanNeighborMetadata()
    {
        BlockManager bm = BlockManager.Instance;
        if (positionsNeedingNeighborMetadata == null)
        {
            positionsNeedingNeighborMetadata = new HashSet<GridPos>();
        }
        // NOTE we expand one column in all directions to account for the terrain faces that hang over the edges

        // like with local navigation, build a set of points that need neighbors measured
        for (int x = minGridPosCoord.x - 1; x <= maxGridPosCoord.x + 1; x++)
        {
            for (int z = minGridPosCoord.z - 1; z <= maxGridPosCoord.z + 1; z++)
            {
                // for each x and z, find a proper height to look at, which will be the surface terrain
                TerrainColumn col = bm.GetTerrain(x, z);

                // don't try to calculate a column that doesn't exist yet
                // also don't calculate some temporary columns
                if (col != null)
                {
                    GridPos measureHere = new GridPos(x, col.globalMinBlockY, z);
                    this.positionsNeedingNeighborMetadata.Add(measureHere);
                    // Columns below sea level are also measured at the sea level block, so the
                    // water surface gets neighbor data as well.
                    if (col.globalMinBlockY < BlockManager.seaLevelBlockY){
                        GridPos waterLevel = new GridPos(x, BlockManager.seaLevelBlockY, z);
                        this.positionsNeedingNeighborMetadata.Add(waterLevel);
                    }

                }

            }
        }
        // The HashSet removes duplicate positions before the batch call, and clearing it
        // afterwards leaves the set empty for the next scan.
        BlockManager.Instance.CalcMatchingNeighborsForPositions(positionsNeedingNeighborMetadata);
        positionsNeedingNeighborMetadata.Clear();
    }

    // ********CALLED DURING CONTAINER CREATION
    public void LoadOrGenerateTerrainEntities()
    {
        BlockManager bm = BlockManager.Instance;

        // An empty primary biome returns before anything is set, so isCreatingDummyResources and
        // hasLoadedFullResources keep their previous values.
        if (bm.optionalPrimaryBiome != null && bm.optionalPrimaryBiome.isEmpty)
        {
            return;
        }

        // Shared flag on BlockManager, left set after this method returns. Any state other than
        // Full produces dummy resources.
        bm.isCreatingDummyResources = (containerState != TerrainDisplayType.Full);
        if (TerrainManager.Instance.blockDataCache.TryGetValue(coord, out var serializedChunk))
        {
            // Chunks with cached block data only make their existing blocks visible; generation
            // runs per column for chunks without cached block data.
            SetEntityVisibility(true);
        }
        else
        {
            for (int x = minGridPosCoord.x; x <= maxGridPosCoord.x; x++)
            {
                for (int z = minGridPosCoord.z; z <= maxGridPosCoord.z; z++)
                {
                    bm.GenerateEntityForColumn(x, z);
                }
            }
        }
        if (containerState == TerrainDisplayType.Full)
        {
            // important to note when we have switched over to fully fleshed out chunks
            hasLoadedFullResources = true;
        }
    }

    /// <summary>
    /// Skipped for debug capture, debug water painting and simple water. Otherwise each column
    /// whose lowest corner is below BlockManager.seaLevel gets a source water column at the grid
    /// level of that corner, with depth seaLevel - globalMin. For example, if seaLevel were 0 and
    /// the minimum were -1.5, the depth would be 1.5. A column must exist for every cell.
    /// </summary>
    public void LoadWaterBlocks(){
        if (DebugCommands.isCapturingTrailer || DebugCommands.debugPaintWater){
            return;
        }

        if (GameManager.useSimpleWater){
            return;
        }
        BlockManager bm = BlockManager.Instance;
        for (int x = minGridPosCoord.x; x <= maxGridPosCoord.x; x++)
        {
            for (int z = minGridPosCoord.z; z <= maxGridPosCoord.z; z++)
            {
                TerrainColumn col = bm.GetTerrain(new GridPos(x,0,z));
                float min = col.globalMin;
                if (min < BlockManager.seaLevel){
                    int waterHeightLevel = GridData.GridPlacementForWorldHeight(min);
                    GridPos waterPos = new GridPos(x, waterHeightLevel, z);
                    WaterColumn wc = WaterManager.Instance.CreateWaterColumn(waterPos, BlockManager.seaLevel-col.globalMin, false);
                    WaterManager.Instance.UpdateMeshFromFlatHeight(wc);
                    wc.isSource = true;
                }

            }
        }
    }

    public void UpdateMaterialTemplate(){
        // The faded material is used only for temporary chunks while a map is loading,
        // post-processing or in game, and never in world editing mode; all other chunks get the
        // normal terrain material.
        bool isTransition = (GameManager.loadState == LoadState.LoadingMap || GameManager.loadState == LoadState.PostProcessingMap || GameManager.Instance.gameState == GameState.InGame) && isTemporary && !GameManager.Instance.worldEditingMode;
        terrain.materialTemplate = (isTransition) ? MaterialManager.Instance.fadedTerrainMaterial : MaterialManager.Instance.terrainMaterialPrefab;
    }

    /// <summary>
    /// Highlighting on gives purchasable chunks the normal material. Highlighting off gives
    /// temporary chunks the faded one. Other chunks keep whatever material they had.
    /// </summary>
    public void OnHighlightStateChanged(bool nextState){
        if (nextState){
            if (isPurchaseable){
                terrain.materialTemplate = MaterialManager.Instance.terrainMaterialPrefab;
            }
        } else {
            if (isTemporary){
                terrain.materialTemplate = MaterialManager.Instance.fadedTerrainMaterial;
            }
        }
    }

    /// <summary>
    /// Checks the four neighbors from coord.Offset. Neighbors that are not loaded count as not
    /// purchased.
    /// </summary>
    public bool HasPurchasedNeighbor(){
        for (int i = 0; i < 4; i ++){
            Coord newC = coord.Offset(i);
            TerrainContainer container = TerrainManager.Instance.TerrainForCoord(newC);
            if (container != null){
                if (!container.isTemporary){
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Runs once per container. Cached chunks restore their saved terrain. Otherwise the heightmap
    /// is generated first, then pushed into the grid columns, then onto the mesh; both later steps
    /// read heightmapCondensed, so this order is required.
    /// </summary>
    public void ConfirmHeightmap(){
        if (hasLoadedHeightmap){
            return;
        }

        if (TerrainManager.Instance.chunkDataCache.TryGetValue(coord, out var chunkData))
        {
            chunkData.RestoreTerrain();
        }
        else
        {
            // these lines turn the heightgen into an actualy heightmap
            LoadHeightmapDataFromTerrainGen();
            // these lines of code pass the info back into the block manager columns
            // required for conencting the world navigation and lego blocks together
            // essentially it means that for every column, you have 4 elements to measure when you look down at a level
            ApplyHeightmapToAllColumns();
            // pass the values back to the mesh so you can see the tip of the block representation
            ApplyHeightmapToMesh();
        }
        hasLoadedHeightmap = true;
    }

    public void AssignState(TerrainDisplayType nextState)
    {
        // Reassigning the current state does nothing, so a Hidden chunk is not deactivated again.
        if (containerState == nextState){
            return;
        }
        TerrainDisplayType previousState = containerState;
        containerState = nextState;
        // Hidden marks the chunk temporary, deactivates it and hides its blocks, then returns
        // before the water plane, material and camera bounds steps.
        if (nextState == TerrainDisplayType.Hidden){
            isTemporary = true;
            isPurchaseable = false;
            terrain.gameObject.SetActive(false);
            SetEntityVisibility(false);
            return;
        }

        terrain.gameObject.SetActive(true);

        WaterPlane waterPlane;
        GameObject waterPlaneObj;
        // Reuses the chunk's water plane if TerrainManager already has one, otherwise asks it to
        // create one.
        if (TerrainManager.Instance.waterPlaneDictionary.TryGetValue(coord, out waterPlaneObj)){
            waterPlane = waterPlaneObj.GetComponent<WaterPlane>();
        }else{
            waterPlane = TerrainManager.Instance.CreateWaterPlane(coord);
        }

        waterPlane.gameObject.hideFlags = HideFlags.HideInHierarchy;

        if (containerState == TerrainDisplayType.PreviewBlank)
        {
            isTemporary = true;
            isPurchaseable = true;
            // The water plane's collider is enabled only in Full.
            waterPlane.attachedCollider.enabled = false;
        }else if (containerState == TerrainDisplayType.PreviewWithDummyResources){
            isTemporary = true;
            isPurchaseable = false;
            waterPlane.attachedCollider.enabled = false;
        }else if (containerState == TerrainDisplayType.Full){
            isTemporary = false;
            isPurchaseable = false;
            requiresNavigation = true;
            waterPlane.attachedCollider.enabled = true;

            LogicPlane lp;
            // Only Full chunks get a logic plane, which is created if none is registered yet.
            if (!TerrainManager.Instance.logicPlaneDictionary.TryGetValue(coord, out lp)){
                TerrainManager.Instance.CreateLogicPlane(coord);
            }
        }

        UpdateMaterialTemplate();
        // Camera bounds are recomputed after every visible state change.
        CameraManager.Instance.CalculateCameraBounds();
    }

    public void SetEntityVisibility(bool visibilityState){
        HashSet<Block> blockChunk;
        // Chunks without a block set in BlockManager.blockChunks are left unchanged.
        if (BlockManager.Instance.blockChunks.TryGetValue(coord, out blockChunk)){
            foreach(Block b in blockChunk){
                b.SetVisible(visibilityState);
            }
        }
    }

    public void Purchase(){
        // Full has to be assigned first: it clears isTemporary, and LoadOrGenerateTerrainEntities
        // reads containerState. Grass has to come before textures, which read grassAmountArray,
        // and entities before the navigation scans, which read the blocks.
        AssignState(TerrainDisplayType.Full);
        TestForHiddenBuildings();
        LoadOrGenerateGrass();
        DrawProceduralTerrainTextures();
        LoadOrGenerateTerrainEntities();
        ScanLocalNavData();
        ScanNeighborMetadata();
        SetEntityVisibility(true);
    }
}
