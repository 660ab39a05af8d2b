/*
 * Keeps one navigation node per grid position in a cache, along with building access points, and
 * runs breadth-first and best-first searches over each node's four neighbor links. Nodes are
 * created, refreshed or removed per position by UpdateLocalNavDataAtPosition. ScanAll rebuilds
 * everything from terrain and blocks, then links neighbors and registers access points. Each
 * search first calls ClearAllTempSearchData to reset the nodes held in modifiedNavPositions. It
 * then marks the nodes it touches through costFromStart, isInOpenList and excludeFromSearch,
 * calling FlagForTempData on them. All searches share openQueue, openList and this per-node state,
 * so one search cannot run inside another.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Scene singleton: Awake stores the component in the static instance, so Instance stays null until
/// Awake has run.
/// </summary>
public class NavManager : MonoBehaviour {

    /// <summary>
    /// Frontier for the breadth-first searches (MinStepsToMatchingNode and
    /// LoadNavPositionsWithCondition); ClearAllTempSearchData does not empty it, so those methods
    /// clear or seed it themselves.
    /// </summary>
    public Queue<NavData> openQueue;
    /// <summary>
    /// Frontier for ClosestNodeMatchingCondition and NavPathWithCondition; preallocated to
    /// maxPathSearch entries and emptied by ClearAllTempSearchData.
    /// </summary>
    public List<NavData> openList;
    /// <summary>
    /// Nodes whose temporary search fields must be reset; ClearAllTempSearchData walks this set
    /// before each search and then empties it.
    /// </summary>
    public HashSet<NavData> modifiedNavPositions;
    /// <summary>
    /// Owns the nodes: ClearNavData and ClearAll destroy nodes as they drop them from this map, so
    /// a node obtained from GetData must not be used after its position is cleared.
    /// </summary>
    Dictionary<GridPos, NavData> navDataCache;
    /// <summary>
    /// Several access points can share one grid position; the key is each access point's
    /// worldPosition at the time it is added.
    /// </summary>
    public DictionarySet<GridPos, AccessPoint> accessPoints;

    private static NavManager instance;
    public static NavManager Instance { get { return instance; } }
    GameManager gm { get { return GameManager.Instance; } }
    BlockManager bm { get { return BlockManager.Instance; } }

    /// <summary>
    /// Running iteration counter for ClosestNodeMatchingCondition and NavPathWithCondition, which
    /// stop once it passes maxPathSearch or reaches 3000 respectively; it is only ever incremented
    /// in this class.
    /// </summary>
    public int safetyCount = 0;
    /// <summary>
    /// These toggles only switch drawing and logging in Update and the searches; the search results
    /// do not depend on them.
    /// </summary>
    public bool drawDebugLines = false;
    public bool useDebugText = false;
    public bool drawDebugNodes = false;

    public bool detailedDebug = false;
    public bool drawDebugOneWay;
    public bool logAgentNavigation;
    public bool drawNavTestLines;
    public bool drawNavDebugTiles;
    public Color debugColor;

    public DynamicPool<DebugTextMesh> debugTextMeshPool;

    /// <summary>
    /// Shared condition instances built once in Awake; a caller gets the same object each time, so
    /// fields set by one caller (as MiningSearchCondition does) stay set for the next.
    /// </summary>
    public NavSearchConditionAny searchConditionAny;
    public NavSearchConditionMarketPath searchConditionMarketPath;
    public NavSearchConditionBuildingType searchConditionBuildingType;
    public NavSearchConditionHouseNeighbors searchConditionHouseNeighbors;
    public NavSearchCondition searchConditionPreviewPath;

    public NavSearchConditionConnectedWater searchConditionConnectedWater;
    public NavSearchConditionResourceLinks searchConditionResourceLinks;
    public NavSearchConditionPowerGear searchConditionPowerGear;

    public static int preferredTerrainCost = 6;
    public static int nonPreferredTerrainCost = 10;

    public static int directionalPenalty = 2;

    /// <summary>
    /// Caps ClosestNodeMatchingCondition's iterations and sets openList's initial capacity.
    /// </summary>
    private static int maxPathSearch = 2000;

    /// <summary>
    /// Sets the singleton and presizes the node cache for 32000 positions and the access point map
    /// for 1000, both keyed through GridPosEqualityComparer, then configures each shared search
    /// condition.
    /// </summary>
    void Awake() {
        instance = this;
        navDataCache = new Dictionary<GridPos, NavData>(32000, new GridPosEqualityComparer());
        accessPoints = new DictionarySet<GridPos, AccessPoint>(1000, new GridPosEqualityComparer());
        openList = new List<NavData>(NavManager.maxPathSearch);
        openQueue = new Queue<NavData>();
        modifiedNavPositions = new HashSet<NavData>();

        searchConditionAny = new NavSearchConditionAny();
        searchConditionMarketPath = new NavSearchConditionMarketPath();
        // Market path limits all come from Data, so tuning happens there and not here.
        searchConditionMarketPath.includeRadius = Data.MarketIncludeRadius;
        searchConditionMarketPath.maxSqrRadius = Data.MarketMaxBlockRadiusSqr;
        searchConditionMarketPath.maxPathCost = Data.MarketMaxPathLength;
        searchConditionMarketPath.maxHeightDiff = Data.MarketMaxHeightDiff;
        searchConditionPowerGear = new NavSearchConditionPowerGear();
        searchConditionPowerGear.maxPathCost = 4;

        searchConditionResourceLinks = new NavSearchConditionResourceLinks();

        searchConditionConnectedWater = new NavSearchConditionConnectedWater();
        searchConditionConnectedWater.maxBlockRadius = Data.LinkResourceRangeFishery;
        searchConditionConnectedWater.maxPathCost = Data.LinkResourceRangeFishery * 2; // So this is a pretty fast walk speed across mostly flat land. Don't have fish extending into the territory of other producers or base structures
        // Makes LoadNavPositionsWithCondition test IsNavigableDirectionOut and
        // IsNavigableDirectionIn on every step of the water search.
        searchConditionConnectedWater.testWalkabilityDirection = true;
        searchConditionConnectedWater.agentWalkabilityFilter = ItemType.None;

        searchConditionBuildingType = new NavSearchConditionBuildingType();

        searchConditionHouseNeighbors = new NavSearchConditionHouseNeighbors();
        // A path cost limit of 16 combined with an include radius of 1 for house neighbor
        // searches.
        searchConditionHouseNeighbors.maxPathCost = 16;
        searchConditionHouseNeighbors.includeRadius = 1;

        searchConditionPreviewPath = new NavSearchCondition();
        // Declared near the end of the class; MinStepsToMatchingNode clears it at the start of
        // every call.
        reusableNavResultSet = new HashSet<NavData>();
    }

    /// <summary>
    /// Each enabled debug option walks the entire node cache every frame, so its cost grows with
    /// the number of nodes.
    /// </summary>
    void Update() {
        if (drawDebugLines) {
            foreach (KeyValuePair<GridPos, NavData> kvp in navDataCache) {
                NavData data = kvp.Value;

                data.UpdateDebugLines();
                if (data.subNodes != null) {
                    // The line pass assumes each subNodes array holds at least four entries, while
                    // the node pass below uses the array's Length.
                    for (int j = 0; j < 4; j++) {
                        data.subNodes[j].UpdateDebugLines();
                    }
                }
            }
        }

        if (drawDebugNodes) {
            foreach (KeyValuePair<GridPos, NavData> kvp in navDataCache) {
                NavData data = kvp.Value;
                data.TryAddDebugNode();
                if (data.subNodes != null) {
                    for (int j = 0; j < data.subNodes.Length; j++) {
                        data.subNodes[j].TryAddDebugNode();
                    }
                }
                if (null != data.debugNode) {
                    data.debugNode.transform.position = data.worldVector;
                    // The first match wins: nodes touched by a search (flagged or holding a
                    // searchParent) show magenta before any other state, and isQueuedForReAssess
                    // only shows grey when no earlier path type matched.
                    if (data.flagForTempDataClear || data.searchParent != null) {
                        data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugMagenta;
                    } else {
                        if (data.isBuildingObstructed) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugMagenta;
                        } else if (data.navModifier == NavModifier.OverheadBlocked) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugMagenta;
                        } else if (data.navModifier == NavModifier.WaterBlocked) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugBlue;
                        } else if (data.navPathType == NavPathType.OceanSurface) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugBlue;
                        } else if (data.navPathType == NavPathType.OceanShore) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugCyan;
                        } else if (data.navPathType == NavPathType.Chute
                                || data.navPathType == NavPathType.ConveyorBelt) {
                            // conveyor belt and chute are short, so they push up
                            data.debugNode.transform.position += new Vector3(0, 0.4f, 0);
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugYellow;
                        } else if (data.navPathType == NavPathType.FootPath) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugYellow;
                        } else if (data.navPathType == NavPathType.Road) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugGrey;
                        } else if (data.navPathType == NavPathType.TerrainGrass) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugGreen;
                        } else if (data.navPathType == NavPathType.Unwalkable) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugRed;
                        } else if (data.isQueuedForReAssess) {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugGrey;
                        } else {
                            data.debugNode.meshRenderer.sharedMaterial = MaterialManager.Instance.debugWhite;
                        }

                    }
                }
            }
        }

        if (drawDebugOneWay) {
            foreach (KeyValuePair<GridPos, NavData> kvp in navDataCache) {
                NavData data = kvp.Value;
                if (data.isFixedOneWay) {
                    // Draws a green stroke from 1.2 units above the node to a point 0.75 units out
                    // in the fixed one-way direction, at 1 unit height.
                    Vector3 dirVect = GridPos.VectorForBlockDir(data.specifiedOneWayDirection) * 0.75f;
                    Vector3 center = data.worldVector + new Vector3(0, 1f, 0);
                    Debug.DrawLine(center + new Vector3(0, 0.2f, 0), center + dirVect, Color.green);
                }
            }

        }

    }

    /// <summary>
    /// Destroys every node and empties the maps; unlike ClearNavData it does not call
    /// RemoveDependentData or the node delegates.
    /// </summary>
    public void ClearAll() {
        foreach (KeyValuePair<GridPos, NavData> kvp in navDataCache) {
            NavData.DestroyNode(kvp.Value);
        }
        accessPoints.Clear();
        navDataCache.Clear();
        modifiedNavPositions.Clear();
    }

    // in case the game's start point doesn't have sufficient block data populated to find a valid pathfinding start, begin a search "nearby" for a valid point
    public NavData GetDataNearby(Vector3 vector) {
        // x and z round to the nearest block, and y is first divided by GridPos.blockHeight so
        // world height maps to a block layer.
        GridPos gridOrigin = new GridPos(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y / GridPos.blockHeight), Mathf.RoundToInt(vector.z));

        // first check top level
        NavData dataAtPosition = GetData(gridOrigin);
        if (dataAtPosition != null) {
            return dataAtPosition;
        }
        TerrainColumn terrainColumn = BlockManager.Instance.GetTerrain(gridOrigin);
        if (terrainColumn != null) {
            // The scan starts at the higher of the column's lowest block and the origin's layer,
            // so layers below the origin are never tried; when the origin is the start layer it is
            // looked up a second time.
            int terrainMinHeight = Mathf.Max(terrainColumn.globalMinBlockY, gridOrigin.y);
            int terrainMaxHeight = BlockManager.maxY;
            BlockColumn blockColumn = BlockManager.Instance.GetBlockColumn(gridOrigin.x, gridOrigin.z);
            if (blockColumn != null) {
                // The loop bound is exclusive, so a blockMaxY of 10 gives a bound of 11 and layers
                // up to 10 are tried.
                terrainMaxHeight = blockColumn.blockMaxY + 1; // +1 so we don't check the highest block we already have when looking for other nav data
            }
            // Returns the lowest node found going upward, not the node nearest to the original
            // height.
            for (int i = terrainMinHeight; i < terrainMaxHeight; i++) {
                NavData data = GetData(new GridPos(gridOrigin.x, i, gridOrigin.z));
                if (data != null) {
                    return data;
                }
            }
        }

        // Null when there is no terrain column here or no node anywhere in the scanned range.
        return null;
    }

    /// <summary>
    /// Overwrites and returns the shared searchConditionResourceLinks, so any earlier holder of
    /// that object sees these values. A zero maxPathCost means the searches apply no cost limit,
    /// because they only test it when it is above zero.
    /// </summary>
    public NavSearchConditionResourceLinks MiningSearchCondition(GridPos origin) {
        searchConditionResourceLinks.origin = origin;
        searchConditionResourceLinks.requireLand = false;
        searchConditionResourceLinks.includeRadius = 0;
        searchConditionResourceLinks.maxSqrRadius = 0;
        searchConditionResourceLinks.maxPathCost = 0;
        // we want to allow four times the distance, as this accounts for the contant vertical movement of becoming a mine shaft
        searchConditionResourceLinks.maxBlockRadius = Building.NaturalResourceRadius(BuildingType.Mine) * 4;
        searchConditionResourceLinks.walkableNavPathType = NavPathType.MineShaft;
        return searchConditionResourceLinks;
    }

    /// <summary>
    /// Unlike the Vector3 overload, this is an exact lookup with no column scan.
    /// </summary>
    public NavData GetDataNearby(GridPos position) {
        return GetData(position);
    }

    /// <summary>
    /// Logs an error and returns null both when the string does not parse as a position and when no
    /// node exists there.
    /// </summary>
    public static NavData GetNodeFromString(string s) {
        GridPos position;
        if (PositionData.ReadPosition(s, out position)) {
            NavData result = Instance.GetData(position);
            if (result == null) {
                Debug.LogError("Couldn't find node at position " + position);
                return null;
            }
            return result;
        }
        Debug.LogError("Couldn't read grid pos from string " + s);
        return null;
    }

    public NavData GetData(GridPos position) {
        if (navDataCache.TryGetValue(position, out NavData data)) {
            return data;
        }
        return null;
    }

    /// <summary>
    /// Returns whichever element the HashSet enumerates first, so when several access points share
    /// a position the choice is arbitrary; null when there are none.
    /// </summary>
    public AccessPoint GetAccessPoint(GridPos position) {
        HashSet<AccessPoint> values = accessPoints.GetList(position);
        if (values != null) {
            foreach (AccessPoint ap in values) {
                return ap;
            }
        }
        return null;
    }

    public void AddAccessPoint(AccessPoint a) {
        accessPoints.Add(a.worldPosition, a);
    }

    /// <summary>
    /// Removal looks the access point up under its current worldPosition, so that position must not
    /// change between AddAccessPoint and RemoveAccessPoint.
    /// </summary>
    public void RemoveAccessPoint(AccessPoint a) {
        accessPoints.Remove(a.worldPosition, a);
    }

    /// <summary>
    /// Releases occupying agents before the node is removed; does nothing when no node exists at
    /// the position.
    /// </summary>
    public void TryClearParentNode(GridPos p) {
        NavData matchingData = GetData(p);
        if (matchingData == null) {
            return;
        }
        matchingData.ClearOccupyingAgentsRecursive();
        ClearNavData(matchingData);
    }

    /// <summary>
    /// Detaches dependent data from the node, its sub nodes and its alt node. It drops the node
    /// from the cache before running the delegates, so a delegate that calls GetData here gets
    /// null. It destroys the node last, so the delegates still run against a live node.
    /// </summary>
    void ClearNavData(NavData dataToRemove) {
        dataToRemove.RemoveDependentData();
        if (dataToRemove.subNodes != null) {
            foreach (NavData sD in dataToRemove.subNodes) {
                sD.RemoveDependentData();
            }
        }
        if (dataToRemove.altNode != null) {
            dataToRemove.altNode.RemoveDependentData();
        }
        navDataCache.Remove(dataToRemove.position);
        if (dataToRemove.nodeDestroyDelegate != null) {
            dataToRemove.nodeDestroyDelegate();
        }
        if (dataToRemove.nodeChangeDelegate != null) {
            dataToRemove.nodeChangeDelegate();
        }
        NavData.DestroyNode(dataToRemove);
    }

    /// <summary>
    /// Order matters: nodes are created first (terrain scan, then any path block still missing its
    /// cached node), neighbors are linked only once every node exists, and access points are
    /// relinked last against the finished graph.
    /// </summary>
    public void ScanAll() {
        foreach (KeyValuePair<Coord, TerrainContainer> kvp in TerrainManager.Instance.terrainDictionary) {
            if (kvp.Value.requiresNavigation) {
                kvp.Value.ScanLocalNavData();
            }
        }

        foreach (KeyValuePair<GridPos, Block> kvp in BlockManager.Instance.blocks) {
            Block b = kvp.Value;

            if (null != b.pathStructure && b.pathStructure.cachedNavNode == null) {
                Debug.LogWarning("Needed specific nav data at " + b.Position + " for path " + b.pathStructure);
                NavManager.Instance.UpdateLocalNavDataAtPosition(b.Position);
            }
        }

        // Runs as its own pass, because a node's neighbors may not exist until the earlier passes
        // have finished.
        foreach (KeyValuePair<GridPos, NavData> kvp in navDataCache) {
            kvp.Value.CalcMatchingNeighbors();
        }

        foreach (KeyValuePair<BuildingType, HashSet<Building>> dkvp in BuildingManager.Instance.buildings.dictionary) {
            foreach (Building b in dkvp.Value) {
                if (b.accessPoints != null) {
                    foreach (AccessPoint ap in b.accessPoints) {
                        ap.RecalcNavLink();
                        AddAccessPoint(ap);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates or refreshes the node when ShouldHaveNavData allows it, and otherwise removes it. It
    /// then points the block's structures at the result, which is null after a removal.
    /// CalcMatchingNeighbors is not called here, so neighbor links are not rebuilt by this method.
    /// </summary>
    public void UpdateLocalNavDataAtPosition(GridPos p) {

        NavData nData = null;
        if (ShouldHaveNavData(p)) {
            nData = GetData(p);
            if (nData == null) {
                nData = CreateNavDataForPosition(p);
            }

            nData.CalcLocalBlockAttributes();
            // Sub node attributes are calculated after CheckSubNodeState, so they are worked out
            // on the sub node set that call leaves.
            nData.CheckSubNodeState();
            nData.CalcLocalSubNodeAttributes();
        } else {
            TryClearParentNode(p);
        }

        Block b = BlockManager.Instance.GetBlock(p);

        if (b != null) {
            if (null != b.pathStructure) {
                b.pathStructure.cachedNavNode = nData;
            }
            if (null != b.overlayStructure) {
                b.overlayStructure.cachedNavNode = nData;
            }
        }

        if (nData != null) {
            TerrainContainer tc = TerrainManager.GetContainerForGlobalCoord(p.x, p.z);
            if (tc != null) {
                // The node is visible only when its terrain container shows Full; visibility is
                // left unchanged when no container exists.
                nData.SetVisible(tc.containerState == TerrainDisplayType.Full);
            }
        }
    }

    /// <summary>
    /// A position needs a node only when it has a terrain column and its summary path type is
    /// something other than None.
    /// </summary>
    bool ShouldHaveNavData(GridPos p) {
        if (BlockManager.Instance.GetTerrain(p.x, p.z) == null) {
            return false;
        }
        return Block.GetSummaryNavPathType(p) != NavPathType.None;
    }

    /// <summary>
    /// Registers the node in the cache by indexer, which replaces any existing entry, so callers
    /// check GetData first as UpdateLocalNavDataAtPosition does.
    /// </summary>
    NavData CreateNavDataForPosition(GridPos pos) {
        NavData data = NavData.CreateNode();
        data.position = pos;
        navDataCache[pos] = data;
        data.LoadWorldVector();
        return data;
    }

    /// <summary>
    /// A null agent marks the node free and fires OnBecameUnoccupied; a null node is ignored.
    /// </summary>
    public void SetOccupied(NavData data, ItemConveyor occupyingAgent) {
        if (data != null) {
            data.occupyingAgent = occupyingAgent;
            data.isOccupied = null != occupyingAgent;
            if (!data.isOccupied) {
                data.OnBecameUnoccupied();
            }
        }
    }

    /// <summary>
    /// Breadth-first search where every step costs 1. It returns the number of steps to the first
    /// node meeting the condition: 0 when the start node matches, -1 when there is no start node,
    /// the start node is not walkable, or nothing is found. Example: start, then A, then B where B
    /// matches, returns 2.
    /// </summary>
    public int MinStepsToMatchingNode(NavData startNode, NavSearchCondition searchCondition) {
        // The queue and per-node search state are shared with the other searches, so both are
        // reset before anything is enqueued.
        openQueue.Clear();
        ClearAllTempSearchData();

        reusableNavResultSet.Clear();

        if (startNode == null) {
            Debug.LogError("no start node:" + searchCondition);
            return -1;
        }

        if (!searchCondition.IsValidWalkabilityResult(startNode)) {
            return -1;
        }

        if (searchCondition.MeetsRequirement(startNode)) {
            return 0;
        }

        NavData consideredNode = null;
        openQueue.Enqueue(startNode);
        do {
            consideredNode = openQueue.Dequeue();
            consideredNode.isInOpenList = false;

            for (int i = 0; i < 4; i++) {
                NavData nd = consideredNode.navNeighbors[i];
                if (nd == null) {
                    continue;
                }
                if (nd.excludeFromSearch) {
                    continue;
                }
                // A positive costFromStart marks a node already reached; with unit steps, the
                // first visit in breadth-first order is already the fewest steps.
                if (nd.costFromStart > 0) {
                    continue;
                }

                int cost = 1;

                int totalCost = consideredNode.costFromStart + cost;
                // A limit of 0 means unlimited. With maxPathCost 3, a node at step 4 is excluded
                // and never expanded.
                if (searchCondition.maxPathCost > 0) {
                    if (totalCost > searchCondition.maxPathCost) {
                        nd.excludeFromSearch = true;
                        nd.FlagForTempData();
                        continue;
                    }
                }
                // The requirement is tested before walkability, so a matching node that cannot be
                // walked still ends the search with its step count.
                if (searchCondition.MeetsRequirement(nd)) {
                    return totalCost;
                }
                if (!searchCondition.IsValidWalkabilityResult(nd)) {
                    nd.excludeFromSearch = true;
                    nd.FlagForTempData();
                    continue;
                }
                nd.costFromStart = totalCost;
                openQueue.Enqueue(nd);
                nd.isInOpenList = true;
                nd.FlagForTempData();
            }
        }
        while (openQueue.Count > 0);
        return -1;
    }

    /// <summary>
    /// Seeds the queue with the start node and runs the shared loop; ClearAllTempSearchData inside
    /// that loop leaves openQueue untouched, so the seed survives.
    /// </summary>
    public void LoadNavPositionsWithCondition(NavSearchCondition searchCondition, HashSet<GridPos> resultSet, NavData startNode) {
        openQueue.Clear();
        if (startNode == null) {
            Debug.LogError("no start node:" + searchCondition);
            return;
        }
        // first check start node
        if (!searchCondition.IsValidWalkabilityResult(startNode)) {
            // no resources from this node, exit early
            return;
        }
        openQueue.Enqueue(startNode);
        LoadNavPositionsWithCondition(searchCondition, resultSet);
    }

    /// <summary>
    /// openQueue must hold at least one node on entry, because Queue.Dequeue throws on an empty
    /// queue. Results are added to the caller's set, which is never cleared here, so repeated calls
    /// accumulate.
    /// </summary>
    public void LoadNavPositionsWithCondition(NavSearchCondition searchCondition, HashSet<GridPos> resultSet) {
        if (searchCondition.maxBlockRadius == 0
            && searchCondition.maxPathCost == 0
            && searchCondition.maxBlockDistance == 0
            && searchCondition.maxSqrRadius == 0) {
            // This is only a warning; the search still runs and is then bounded only by the
            // condition's walkability.
            Debug.LogWarning("Calling for nav group without max radius, distance, or cost!");
        }

        bool isValid = false;
        ClearAllTempSearchData();
        do {
            NavData consideredNode = openQueue.Dequeue();
            consideredNode.isInOpenList = false;
            // Every node taken from the queue that meets the condition is recorded, the seed node
            // included.
            if (searchCondition.MeetsRequirement(consideredNode)) {
                resultSet.Add(consideredNode.position);
            }
            for (int i = 0; i < 4; i++) {
                NavData nd = consideredNode.navNeighbors[i];
                if (nd == null || nd.excludeFromSearch) {
                    continue;
                }
                if (searchCondition.testWalkabilityDirection) {
                    // The neighbor index doubles as the MoveDir value, so navNeighbors must be
                    // ordered the same way as MoveDir.
                    MoveDir dir = (MoveDir)i;
                    if (!searchCondition.IsNavigableDirectionOut(consideredNode, dir)
                        || !searchCondition.IsNavigableDirectionIn(nd, dir)) {
                        continue;
                    }
                }
                int cost = 1;

                int totalCost = consideredNode.costFromStart + cost;

                isValid = searchCondition.IsValidWalkabilityResult(nd);
                // Nodes beyond the cost limit are treated like unwalkable ones. Example: with
                // maxPathCost 2, a node at step 3 is not expanded.
                if (isValid && searchCondition.maxPathCost > 0 && totalCost > searchCondition.maxPathCost) {
                    isValid = false;
                }

                if (!isValid) {
                    // Nodes that cannot be expanded are still recorded when they meet the
                    // condition, so results can include the ring just past the walkable or cost
                    // boundary.
                    if (searchCondition.MeetsRequirement(nd)) {
                        resultSet.Add(nd.position);
                    }
                    nd.excludeFromSearch = true;
                    nd.FlagForTempData();
                    continue;
                }
                if (nd.costFromStart == 0) {
                    nd.costFromStart = totalCost;
                    openQueue.Enqueue(nd);
                    nd.isInOpenList = true;
                    nd.FlagForTempData();
                } else if (searchCondition.maxPathCost != 0 && totalCost < nd.costFromStart) {
                    nd.costFromStart = totalCost;
                    if (!nd.isInOpenList) {
                        openQueue.Enqueue(nd);
                        nd.isInOpenList = true;
                        nd.FlagForTempData();
                    }
                }
            }
        }
        while (openQueue.Count > 0);
    }

    /// <summary>
    /// Resets each node recorded since the last search, skipping null entries, and empties openList
    /// and the record; openQueue is left for the callers.
    /// </summary>
    public void ClearAllTempSearchData() {
        foreach (NavData m in modifiedNavPositions) {
            if (m != null) {
                m.ClearTempSearchData();
            }
        }
        openList.Clear();
        modifiedNavPositions.Clear();
    }

    /// <summary>
    /// Unweighted flood that expands nodes in the order they were added, since it always takes
    /// openList[0]. startNode is dereferenced without a check. Returns null when the shared safety
    /// count is exceeded or the reachable area is exhausted.
    /// </summary>
    public NavData ClosestNodeMatchingCondition(NavData startNode, NavSearchCondition searchCondition) {
        ClearAllTempSearchData();

        openList.Add(startNode);

        NavData consideredNode = null;
        bool debug = false;
        do {
            safetyCount++;
            if (safetyCount > NavManager.maxPathSearch) {
                Debug.LogWarning("Exceeded safety count");
                return null;
            }
            consideredNode = openList[0];
            openList.Remove(consideredNode);
            consideredNode.isInOpenList = false;
            if (debug) {
                Debug.DrawLine(consideredNode.worldVector, consideredNode.worldVector + Vector3.up * 5, Color.cyan, 5);
            }
            if (searchCondition.MeetsRequirement(consideredNode)) {
                return consideredNode;
            }
            for (int i = 0; i < 4; i++) {
                NavData nd = consideredNode.navNeighbors[i];
                if (nd == null) {
                    continue;
                }
                // A neighbor is returned as soon as it matches, before the direction, distance and
                // walkability tests, so the result may be a node that could not be stepped into.
                if (searchCondition.MeetsRequirement(nd)) {
                    return nd;
                }
                if (!searchCondition.IsNavigableDirectionOut(consideredNode, (MoveDir)i)) {
                    continue;
                }
                if (!searchCondition.IsNavigableDirectionIn(nd, (MoveDir)i)) {
                    continue;
                }
                // Nodes too far from the start are excluded for the rest of this search, while
                // nodes failing walkability below are not, so those get retested when reached from
                // another side.
                if (searchCondition.maxBlockDistance > 0 && nd.position.BlockDistance(startNode.position) > searchCondition.maxBlockDistance) {
                    nd.excludeFromSearch = true;
                    nd.FlagForTempData();
                    continue;
                }
                if (!searchCondition.IsValidWalkabilityResult(nd)) {
                    continue;
                }

                if (nd.costFromStart > 0) {
                    continue;
                }

                if (debug) {
                    DebugDrawPartialConnection(consideredNode.DebugVector(), nd.DebugVector(), Color.magenta, 0.8f);
                }
                // Here costFromStart is only a visited mark, so every queued node gets 1
                // regardless of its distance.
                nd.costFromStart = 1;
                nd.isInOpenList = true;
                nd.FlagForTempData();
                openList.Add(nd);

            }
        }
        while (openList.Count > 0);
        return null;
    }

    /// <summary>
    /// Draws the part of the segment from start covering progress, held for 2 seconds; with
    /// progress 0.8 the line stops a fifth short of end.
    /// </summary>
    public void DebugDrawPartialConnection(Vector3 start, Vector3 end, Color color, float progress) {
        Debug.DrawLine(start, Vector3.Lerp(start, end, progress), color, 2);
    }

    /// <summary>
    /// Best-first search that always expands the open node with the lowest searchPriority, using
    /// MovementCost for step costs and LoadCostAndPriority for the estimate. It returns the nodes
    /// from the start to the first matching node, or null on no start, start equal to target, the
    /// 3000 safety count, or no path.
    /// </summary>
    public List<NavData> NavPathWithCondition(NavData startNode, NavSearchCondition searchCondition, ItemAgent agent) {
        ClearAllTempSearchData();
        if (logAgentNavigation) {
            Debug.Log("Seeking path from " + startNode + " with condition " + searchCondition);
        }

        if (startNode == null) {
            Debug.LogError("no start node:" + agent + " " + searchCondition);
            return null;
        }

        NavData endNode = searchCondition.targetNode;
        if (startNode == endNode) {
            Debug.LogError("start node is end node!");
            return null;
        }

        // don 't know if this is bestly located here, but we reset flagged nav data here
        if (null != agent) {
            HashSet<NavData> toResetOnNextSearch = agent.encounteredObstructions;
            foreach (NavData obstructionNodeData in toResetOnNextSearch) {

                obstructionNodeData.excludeFromSearch = true;
                obstructionNodeData.FlagForTempData();
            }
        }

        // This runs after the obstruction loop, so the target stays searchable even when the agent
        // recorded it as an obstruction.
        if (endNode != null) {
            endNode.excludeFromSearch = false;
        }
        // unless the search end node is flagged unwalkable, never exclude it
        if (searchCondition.MeetsRequirement(startNode)) {
            // A start node that already matches yields a one-element path holding only the start.
            List<NavData> degenList = new List<NavData>();
            degenList.Add(startNode);
            return degenList;
        }

        // Always false here, so LowestScoreNode scans from the back and, among equal priorities,
        // picks the most recently added node.
        bool isWaterAgent = false;

        bool hasPath = false;
        NavData consideredNode = null;
        NavData nd = null;
        int cost, totalCost;

        // When the start sits inside a building, the condition's overrideIsWalkablePositions is
        // refilled with the cells that building occupies, worked out from its type, the start
        // position and its facing.
        if (startNode.isBuildingObstructed) {
            Building obstructingBuilding = startNode.GetBuilding();
            if (null != obstructingBuilding) {
                if (searchCondition.overrideIsWalkablePositions != null) {
                    searchCondition.overrideIsWalkablePositions.Clear();
                }
                Building.GetOccupyingPositions(obstructingBuilding.type, startNode.position,
                    obstructingBuilding.facingDir, searchCondition.overrideIsWalkablePositions);
            }
        }

        openList.Add(startNode);
        do {
            safetyCount++;
            // Compared against the shared counter, so the limit covers everything counted since it
            // was last reset.
            if (safetyCount >= 3000) {
                return null;
            }

            consideredNode = LowestScoreNode(openList, isWaterAgent);
            // The open list is never empty here, so null means every entry has a searchPriority of
            // int.MaxValue.
            if (consideredNode == null) {
                Debug.LogError("Null node to eval in NavPathWithCondition!");
                hasPath = false;
                break;
            }

            openList.Remove(consideredNode);
            consideredNode.isInOpenList = false;

            // The goal test on expansion returns the path through the cheapest route found to this
            // node.
            if (searchCondition.MeetsRequirement(consideredNode)) {
                hasPath = true;
                break;
            }

            for (int i = 0; i < 4; i++) {
                if (detailedDebug) {
                    Debug.Log("Checking dir " + i + " from " + consideredNode);
                }

                nd = null;

                // Agents that use sub paths step to the neighboring sub node first. If there is
                // none and the agent stands on a whole tile, they move into this tile's sub node
                // for the same direction, and fall back to the whole-tile neighbor otherwise.
                if (null != agent && agent.useSubPaths) {
                    nd = consideredNode.subNodeNeighbors[i];
                    if (nd == null) {
                        // if we're starting a search from a subnode (continuing a path?) we should search the whole tile too
                        if (agent.occupiedNode != null && !agent.occupiedNode.isSubNode) {
                            if (consideredNode.subNodes != null) {
                                nd = consideredNode.subNodes[i];
                            }
                        }
                    }
                }
                if (nd == null) {
                    nd = consideredNode.navNeighbors[i];
                }

                if (nd == null) {
                    if (detailedDebug) {
                        Debug.Log(" no node found");
                    }
                    continue;
                }
                if (nd.excludeFromSearch) {
                    continue;
                }

                // A matching neighbor ends the search at once, before the direction, occupancy and
                // walkability tests, so the final step skips those tests.
                if (searchCondition.MeetsRequirement(nd)) {
                    nd.searchParent = consideredNode;
                    nd.FlagForTempData();
                    consideredNode = nd;
                    hasPath = true;
                    DebugDrawPartialConnection(consideredNode.DebugVector(), nd.position.WorldVector, Color.green, 0.75f);
                    break;
                }
                MoveDir dir = (MoveDir)i;
                if (!searchCondition.IsNavigableDirectionOut(consideredNode, dir)) {
                    if (drawNavTestLines) {
                        Debug.DrawLine(consideredNode.DebugVector(), nd.DebugVector(), Color.blue, 5);
                    }
                    continue;
                }
                if (!searchCondition.IsNavigableDirectionIn(nd, dir)) {
                    if (drawNavTestLines) {
                        DebugDrawPartialConnection(consideredNode.DebugVector(), nd.DebugVector(), Color.gray, 0.8f);
                    }
                    continue;
                }

                if (detailedDebug) {
                    Debug.Log("--Testing potential next " + nd + " in dir " + i + " " + nd.navPathType);
                }

                // Occupied nodes other than the target are skipped when the condition excludes
                // occupied nodes, or when the occupant is idle; a node held by a moving agent
                // stays usable.
                if (nd.isOccupied) {
                    if (nd != searchCondition.targetNode) {
                        if (searchCondition.excludeOccupied) {
                            if (logAgentNavigation) {
                                continue;
                            } else {
                                continue;
                            }
                        } else if(nd.occupyingAgent.moveState == MoveState.Idle && nd != searchCondition.targetNode) {
                            if (logAgentNavigation) {
                                continue;
                            } else {
                                continue;
                            }
                        }
                    }

                }

                // Anything other than Walkable excludes the node for the rest of this search.
                WalkabilityResultType walkability = searchCondition.WalkabilityResult(nd);
                if (walkability == WalkabilityResultType.Walkable) {
                    if (detailedDebug) {
                        Debug.Log("   is valid, calc cost and continue evaluating");
                    }

                    if (!nd.excludeFromSearch) {
                        cost = nd.MovementCost(agent, i);

                        totalCost = consideredNode.costFromStart + cost;
                        // First reach sets cost, estimate and parent. A later cheaper route
                        // rebuilds the priority as costFromStart plus the stored costToGoal.
                        // Example: reached at 12 with costToGoal 8 and later at 9, the priority
                        // drops to 17 and the parent switches.
                        if (nd.costFromStart == 0) {
                            nd.costFromStart = totalCost;
                            nd.LoadCostAndPriority(endNode, startNode, agent);
                            nd.searchParent = consideredNode;
                            if (useDebugText) {
                                nd.UpdateDebugText();
                            }

                            openList.Add(nd);
                            nd.isInOpenList = true;
                            nd.FlagForTempData();
                            if (drawNavTestLines) {
                                DebugDrawPartialConnection(consideredNode.worldVector + new Vector3(0, 0.5f, 0), nd.worldVector + new Vector3(0, 0.6f, 0), Color.yellow, 0.8f);
                            }
                        } else if (totalCost < nd.costFromStart) {
                            nd.costFromStart = totalCost;
                            nd.searchPriority = nd.costFromStart + nd.costToGoal;
                            nd.searchParent = consideredNode;
                            if (useDebugText) {
                                nd.UpdateDebugText();
                            }
                            // A node already expanded is put back on the open list so its cheaper
                            // cost can spread to its neighbors.
                            if (!nd.isInOpenList) {
                                openList.Add(nd);
                                nd.isInOpenList = true;
                                nd.FlagForTempData();
                            }
                            if (drawNavTestLines) {
                                DebugDrawPartialConnection(consideredNode.worldVector + new Vector3(0, 0.5f, 0), nd.worldVector + new Vector3(0, 0.6f, 0), Color.cyan, 0.8f);
                            }
                        }
                    }
                } else {
                    DebugDrawPartialConnection(consideredNode.DebugVector(), nd.position.WorldVector, Color.magenta, 0.75f);
                    nd.excludeFromSearch = true;
                    nd.FlagForTempData();
                    if (detailedDebug) {
                        Debug.Log("   is NOT valid:");
                        Debug.Log("     potentially walkable:" + nd.GetWalkabilityPotential(agent.type));
                    }
                }
            }
        }
        while (openList.Count > 0 && !hasPath);

        if (!hasPath) {
            return null;
        }
        if (consideredNode == null) {
            Debug.LogError("FINAL MATCHING NODE WAS NULL");
            return null;
        }
        // Rebuilds the route by following searchParent back to the start and inserting at the
        // front. Example: goal G with parent A and A's parent S gives [S, A, G].
        List<NavData> path = new List<NavData>();
        path.Insert(0, consideredNode);
        if (consideredNode.searchParent == null) {
            Debug.LogError("FINAL TARGET NODE DID NOT HAVE A SEARCH PARENT! PROBABLY SOURCE OF NULL PATH NODES");
        }
        do {
            if (consideredNode == null) {
                break;
            }
            consideredNode = consideredNode.searchParent;
            if (consideredNode == null) {
                Debug.LogError("INSERTING NULL NODE INTO PATH. cur length " + path.Count);
                Debug.Log("    was seeking from " + startNode + " via " + searchCondition);
                Debug.Log("    prev node, missing search parent: " + path[path.Count - 1]);

            }
            path.Insert(0, consideredNode);
            if (consideredNode == null) {
                break;
            }
        }
        while (consideredNode != startNode);
        return path;
    }

    /// <summary>
    /// Walks back from the path's end while nodes carry a resource matching seekItemType under
    /// Item.MatchesFilterCache. It returns the earliest node of that trailing run, or null when the
    /// last node does not match. Example: [a, b, c, d] where only c and d match returns c. When
    /// every node matches, the loop finishes and the last node is returned.
    /// </summary>
    public static NavData TargetResourceNodeInPath(List<NavData> path, ItemType seekItemType) {
        NavData newTarget = null;
        if (path == null || path.Count == 0) {
            return null;
        }
        for (int i = path.Count - 1; i >= 0; i--) {
            NavData obs = path[i];
            if(obs.resourceItem == ItemType.None || !Item.MatchesFilterCache(obs.resourceItem,seekItemType)) {
                return newTarget;
            }
            newTarget = obs;
        }
        if (path.Count > 0) {
            return path[path.Count - 1];
        }
        return null;
    }

    /// <summary>
    /// Linear scan for the lowest searchPriority, using a strict less-than: a front-to-back scan
    /// keeps the earliest of tied nodes and a back-to-front scan keeps the latest.
    /// </summary>
    NavData LowestScoreNode(List<NavData> testList, bool searchFromStart) {
        int lowestScore = int.MaxValue;
        NavData consideredNode = null;
        if (searchFromStart) {
            for (int j = 0; j < testList.Count; j++) {
                NavData n = testList[j];
                if (n.searchPriority < lowestScore) {
                    lowestScore = n.searchPriority;
                    consideredNode = n;
                }
            }
        } else {
            for (int j = testList.Count - 1; j >= 0; j--) {
                NavData n = testList[j];
                if (n.searchPriority < lowestScore) {
                    lowestScore = n.searchPriority;
                    consideredNode = n;
                }
            }
        }
        return consideredNode;
    }

    /// <summary>
    /// Builds a fresh condition on every call, so the shared conditions are untouched. agent and
    /// startNode must both be non-null. Returns the start node when it is already a safe idle spot,
    /// otherwise the last node of a path to one, or null.
    /// </summary>
    public NavData ClosestIdleNode(ItemAgent agent, NavData startNode) {
        NavSearchCondition idleNodeCondition = new NavSearchCondition();
        idleNodeCondition.idleSpaceFlag = true;
        idleNodeCondition.agentWalkabilityFilter = agent.type;
        idleNodeCondition.origin = startNode.position;
        if (startNode.IsSafeIdleNode()) {
            return startNode;
        }
        List<NavData> p = NavPathWithCondition(startNode, idleNodeCondition, agent);
        if (p != null && p.Count > 0) {
            return p[p.Count - 1];
        }
        return null;
    }

    /// <summary>
    /// Only a null list prints "Empty"; an empty list prints "Count:0;", and two nodes print
    /// "Count:2;" followed by each position and a trailing comma.
    /// </summary>
    public static string PrintedNavList(List<NavData> list) {
        if (list == null) {
            return "Empty";
        }
        StringBuilder sb = new StringBuilder();
        sb.Append("Count:" + list.Count + ";");
        foreach (NavData nd in list) {
            sb.Append(nd.position.ToString());
            sb.Append(",");
        }
        return sb.ToString();
    }

    /// <summary>
    /// Created in Awake and cleared at the start of MinStepsToMatchingNode.
    /// </summary>
    HashSet<NavData> reusableNavResultSet;

    /// <summary>
    /// Splits the step between two nodes at the midpoint. Up to 0.5 the height runs from the last
    /// node's center to its edge in moveDir; past 0.5 it runs from the next node's opposite edge to
    /// its center. Example: progress 0.75 maps through InverseLerp to 0.5, halfway between that
    /// edge and the center.
    /// </summary>
    public static float NavHeightForProgress(NavData lastPathNode, NavData nextPathNode, float progressToNextNodePosition, MoveDir moveDir) {

        if (progressToNextNodePosition <= 0.5f) {
            return Mathf.Lerp(
                lastPathNode.pathNavCenter,
                lastPathNode.globalNavEdges[(int)moveDir],
                progressToNextNodePosition * 2);
        }
        // At exactly 0.5 the last node's edge is used; just above 0.5 the next node's edge takes
        // over, so the height jumps there when the two edges differ.
        float localizedProgress = Mathf.InverseLerp(0.5f, 1, progressToNextNodePosition);
        return Mathf.Lerp(
            nextPathNode.globalNavEdges[(int)GridData.InverseMove(moveDir)],
            nextPathNode.pathNavCenter,
            localizedProgress);
    }
}
