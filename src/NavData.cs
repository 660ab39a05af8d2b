/*
 * Represents one navigation node of the block grid. CalcLocalBlockAttributes caches the block's
 * structures, path type, modifier, resource and edge heights. CalcMatchingNeighbors reads those
 * heights to link the node to grid neighbors. CheckSubNodeState adds or removes four quadrant sub
 * nodes and a crossover alt node that share the parent's position and block. The search stores its
 * per-search costs on each node, registers touched nodes through FlagForTempData and resets them
 * with ClearTempSearchData. Nodes also check walkability per agent type, supply search heuristics,
 * serialize as position strings with a sub node or alt suffix, relay agent entry and exit to
 * sensors, and draw debug lines, text and markers.
 */
using System.Collections.Generic;
using UnityEngine;

/* Simple container for each nav node in the world.
* Provides access to node's neighbors, eligible path types and cached details about agents includeded
* in its path.
*/

public class NavData
{
    public static int subNodeMax = 4;

    public delegate void NodeEventDelegate(NodeEvent nodeEvent);

    public delegate void NodeChangeDelegate();

    public delegate void NodeDestroyDelegate();

    /// <summary>
    /// Set by CalcLocalBlockAttributes when the block has an obstructing building. Any typed
    /// walkability query then fails with BuildingObstructed before every other check.
    /// </summary>
    public bool isBuildingObstructed;
    public bool isOccupied;
    /// <summary>
    /// Set when sub nodes should be removed but are still occupied. While set,
    /// GetWalkabilityPotential ignores an Unwalkable path type. OnAgentLeft clears it and queues a
    /// metadata recalculation once the node and its sub and alt nodes are empty.
    /// </summary>
    public bool isQueuedForReAssess;
    /// <summary>
    /// The agent standing on this node. CalcLocalBlockAttributes removes and refunds it when the
    /// new path type no longer suits its type.
    /// </summary>
    public ItemConveyor occupyingAgent;
    public GridPos position;
    /// <summary>
    /// Indexed by the array index of CalcMatchingNeighbors, with length GameManager.maxPipeDirs.
    /// Entries 0 to 3 are read as the horizontal directions, and MovingDirFrom reads entries 4 and
    /// 5 as up and down.
    /// </summary>
    public NavData[] navNeighbors;
    /// <summary>
    /// Same indexing as navNeighbors, but it holds only neighbors with the same path type in a
    /// compatible direction. numMatchingNeighbors counts its non-null entries.
    /// </summary>
    public NavData[] matchingPathNeighbors;
    /// <summary>
    /// Four links to quadrant sub nodes, filled by CalcMatchingNeighbors. On a main node they point
    /// into adjacent nodes' quadrants; on a sub node they point to sibling quadrants or to adjacent
    /// quadrants.
    /// </summary>
    public NavData[] subNodeNeighbors;
    /// <summary>
    /// Either null or four quadrant nodes created by CheckSubNodeState. Each shares this node's
    /// position and parentBlock.
    /// </summary>
    public NavData[] subNodes;
    /// <summary>
    /// Crossover node on the same position. Alt nodes refuse directions 0 and 2, and a main node
    /// that has an alt node refuses 1 and 3, so the pair splits the four horizontal directions
    /// between them.
    /// </summary>
    public NavData altNode;
    public NavPathType navPathType;
    public NavModifier navModifier;
    public GroundFillState pathFillState;
    public GroundFillData
        supportFillData; // Fill state for pos.DOWN, used as suppuort for structures

    public ItemType resourceItem;
    public OffsetType navOffset;
    public Structure cachedStructure;
    public AgentPath cachedPathStructure;
    public Structure cachedOverlayStructure;
    public Structure cachedNavStructure;
    public Building cachedBuilding;
    public Building cachedObstructingBuilding;
    public ItemSource cachedItemSource;
    public List<SensorStructure> sensors;

    public float[] globalFoundationEdges; // Global height of four corners
    // MoveDir.Right, MoveDir.Forward, MoveDir.Left, MoveDir.Back
    public float[] globalNavEdges; // Global height of four edges
    public float[] globalNavCorners; // Difference in height between edge and one corner
    /// <summary>
    /// One flag per horizontal direction. It is true only on ocean path types where the support
    /// fill's lowest corner on that side is at or below sea level.
    /// </summary>
    public bool[] waterNavigability;

    /// <summary>
    /// Each edge height minus pathNavCenter, filled by CalcPathSlopes.
    /// </summary>
    public float[] pathSlopes;
    /// <summary>
    /// Midpoint between the highest and lowest edge heights, set by CalcPathSlopes.
    /// </summary>
    public float pathNavCenter;

    /// <summary>
    /// MoveDir.None means two-way. Any other value makes isFixedOneWay true, limits exits to this
    /// direction and blocks entry that moves opposite to it.
    /// </summary>
    public MoveDir specifiedOneWayDirection;

    /// <summary>
    /// Prevents this node from being added twice to NavManager.modifiedNavPositions before search
    /// data is reset.
    /// </summary>
    public bool flagForTempDataClear;
    public bool excludeFromSearch;
    public bool isInOpenList;
    public bool isVisible;

    // A* temporary data
    public int costFromStart;
    public int costToGoal;

    /// <summary>
    /// costFromStart plus costToGoal, written by LoadCostAndPriority.
    /// </summary>
    public int searchPriority;
    public NavData searchParent;

    public TextMesh debugMesh;
    public NavDebug debugNode;

    public NavData parentNode;
    /// <summary>
    /// Quadrant 0 to 3. OffsetForSubNodeIndex maps 0 to (+x,+z), 1 to (+x,-z), 2 to (-x,-z) and 3
    /// to (-x,+z), each a quarter block from the center.
    /// </summary>
    public int subNodeIndex;
    public int numMatchingNeighbors;
    public Block parentBlock;
    /// <summary>
    /// Subscribers get BecameUnoccupied through OnBecameUnoccupied. nodeChangeDelegate fires at the
    /// end of each CalcLocalBlockAttributes.
    /// </summary>
    public NodeEventDelegate nodeEventDelegate;
    public NodeDestroyDelegate nodeDestroyDelegate;
    public NodeChangeDelegate nodeChangeDelegate;
    public bool isSubNode;
    public bool isAltNode;

    /// <summary>
    /// Set by CalcMatchingNeighbors from the path structure for mana pipes and conveyor belts, and
    /// MoveDir.None for every other node.
    /// </summary>
    public MoveDir onlyViableNextMoveDir;
    /// <summary>
    /// World position of the node. Sub nodes and alt nodes derive it from parentNode.worldVector in
    /// LoadWorldVector.
    /// </summary>
    public Vector3 worldVector;

    public bool isFixedOneWay
    {
        get { return specifiedOneWayDirection != MoveDir.None; }
    }

    /// <summary>
    /// Nodes must be built through this factory. Init allocates every neighbor and height array,
    /// and the other methods index those arrays without null checks.
    /// </summary>
    public static NavData CreateNode()
    {
        NavData navData = new NavData();
        navData.Init();
        return navData;
    }

    private void Init()
    {
        // Common neighbors
        int numDirs = GameManager.maxPipeDirs;
        // Neighbor arrays cover every pipe direction, vertical ones included. The height arrays
        // and subNodeNeighbors cover only the four horizontal directions.
        navNeighbors = new NavData[numDirs];
        matchingPathNeighbors = new NavData[numDirs];
        subNodeNeighbors = new NavData[4];

        globalFoundationEdges = new float[4];
        waterNavigability = new bool[4];
        globalNavEdges = new float[4];
        globalNavCorners = new float[4];

        pathSlopes = new float[4];

        numMatchingNeighbors = 0;
        specifiedOneWayDirection = MoveDir.None;
    }

    /// <summary>
    /// Registers this node once with NavManager's list of modified nodes so its search data can be
    /// reset later. ClearTempSearchData clears the flag, so the node can register again in the next
    /// search.
    /// </summary>
    public void FlagForTempData()
    {
        if (flagForTempDataClear)
        {
            return;
        }

        NavManager.Instance.modifiedNavPositions.Add(this);
        flagForTempDataClear = true;
    }

    /// <summary>
    /// Resets the A* fields and debug data, then recurses into the four sub nodes of a main node
    /// and into the alt node. Resetting the main node is therefore enough for its whole node tree.
    /// </summary>
    public void ClearTempSearchData()
    {
        excludeFromSearch = false;
        isInOpenList = false;
        costFromStart = 0;
        costToGoal = 0;

        searchPriority = 0;
        searchParent = null;

        flagForTempDataClear = false;
        if (null != debugNode)
        {
            debugNode.assessments.Clear();
        }

        if (NavManager.Instance.useDebugText)
        {
            ClearDebugText();
        }

        // Sub nodes never own sub nodes, so only main nodes recurse here.
        if (!isSubNode)
        {
            if (subNodes != null && subNodes != null)
            {
                subNodes[0].ClearTempSearchData();
                subNodes[1].ClearTempSearchData();
                subNodes[2].ClearTempSearchData();
                subNodes[3].ClearTempSearchData();
            }
        }

        if (altNode != null)
        {
            altNode.ClearTempSearchData();
        }
    }

    /// <summary>
    /// For each of the four horizontal neighbors of a main node, draws a short green stub toward
    /// the direction MovingDirFrom resolves. If no direction can be resolved, it draws a tall red
    /// line upward instead. Sub nodes draw nothing.
    /// </summary>
    public void UpdateDebugLines()
    {
        Color color;
        if (isOccupied)
        {
            color = Color.yellow;
        }
        else if (resourceItem == ItemType.Water)
        {
            color = Color.cyan;
        }
        else if (isBuildingObstructed)
        {
            color = Color.red;
        }
        else
        {
            color = Color.green;
        }

        Vector3 centerVector = DebugVector();

        for (int i = 0; i < 4; i++)
        {
            if (!isSubNode)
            {
                NavData neighbor = navNeighbors[i];
                if (neighbor != null)
                {
                    MoveDir movingDirFromThisToNeighbor = neighbor.MovingDirFrom(this);
                    if (movingDirFromThisToNeighbor != MoveDir.None)
                    {
                        Debug.DrawLine(centerVector,
                            centerVector +
                            GridPos.VectorForBlockDir(movingDirFromThisToNeighbor) * 0.4f, Color.green);
                    }
                    else
                    {
                        Debug.DrawLine(centerVector, centerVector + new Vector3(0, 5f, 0),
                            Color.red);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates a TextMesh on first use, then shows costFromStart-costToGoal, for example 12-7. It
    /// also appends the same text to the debug node's assessment history.
    /// </summary>
    public void UpdateDebugText()
    {
        if (null == debugMesh)
        {
            GameObject go = new GameObject();
            go.transform.position = worldVector;
            float yHeight = 0.3f;
            if (isSubNode)
            {
                // Stacks sub node labels above the main label. For example, index 2 gives 0.4 +
                // 0.2 = 0.6.
                yHeight = 0.4f + 0.1f * subNodeIndex;
            }
            go.transform.localPosition = new Vector3(0, yHeight, 0);
            go.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));

            debugMesh = go.AddComponent<TextMesh>();
            debugMesh.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            debugMesh.fontSize = 20;
            debugMesh.alignment = TextAlignment.Center;
            debugMesh.anchor = TextAnchor.MiddleCenter;
            debugMesh.color = Color.black;
        }
        debugMesh.text = costFromStart + "-" + costToGoal;

        if (null != debugNode)
        {
            debugNode.assessments.Add(costFromStart + "-" + costToGoal);
        }
    }

    public void ClearDebugText()
    {
        if (null != debugMesh)
        {
            debugMesh.text = string.Empty;
        }
    }

    private void Clear()
    {
        navPathType = NavPathType.None;
        navModifier = NavModifier.None;
        navOffset = OffsetType.None;

        for (int i = 0; i < 4; i++)
        {
            globalFoundationEdges[i] = 0;
            globalNavEdges[i] = 0;
            globalNavCorners[i] = 0;

            navNeighbors[i] = null;
            matchingPathNeighbors[i] = null;

            pathSlopes[i] = 0;
            subNodeNeighbors[i] = null;
        }

        numMatchingNeighbors = 0;
        pathNavCenter = 0;
        specifiedOneWayDirection = MoveDir.None;
    }

    /// <summary>
    /// Returns the neighbor behind the given movement direction. It returns null when there is none
    /// or when that neighbor is not potentially walkable for agentFilter. ItemType.None accepts any
    /// existing neighbor.
    /// </summary>
    public NavData ReverseNode(MoveDir forwardMoveDir, ItemType agentFilter)
    {
        MoveDir backMoveDir = GridData.InverseMove(forwardMoveDir);
        NavData reverseNode = GetNeighbor(backMoveDir);
        if (null != reverseNode && reverseNode.IsPotentiallyWalkable(agentFilter))
        {
            return reverseNode;
        }

        return null;
    }

    /// <summary>
    /// Indexes navNeighbors directly by the MoveDir value, so MoveDir values must line up with the
    /// array layout.
    /// </summary>
    public NavData GetNeighbor(MoveDir moveDir)
    {
        return navNeighbors[(int) moveDir];
    }

    /// <summary>
    /// Recomputes the alt node and each sub node from the block. Call it after this node's own
    /// CalcLocalBlockAttributes, because sub node edges are sampled from the parent's
    /// globalNavCorners.
    /// </summary>
    public void CalcLocalSubNodeAttributes()
    {
        if (altNode != null)
        {
            altNode.CalcLocalBlockAttributes();
        }

        if (subNodes == null)
        {
            return;
        }

        for (int i = 0; i < subNodes.Length; i++)
        {
            subNodes[i].CalcLocalBlockAttributes();
        }
    }

    /** Computes navigation modifier for node
     */
    public NavModifier CurrentNavModifier()
    {
        // Special cases for nodes at block having different behavior than block content

        // Path blocks can be submerged, and still land paths are blocked. Ramps will not have contentType Pipe, and will fall through.
        // Hack, but might not even be exclusive to pipes
        bool isValidPipePath = parentBlock != null && parentBlock.IsPipePath();
        // Pipe paths skip the water and overhead tests entirely and fall through to the block's
        // own modifier.
        if (!isValidPipePath)
        {
            // Any non-pipe node below sea level counts as water blocked, whether or not its block
            // holds water.
            if (position.y < BlockManager.seaLevel)
            {
                return NavModifier.WaterBlocked;
            }

            if (parentBlock != null && null != parentBlock.waterColumn)
            {
                return NavModifier.WaterBlocked;
            }

            // A structure above that is not center navigable, or any path structure above, leaves
            // no headroom.
            Block upBlock = BlockManager.Instance.GetBlock(position.Up);
            if (upBlock != null)
            {
                if (upBlock.structure != null && !Structure.IsCenterNavigable(upBlock.structure.type))
                {
                    return NavModifier.OverheadBlocked;
                }

                if (null != upBlock.pathStructure)
                {
                    return NavModifier.OverheadBlocked;
                }
            }
        }

        // Nodes without a block report NavModifier.None.
        if (parentBlock != null)
        {
            return parentBlock.CurrentNavModifier();
        }

        return NavModifier.None;
    }

    /// <summary>
    /// Rebuilds every cached block reference and derived value from the block at position, then
    /// notifies nodeChangeDelegate. The steps run in dependency order: navOffset before
    /// LoadWorldVector, CalcFoundations (which fills supportFillData) before CalcWaterNavigability,
    /// and CalcNavEdges before CalcPathSlopes.
    /// </summary>
    public void CalcLocalBlockAttributes()
    {
        parentBlock = BlockManager.Instance.GetBlock(position);

        Block block = parentBlock;

        // Caches are cleared first, so a block that lost a structure or building leaves no stale
        // reference behind.
        isBuildingObstructed = false;
        cachedStructure = null;
        cachedPathStructure = null;
        cachedOverlayStructure = null;
        cachedNavStructure = null;
        cachedBuilding = null;
        cachedObstructingBuilding = null;
        cachedItemSource = null;

        if (block != null)
        {
            isBuildingObstructed = null != block.obstructingBuilding;
            cachedNavStructure = block.GetNavStructure();

            if (null != block.structure)
            {
                cachedStructure = block.structure;
            }

            if (null != block.pathStructure)
            {
                // Only path structures that are an AgentPath are cached. Any other kind leaves
                // cachedPathStructure null.
                if (block.pathStructure is AgentPath)
                {
                    cachedPathStructure = (AgentPath) block.pathStructure;
                }
            }

            if (null != block.overlayStructure)
            {
                cachedOverlayStructure = block.overlayStructure;
            }

            if (null != block.building)
            {
                cachedBuilding = block.building;
            }

            if (null != block.obstructingBuilding)
            {
                cachedObstructingBuilding = block.obstructingBuilding;
            }

            if (null != block.itemSource)
            {
                cachedItemSource = block.itemSource;
            }

            // The block's one-way value is cast straight to MoveDir.
            specifiedOneWayDirection = (MoveDir) block.CalcSpecifiedOneWayDirection();
        }
        else
        {
            specifiedOneWayDirection = MoveDir.None;
        }

        navModifier = CurrentNavModifier();
        navPathType = Block.GetSummaryNavPathType(position);

        // An occupant whose type cannot travel the new path type is removed and refunded. For
        // example, a worker left on a tile rebuilt as a conveyor belt fails
        // IsNavigationCompatible.
        if (null != occupyingAgent && !IsNavigationCompatible(occupyingAgent.type, navPathType))
        {
            occupyingAgent.RemoveAndRefund();
        }

        // A grown item source, or one harvestable when empty, takes priority over water. Otherwise
        // water-blocked and ocean nodes report water as their resource.
        if (block != null && null != block.itemSource && (block.itemSource.IsGrown() || block.itemSource.isHarvestableWhenEmpty))
        {
            resourceItem = block.itemSource.item;
        }
        else if (navModifier == NavModifier.WaterBlocked || navPathType == NavPathType.OceanShore ||
                 navPathType == NavPathType.OceanSurface)
        {
            resourceItem = ItemType.Water;
        }
        else
        {
            resourceItem = ItemType.None;
        }


        // Offset priority: the structure's own nav offset first, then water alignment for ocean
        // types, then terrain averaging, else none.
        if (null != cachedStructure)
        {
            navOffset = Structure.GetNavOffset(cachedStructure.type);
        }
        else if (navPathType == NavPathType.OceanShore || navPathType == NavPathType.OceanSurface)
        {
            navOffset = OffsetType.WaterAligned;
        }
        else if (IsTerrain())
        {
            navOffset = OffsetType.TerrainAverage;
        }
        else
        {
            navOffset = OffsetType.None;
        }

        LoadWorldVector();
        CalcFoundations();
        CalcNavEdges();
        CalcPathSlopes();
        CalcWaterNavigability();

        nodeChangeDelegate?.Invoke();
    }

    /// <summary>
    /// Works one level deep: it clears this node, its alt node and its direct sub nodes.
    /// </summary>
    public void ClearOccupyingAgentsRecursive()
    {
        occupyingAgent?.RemoveAndRefund();
        altNode?.occupyingAgent?.RemoveAndRefund();
        if (subNodes != null)
        {
            foreach (NavData navData in subNodes)
            {
                navData.occupyingAgent?.RemoveAndRefund();
            }
        }
    }

    /// <summary>
    /// Bilinearly interpolates globalNavCorners over local coordinates from -0.5 to 0.5. Along x it
    /// blends corner 3 to corner 0 on the high-z side and corner 2 to corner 1 on the low-z side.
    /// Example: x = z = 0.25 gives both factors 0.75, so the result lies 75% of the way from the
    /// low-z blend to the high-z blend. InverseLerp clamps values outside the range.
    /// </summary>
    public float HeightForLocalCoordinate(float x, float z)
    {
        float xLerp = Mathf.InverseLerp(-0.5f, 0.5f, x);
        float zLerp = Mathf.InverseLerp(-0.5f, 0.5f, z);

        float topLerp = Mathf.Lerp(globalNavCorners[3], globalNavCorners[0], xLerp);
        float bottomLerp = Mathf.Lerp(globalNavCorners[2], globalNavCorners[1], xLerp);

        return Mathf.Lerp(bottomLerp, topLerp, zLerp);
    }

    /// <summary>
    /// Main nodes only. Caches the fill state at this position and the fill data below it, then
    /// clamps each terrain edge height into the block's own span, from y * blockHeight up to that
    /// plus GridPos.CornerMax. An edge below the block floor is stored as the floor height. When
    /// the terrain column is missing, the fill data is still cached but the foundation edges keep
    /// their old values.
    /// </summary>
    public void CalcFoundations()
    {
        if (isSubNode)
        {
            return;
        }

        pathFillState = BlockManager.Instance.CombinedFillDataForPos(position).fillState;
        supportFillData = BlockManager.Instance.CombinedFillDataForPos(position.Down);

        TerrainColumn column = BlockManager.Instance.GetTerrain(position);
        if (column == null)
        {
            Debug.LogError("Null terrain column at " + position);
            return;
        }

        for (int i = 0; i < 4; i++)
        {
            float edgeHeight = column.GlobalEdgeHeight(i);
            float globalLogicHeight = position.y * GridPos.blockHeight;

            globalFoundationEdges[i] = Mathf.Clamp(edgeHeight, globalLogicHeight,
                globalLogicHeight + GridPos.CornerMax);
        }
    }

    /// <summary>
    /// Main nodes take each edge and corner from the terrain, structure or pipe rules. A sub node
    /// sets all four edges to the parent's interpolated height at its quadrant center and its
    /// corners to zero, so its later CalcPathSlopes gives center equal to that height and slopes of
    /// zero.
    /// </summary>
    public void CalcNavEdges()
    {
        TerrainColumn column = BlockManager.Instance.GetTerrain(position);
        for (int i = 0; i < 4; i++)
        {
            if (isSubNode)
            {
                Vector3 offset = OffsetForSubNodeIndex(subNodeIndex);
                globalNavEdges[i] = parentNode.HeightForLocalCoordinate(offset.x, offset.z);
                globalNavCorners[i] = 0;
            }
            else
            {
                globalNavEdges[i] = GlobalNavEdgeForDir(i, column);

                globalNavCorners[i] = GlobalNavCornerForDir(i, column);
            }
        }
    }

    /// <summary>
    /// Only ocean surface and shore nodes can be water navigable. Each direction is open when the
    /// lowest support corner on that side is at or below sea level. A missing terrain column leaves
    /// the flags unchanged.
    /// </summary>
    public void CalcWaterNavigability()
    {
        TerrainColumn column = BlockManager.Instance.GetTerrain(position);
        if (column == null)
        {
            return;
        }

        for (int i = 0; i < 4; i++)
        {
            if (navPathType == NavPathType.OceanSurface || navPathType == NavPathType.OceanShore)
            {
                waterNavigability[i] = supportFillData.MinCornerInDirection(i) <= BlockManager.seaLevel;
            }
            else
            {
                waterNavigability[i] = false;
            }
        }
    }

    /// <summary>
    /// Pipe paths use GridPos.logicHeight whatever the terrain. With a structure, the higher of its
    /// edge (plus its world height) and the terrain edge wins. Otherwise the result is max(terrain
    /// edge, y * blockHeight). A missing column returns 0.
    /// </summary>
    private float GlobalNavEdgeForDir(int testDir, TerrainColumn c)
    {
        if (IsPipePath())
        {
            return GridPos.logicHeight;
        }

        if (c == null)
        {
            Debug.LogError("Null terrain column at " + position);
            return 0;
        }

        float normalEdge = c.GlobalEdgeHeight(testDir);
        Structure structure = GetStructure();

        if (null != structure)
        {
            return Mathf.Max(structure.NavEdgeHeightForWorldDir(testDir) + structure.worldHeight, normalEdge);
        }

        float globalNavHeight = position.y * GridPos.blockHeight;

        if (normalEdge >= position.y * GridPos.blockHeight)
        {
            return normalEdge;
        }

        return globalNavHeight;
    }

    /// <summary>
    /// Delegates to the cached path structure. Nodes without one return MoveDir.None.
    /// </summary>
    public MoveDir DefaultMoveDir()
    {
        if (null != cachedPathStructure)
        {
            return cachedPathStructure.DefaultMoveDir(this);
        }

        return MoveDir.None;
    }

    /// <summary>
    /// Same rules as GlobalNavEdgeForDir, but using terrain corners and asking the structure for
    /// direction testDir + 4.
    /// </summary>
    private float GlobalNavCornerForDir(int testDir, TerrainColumn c)
    {
        if (IsPipePath())
        {
            return GridPos.logicHeight;
        }

        if (c == null)
        {
            Debug.LogError("Null terrain column at " + position);
            return 0;
        }

        float normalEdge = c.GetGlobalCorner(testDir);

        Structure structure = GetStructure();

        if (null != structure)
        {
            return Mathf.Max(structure.NavEdgeHeightForWorldDir(testDir + 4) + structure.worldHeight, normalEdge);
        }

        float globalNavHeight = position.y * GridPos.blockHeight;

        if (normalEdge >= position.y * GridPos.blockHeight)
        {
            return normalEdge;
        }

        return globalNavHeight;
    }

    // Calc sub nodes creates extra node sub-divisions, such as railroad quadrants,
    // which are used to generate special, sub-pathing behavior for agents in that 
    // node.
    public void CheckSubNodeState()
    {
        // Set up sub nodes
        if (ShouldHaveSubNodes())
        {
            // Sub nodes are created only once. After creation, agents that have this node in a
            // valid path recalculate.
            if (subNodes == null)
            {
                int numSubNodes = 4;
                subNodes = new NavData[numSubNodes];
                for (int i = 0; i < numSubNodes; i++)
                {
                    CreateSubNode(i);
                }
                QueuePathRecalcIfInAgentPath();
            }
        }
        // Sub nodes present where they should not be
        else if (subNodes != null && subNodes.Length > 0)
        {
            // First, check if they're occupied
            if (IsOccupiedRecursive())
            {
                // If they are, check which agents have been assigned here
                QueueForReAssess();
                // Occupied sub nodes cannot be destroyed yet, so the node is flagged for
                // reassessment and the method returns. This early return also skips the alt node
                // update below until a later call.
                return;
            }
            else
            {
                // Otherwise, if they're unoccupied, destroy extras
                for (int i = 0; i < subNodes.Length; i++)
                {
                    NavData subNode = subNodes[i];
                    if (null != subNode)
                    {
                        // Dependent data is removed first, so movers are refunded and paths
                        // recalculated before the sub node is dropped.
                        subNode.RemoveDependentData();
                        DestroyNode(subNode);
                    }
                }

                subNodes = null;
            }
        }

        // Alt node lifecycle: it is created when ShouldHaveAltNode holds, and an agent already
        // here may reposition onto it; otherwise an existing alt node is torn down.
        if (ShouldHaveAltNode())
        {
            if (altNode == null)
            {
                CreateAltNode();
                QueuePathRecalcIfInAgentPath();

                if (null != occupyingAgent)
                {
                    occupyingAgent.TestRepositionToNewAltNode();
                }
            }
        }
        else if (altNode != null)
        {
            altNode.RemoveDependentData();
            DestroyNode(altNode);
            altNode = null;
        }
    }

    /// <summary>
    /// Removes conveyor and mana pipe movers, asks agents routed through this node to recalculate,
    /// and destroys the debug marker object.
    /// </summary>
    public void RemoveDependentData()
    {
        ClearAutoMovers();
        QueuePathRecalcIfInAgentPath();

        if (null != debugNode)
        {
            Object.Destroy(debugNode.gameObject);
            debugNode = null;
        }
    }

    /// <summary>
    /// Checks this node, each direct sub node and the alt node.
    /// </summary>
    public bool IsOccupiedRecursive()
    {
        if (isOccupied)
        {
            return true;
        }
        
        if (subNodes != null)
        {
            for (int i = 0; i < subNodes.Length; i++)
            {
                if (subNodes[i].isOccupied)
                {
                    return true;
                }
            }
        }

        if (altNode != null && altNode.isOccupied)
        {
            return true;
        }

        return false;
    }

    public void QueueForReAssess()
    {
        isQueuedForReAssess = true;
    }

    /// <summary>
    /// Only PhysicalItemMover and ManaPipeItem agents on this node or its alt node are removed.
    /// Workers and vehicles stay, and sub node occupants are not checked here.
    /// </summary>
    public void ClearAutoMovers()
    {
        ItemConveyor agent1 = occupyingAgent;
        if (null != agent1)
        {
            if (agent1.type == ItemType.PhysicalItemMover || agent1.type == ItemType.ManaPipeItem)
            {
                agent1.RemoveAndRefund();
            }
        }

        if (altNode != null && null != altNode.occupyingAgent)
        {
            ItemConveyor agent2 = altNode.occupyingAgent;
            if (null != agent2)
            {
                if (agent2.type == ItemType.PhysicalItemMover || agent2.type == ItemType.ManaPipeItem)
                {
                    agent2.RemoveAndRefund();
                }
            }
        }
    }

    /// <summary>
    /// True only for a main node at or above GridPos.minOverlayLayer whose path structure is a
    /// crossover PipePath and whose overlay is not a PipeItemTransmitter.
    /// </summary>
    public bool ShouldHaveAltNode()
    {
        if (!isAltNode)
        {
            if (position.y >= GridPos.minOverlayLayer)
            {
                if (cachedPathStructure is PipePath pipePath)
                {
                    if (cachedOverlayStructure is PipeItemTransmitter)
                    {
                        return false;
                    }

                    return pipePath.isCrossover;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Foot paths and roads on main nodes get four quadrant sub nodes. Sub nodes never nest.
    /// </summary>
    public bool ShouldHaveSubNodes()
    {
        return !isSubNode && (navPathType == NavPathType.FootPath || navPathType == NavPathType.Road);
    }

    /// <summary>
    /// Maps a quadrant to the sibling it exits into: 0 to 3, 1 to 0, 2 to 1, 3 to 2.
    /// </summary>
    public int InternalSubNodeOutlet(int subNodeIndex)
    {
        if (subNodeIndex == 0)
        {
            return 3;
        }
        else
        {
            return subNodeIndex - 1;
        }
    }

    /// <summary>
    /// Maps direction index i to the quadrant used on the neighbor in that direction: 0 to 1, 1 to
    /// 2, 2 to 3, 3 to 0.
    /// </summary>
    public int ExternalSubNodeInlet(int subNodeIndex)
    {
        if (subNodeIndex == 3)
        {
            return 0;
        }
        else
        {
            return subNodeIndex + 1;
        }
    }

    // Two pipes should connect unless one flows into the other
    // The rule we will follow is that pipes want to exit at the same height they
    // enter the node. When two pipes match, nothing is done in the final CalcSlopes call.
    // If they do not match, a mesh is created to connect them so the item tansfer conveyor
    // seems to plausibly connect them.

    // Tests to see if node-egde combination is compatible.
    // Some paths do not really have the concept of "match average height" 
    // so removing a height test for connections lets us jump over that.
    // Given that the nodes only test matching paths, ramps will connect naturally
    // by striking out this restriction.
    public bool IsCompatiblePathDir(int worldDir)
    {
        // Foot paths and roads accept only the four horizontal directions, and mana pipes accept
        // any. Other types reject indices past the four edges. On partial or steep ramps they also
        // reject a direction whose edge equals the opposite edge, so edges 1.0 and 1.0 across a
        // ramp fail while 1.0 and 1.5 pass.
        switch (navPathType)
        {
            case NavPathType.FootPath:
            case NavPathType.Road:
                return worldDir < 4;

            case NavPathType.ManaPipe:
                return true;

            default:
                if (worldDir < globalNavEdges.Length)
                {
                    if (pathFillState == GroundFillState.PartialRamp || pathFillState == GroundFillState.SteepRamp)
                    {
                        if (globalNavEdges[worldDir] == globalNavEdges[GridData.Inverse(worldDir)])
                        {
                            return false;
                        }
                    }

                    return true;
                }

                return false;
        }
    }

    /// <summary>
    /// Recomputes the modifier and every neighbor link. Each direction resolves through
    /// CalcAgentPathNeighbor, and a matching link needs the same path type plus
    /// IsCompatiblePathDir. The alt node then relinks itself, the four sub nodes are wired to each
    /// other and to adjacent nodes or quadrants, and onlyViableNextMoveDir is refreshed. It reads
    /// globalNavEdges computed earlier by CalcLocalBlockAttributes.
    /// </summary>
    public void CalcMatchingNeighbors()
    {
        navModifier = CurrentNavModifier();

        numMatchingNeighbors = 0;
        for (int i = 0; i < navNeighbors.Length; i++)
        {
            // The array index and the world direction can differ. The world direction from
            // faceDirections drives the lookup, while i indexes the arrays.
            int worldDir = GridData.faceDirections[i];
            NavData neighbor = CalcAgentPathNeighbor(worldDir);

            navNeighbors[i] = neighbor;

            if (neighbor != null && neighbor.navPathType == navPathType && IsCompatiblePathDir(worldDir))
            {
                matchingPathNeighbors[i] = neighbor;
                numMatchingNeighbors++;
            }
            else
            {
                matchingPathNeighbors[i] = null;
            }

            // Nodes only have subNode neighbors in the four primary world directions
            if (worldDir < 4)
            {
                // A node without its own sub nodes links directly to the facing quadrant of a
                // neighbor that has them.
                if (subNodes == null && neighbor != null && neighbor.subNodes != null)
                {
                    // If there's one on the other side, we're directly adjacent
                    // to that sub node
                    subNodeNeighbors[i] = neighbor.subNodes[ExternalSubNodeInlet(i)];
                }
                else
                {
                    subNodeNeighbors[i] = null;
                }
            }
        }

        if (altNode != null)
        {
            altNode.CalcMatchingNeighbors();
        }

        // set up internal sub links
        bool allowSubNeighbors = true;
        if (subNodes != null)
        {
            for (int i = 0; i < subNodes.Length; i++)
            {
                NavData subNode = subNodes[i];
                if (subNode != null)
                {
                    // Internal ring: quadrant i stores its outlet sibling at that sibling's index,
                    // so quadrant 1 stores quadrant 0 at index 0. It also stores quadrant
                    // Rotate(i) at the inverse of direction i.
                    int outlet = InternalSubNodeOutlet(i);
                    subNode.subNodeNeighbors[outlet] = subNodes[outlet];
                    if (allowSubNeighbors)
                    {
                        subNode.subNodeNeighbors[GridData.Inverse(i)] = subNodes[GridData.Rotate(i)];
                    }

                    // External link in direction i goes to the neighbor's facing quadrant when the
                    // neighbor has sub nodes. Otherwise the neighbor itself is stored in the sub
                    // node's navNeighbors.
                    NavData mainNodeNeighbor = navNeighbors[i];
                    if (mainNodeNeighbor != null)
                    {
                        if (mainNodeNeighbor.subNodes != null)
                        {
                            subNode.subNodeNeighbors[i] = mainNodeNeighbor.subNodes[ExternalSubNodeInlet(i)];
                        }
                        else
                        {
                            subNode.navNeighbors[i] = mainNodeNeighbor;
                        }
                    }

                    if (allowSubNeighbors)
                    {
                        // A second external link in the rotated direction enters that neighbor at
                        // quadrant Rotate(i, -1).
                        int dir = GridData.Rotate(i);
                        NavData subRotatedNeighbor = navNeighbors[dir];
                        if (subRotatedNeighbor != null)
                        {
                            if (subRotatedNeighbor.subNodes != null)
                            {
                                int inlet = GridData.Rotate(i, -1);
                                subNode.subNodeNeighbors[dir] = subRotatedNeighbor.subNodes[inlet];
                            }
                            else
                            {
                                subNode.navNeighbors[dir] = subRotatedNeighbor;
                            }
                        }
                    }
                }
            }
        }

        // Mana pipes and conveyor belts with a path structure get a forced next direction. Every
        // other node resets it to None.
        if (null != cachedPathStructure)
        {
            if (navPathType == NavPathType.ManaPipe || navPathType == NavPathType.ConveyorBelt)
            {
                onlyViableNextMoveDir = cachedPathStructure.GetSoloMoveDirection(this);
                return;
            }
        }

        onlyViableNextMoveDir = MoveDir.None;
    }

    /// <summary>
    /// Finds the highest and lowest edge, sets pathNavCenter to their midpoint and stores each
    /// edge's offset from it. Example: edges 1.0, 1.5, 1.0 and 0.5 give center 1.0 and slopes 0,
    /// 0.5, 0 and -0.5.
    /// </summary>
    public void CalcPathSlopes()
    {
        float maxHeight = GameManager.minWorldY;
        float minHeight = GameManager.maxWorldY;

        for (int j = 0; j < 4; j++)
        {
            float edgeHeight = globalNavEdges[j];
            if (edgeHeight > maxHeight)
            {
                maxHeight = edgeHeight;
            }

            if (edgeHeight < minHeight)
            {
                minHeight = edgeHeight;
            }
        }

        pathNavCenter = (maxHeight + minHeight) * 0.5f;
        for (int j = 0; j < 4; j++)
        {
            // Range of (-1, 1)
            pathSlopes[j] = globalNavEdges[j] - pathNavCenter;
        }
    }


    // Explicitly cleaning up these references is necessary until GC is solved
    public void RemoveFromNeighbors()
    {
        // Clears only the link each horizontal neighbor holds back to this node, at the inverse
        // direction. This node's own arrays and its vertical links stay as they are.
        for (int j = 0; j < 4; j++)
        {
            NavData neighbor = navNeighbors[j];
            if (neighbor != null)
            {
                neighbor.navNeighbors[GridData.Inverse(j)] = null;
            }
        }
    }


    /// <summary>
    /// Returns the edge opposite dirInt. Called on the neighbor in direction dirInt, it gives the
    /// edge that touches the caller's edge.
    /// </summary>
    public float InverseEdgeHeight(int dirInt)
    {
        return globalNavEdges[GridData.Inverse(dirInt)];
    }

    /// <summary>
    /// Every path type uses the same rule: edges connect when they differ by less than 0.25. For
    /// example, 1.0 and 1.2 pass, while 1.0 and 1.25 fail.
    /// </summary>
    public bool IsNavigableHeightDifference(float edge1, float edge2, NavPathType navPathType)
    {
        switch (navPathType)
        {
            default:
            case NavPathType.BuildingAccess:
            case NavPathType.ConveyorBelt:
            case NavPathType.Custom:
            case NavPathType.Chute:
            case NavPathType.Rail:
                return Mathf.Abs(edge1 - edge2) < 0.25f;
        }
    }

    /// <summary>
    /// Exit check. A one-way node allows only its specified direction. After that, chutes allow
    /// every direction, pipe paths need a path facing the exit, and other nodes allow it.
    /// </summary>
    public bool IsNavigableDirectionOut(MoveDir moveDirectionOut)
    {
        // One way path blocks from dir
        if (isFixedOneWay && moveDirectionOut != specifiedOneWayDirection)
        {
            return false;
        }

        // Arc pipes are condiered non-directional when mana is not being transfered
        // so rather than search for conveyors, we pull that info from the path type
        if (navPathType == NavPathType.Chute)
        {
            return true;
        }

        if (cachedPathStructure is PipePath pipe)
        {
            return pipe.HasPathFacing(moveDirectionOut);
        }

        return true;
    }

    /// <summary>
    /// Entry check. Chutes, pipe paths and rails with a path structure need an inlet facing back
    /// along the movement. A one-way node also rejects movement that runs opposite to its one-way
    /// direction.
    /// </summary>
    public bool IsNavigableDirectionIn(MoveDir movementDirectionIntoNode)
    {
        // If this node has a specified entry or exit on return, abort if this is not that node type
        if (navPathType == NavPathType.Chute || IsPipePath() || navPathType == NavPathType.Rail)
        {
            AgentPath path = GetPathStructure();
            if (null != path)
            {
                // Backwards cost, one-way path blocked behind us
                MoveDir dirToThis = GridData.InverseMove(movementDirectionIntoNode);

                bool hasInlet = path.HasPathInletFacing(dirToThis);
                if (!hasInlet)
                {
                    return false;
                }
            }
        }

        if (isFixedOneWay && movementDirectionIntoNode == GridData.InverseMove(specifiedOneWayDirection))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resolves the neighbor in one direction. Vertical directions return the node directly above
    /// or below. Alt rules then split the horizontal directions, and overlay-layer nodes connect
    /// without height checks. Other nodes try the same level, then one or two levels up or down
    /// depending on the edge height, then the terrain fallback.
    /// </summary>
    private NavData CalcAgentPathNeighbor(int dirInt)
    {
        // Up and down are vertical and bypass all edge-height matching.
        if (dirInt == GridData.dirUp)
        {
            return NavManager.Instance.GetData(position.Up);
        }

        if (dirInt == GridData.dirDown)
        {
            return NavManager.Instance.GetData(position.Down);
        }

        if (isAltNode)
        {
            // Alt nodes have a northsouth orientation
            if (dirInt == 0 || dirInt == 2)
            {
                return null;
            }
        }

        if (altNode != null)
        {
            // Main nodes with an alt node have an eastwest orientation
            if (dirInt == 1 || dirInt == 3)
            {
                return null;
            }
        }

        float currentHeight = globalNavEdges[dirInt];

        // Up one is always first test
        GridPos matchPos = position.Offset(dirInt);
        NavData matchingNode = NavManager.Instance.GetData(matchPos);

        // Overlay-layer nodes skip all height matching. In directions 1 and 3 they connect to a
        // neighbor's alt node when it has one, in line with the alt node's directions.
        if (position.y >= GridPos.minOverlayLayer)
        {
            if (dirInt == 1 || dirInt == 3)
            {
                if (matchingNode != null && matchingNode.altNode != null)
                {
                    return matchingNode.altNode;
                }
            }

            return matchingNode;
        }

        // The same level is tried first. The neighbor must not be fully filled, and its touching
        // edge must lie within 0.25 of this node's edge.
        bool isEqual = matchingNode != null && matchingNode.pathFillState != GroundFillState.Full &&
                       IsNavigableHeightDifference(currentHeight, matchingNode.InverseEdgeHeight(dirInt), navPathType);
        if (isEqual)
        {
            return matchingNode;
        }


        float globalNavHeight = position.y * GridPos.blockHeight;

        // The edge height above the block floor decides where to look. An edge 0.7 above the floor
        // tests only two levels up, and one 0.3 above tests only one level up. An edge at or below
        // the floor tests one level down, then two.
        float relativeHeight = (currentHeight - globalNavHeight);
        // Modestly higher
        if (relativeHeight > 0)
        {
            // A steep elevation change is expected, jump two neighours
            if (relativeHeight > 0.5f)
            {
                NavData upUpNode = NavManager.Instance.GetData(matchPos.Up.Up);
                if (upUpNode != null && IsNavigableHeightDifference(currentHeight,
                        upUpNode.InverseEdgeHeight(dirInt), navPathType))
                {
                    return upUpNode;
                }
            }
            // Steady or minor bump
            else
            {
                NavData upNode = NavManager.Instance.GetData(matchPos.Up);
                if (upNode != null &&
                    IsNavigableHeightDifference(currentHeight, upNode.InverseEdgeHeight(dirInt), navPathType))
                {
                    return upNode;
                }
            }
        }
        // Minor slope
        else
        {
            NavData downNode = NavManager.Instance.GetData(matchPos.Down);
            if (downNode != null && IsNavigableHeightDifference(currentHeight,
                    downNode.InverseEdgeHeight(dirInt), navPathType))
            {
                return downNode;
            }

            // Steep slope
            NavData downDownNode = NavManager.Instance.GetData(matchPos.Down.Down);
            if (downDownNode != null && IsNavigableHeightDifference(currentHeight,
                    downDownNode.InverseEdgeHeight(dirInt), navPathType))
            {
                return downDownNode;
            }
        }

        // Default test for grass terrain edge connections
        return DefaultTerrainNeighbor(dirInt, matchPos.x, matchPos.z);
    }

    /// <summary>
    /// Fallback for grass terrain only. It connects to the bottom node of the terrain column at (x,
    /// z) when both blocks qualify for terrain edge connections and that node's facing edge exactly
    /// equals this node's edge; otherwise it returns null.
    /// </summary>
    public NavData DefaultTerrainNeighbor(int dirInt, int x, int z)
    {
        if (parentBlock != null && !parentBlock.QualifiesForTerrainEdgeConnection())
        {
            return null;
        }

        if (navPathType != NavPathType.TerrainGrass)
        {
            return null;
        }

        TerrainColumn column = BlockManager.Instance.GetTerrain(x, z);
        if (column == null)
        {
            return null;
        }

        GridPos defaultMatch = new GridPos(x, column.globalMinBlockY, z);
        NavData bottomNode = NavManager.Instance.GetData(defaultMatch);
        if (bottomNode != null)
        {
            if (bottomNode.parentBlock != null && !bottomNode.parentBlock.QualifiesForTerrainEdgeConnection())
            {
                return null;
            }

            if (bottomNode.globalNavEdges[GridData.Inverse(dirInt)] == globalNavEdges[dirInt])
            {
                return bottomNode;
            }

            return null;
        }

        return null;
    }


    public static void DestroyNode(NavData dataToDestroy)
    {
    }

    /// <summary>
    /// Draws the four edge heights as a red loop and the four corner heights as a magenta loop
    /// around the node, each vertex 0.4 from center, for duration seconds.
    /// </summary>
    public void DebugDrawHeights(float duration)
    {
        for (int i = 0; i < 4; i++)
        {
            int nextIndex = GridData.Rotate(i);
            Vector3 lastVector = position.WorldVector + GridPos.VectorForBlockDir(i) * 0.4f;
            Vector3 nextVector = position.WorldVector + GridPos.VectorForBlockDir(nextIndex) * 0.4f;

            Debug.DrawLine(new Vector3(lastVector.x, globalNavEdges[i], lastVector.z),
                new Vector3(nextVector.x, globalNavEdges[nextIndex], nextVector.z), Color.red, duration);
        }

        for (int i = 0; i < 4; i++)
        {
            int nextIndex = GridData.Rotate(i);
            Vector3 lastVector = position.WorldVector + GridPos.VectorForBlockDir(i + 4) * 0.4f;
            Vector3 nextVector = position.WorldVector + GridPos.VectorForBlockDir(nextIndex + 4) * 0.4f;

            Debug.DrawLine(new Vector3(lastVector.x, globalNavCorners[i], lastVector.z),
                new Vector3(nextVector.x, globalNavCorners[nextIndex], nextVector.z), Color.magenta, duration);
        }
    }

    public bool CanDestroyObstacles(ItemType type)
    {
        return false;
    }

    /// <summary>
    /// Table of which path types each agent type may use. ItemType.None matches every path type,
    /// and unlisted agent types match none. For example, rail carts and steam engines accept rail
    /// and grass but not roads.
    /// </summary>
    public static bool IsNavigationCompatible(ItemType agentType, NavPathType pathType)
    {
        switch (agentType)
        {
            case ItemType.PhysicalItemMover:
            {
                return pathType == NavPathType.Chute || pathType == NavPathType.ConveyorBelt;
            }
            case ItemType.ManaPipeItem:
            {
                return pathType == NavPathType.ManaPipe || pathType == NavPathType.SteamPipe ||
                       pathType == NavPathType.WaterPower;
            }
            case ItemType.Worker:
            {
                return pathType == NavPathType.TerrainGrass || pathType == NavPathType.FootPath ||
                       pathType == NavPathType.Road || pathType == NavPathType.Rail ||
                       pathType == NavPathType.OceanShore;
            }
            case ItemType.Wagon:
            case ItemType.Harvester:
            case ItemType.Caravan:
            {
                return pathType == NavPathType.TerrainGrass || pathType == NavPathType.FootPath ||
                       pathType == NavPathType.Road || pathType == NavPathType.Rail || pathType == NavPathType.OceanShore;
            }
            case ItemType.RailCart:
            case ItemType.SteamTrainEngine:
            {
                return pathType == NavPathType.Rail || pathType == NavPathType.TerrainGrass;
            }
            case ItemType.FishingBoat:
            case ItemType.CargoBoat:
            {
                return pathType == NavPathType.OceanShore || pathType == NavPathType.OceanSurface;
            }
            case ItemType.None:
            {
                return true;
            }
            default:
            {
                return false;
            }
        }
    }

    public bool IsPotentiallyWalkable(ItemType agentType)
    {
        return GetWalkabilityPotential(agentType) == WalkabilityResultType.Walkable;
    }

    /// <summary>
    /// Returns the first failing reason in a fixed order, so building obstruction hides any other
    /// problem. Untyped queries always pass, and an Unwalkable path type is ignored while the node
    /// awaits reassessment. Only workers may use Difficult nodes. Wagons and caravans also avoid
    /// rails, resources and steep ground; harvesters avoid cliffs and rails; workers avoid cliffs.
    /// </summary>
    public WalkabilityResultType GetWalkabilityPotential(ItemType agentType)
    {
        // Untyped queries are not restricted by any walking block
        if (agentType == ItemType.None)
        {
            return WalkabilityResultType.Walkable;
        }

        if (isBuildingObstructed)
        {
            return WalkabilityResultType.BuildingObstructed;
        }

        if (navPathType == NavPathType.Unwalkable && !isQueuedForReAssess)
        {
            return WalkabilityResultType.UnwalkablePathType;
        }

        if (navModifier == NavModifier.OverheadBlocked)
        {
            return WalkabilityResultType.OverheadBlocked;
        }

        if (navModifier == NavModifier.GateBlocked)
        {
            return WalkabilityResultType.GateBlocked;
        }

        if (!IsNavigationCompatible(agentType, navPathType))
        {
            return WalkabilityResultType.NotCompatibleWithAgent;
        }

        if (navModifier == NavModifier.WaterBlocked)
        {
            return WalkabilityResultType.WaterBlocked;
        }

        if (navModifier == NavModifier.Difficult && agentType != ItemType.Worker)
        {
            return WalkabilityResultType.TooDifficultForAgent;
        }

        if (agentType == ItemType.Wagon || agentType == ItemType.Caravan)
        {
            if (navPathType == NavPathType.Rail)
            {
                return WalkabilityResultType.BlockedByRail;
            }

            if (resourceItem != ItemType.None)
            {
                return WalkabilityResultType.BlockedByResource;
            }

            if (pathFillState == GroundFillState.CliffBase || pathFillState == GroundFillState.CliffSide || pathFillState == GroundFillState.SteepUneven)
            {
                return WalkabilityResultType.BlockedBySteepCliff;
            }
        }
        else if (agentType == ItemType.Harvester)
        {
            if (pathFillState == GroundFillState.CliffBase || pathFillState == GroundFillState.CliffSide)
            {
                return WalkabilityResultType.BlockedBySteepCliff;
            }

            if (navPathType == NavPathType.Rail)
            {
                return WalkabilityResultType.BlockedByRail;
            }
        }
        else if (agentType == ItemType.Worker)
        {
            if (pathFillState == GroundFillState.CliffBase || pathFillState == GroundFillState.CliffSide)
            {
                return WalkabilityResultType.BlockedBySteepCliff;
            }
        }

        return WalkabilityResultType.Walkable;
    }

    /// <summary>
    /// A null agent costs 1. A sub node charges half its parent's penalty with integer division, so
    /// 5 becomes 2.
    /// </summary>
    public int MovementCost(ItemAgent agent, int dirInt)
    {
        if (null == agent)
        {
            return 1;
        }

        if (isSubNode)
        {
            return agent.MovePenaltyForNode(parentNode, dirInt) / 2;
        }

        return agent.MovePenaltyForNode(this, dirInt);
    }

    /// <summary>
    /// True when the test coordinate lies behind start on the side away from the target, for
    /// example start 0, target 10, test -2. Equal start and target never qualify.
    /// </summary>
    private bool ShouldApplyDirectionalPenalty(int start, int target, int test)
    {
        return (start < target && test < start) || (start > target && test > start);
    }

    /// <summary>
    /// Same test as ShouldApplyDirectionalPenalty, but returns NavManager.directionalPenalty when
    /// it holds and 1 otherwise.
    /// </summary>
    private int DirectionalPenalty(int start, int target, int test)
    {
        bool increasing = start < target && test < start;
        bool decreasing = start > target && test > start;

        if (increasing || decreasing)
        {
            return NavManager.directionalPenalty;
        }

        return 1;
    }

    /// <summary>
    /// Tie-breaker for boats: the squared straight-line distance to the target, so offsets 3 and 4
    /// give 25. Other agents and missing inputs give 0.
    /// </summary>
    public int SecondaryCostToTarget(NavData target, NavData start, ItemAgent agent)
    {
        if (target == null || start == null || null == agent)
        {
            return 0;
        }

        if (Item.IsBoat(agent.type))
        {
            int intX = target.position.x - position.x;
            int intZ = target.position.z - position.z;

            return intX * intX + intZ * intZ;
        }

        return 0;
    }

    /// <summary>
    /// Stores costToGoal and searchPriority for the open list. With no target, the priority is
    /// costFromStart alone. When a target is given, start must be non-null.
    /// </summary>
    public void LoadCostAndPriority(NavData target, NavData start, ItemAgent agent)
    {
        if (target == null)
        {
            costToGoal = 0;
            searchPriority = costFromStart;
            return;
        }

        GridPos startPos = start.position;
        GridPos endPos = target.position;

        // Boats use Manhattan distance plus a backtrack term per axis. Example: start x 0, target
        // x 10, node at x -2 and equal z values give dx 12, doubled to 24.
        if (null != agent && Item.IsBoat(agent.type))
        {
            int dx = Mathf.Abs(endPos.x - position.x);
            int dz = Mathf.Abs(endPos.z - position.z);

            // Moving away from the target along an axis doubles that axis' cost
            int backtrackX = ShouldApplyDirectionalPenalty(startPos.x, endPos.x, position.x) ? dx : 0;
            int backtrackZ = ShouldApplyDirectionalPenalty(startPos.z, endPos.z, position.z) ? dz : 0;

            costToGoal = dx + dz + backtrackX + backtrackZ;
            searchPriority = costFromStart + costToGoal;
            return;
        }

        // Other agents add the directional penalty (or 1) to the distance on each axis, then scale
        // the sum by the agent's guessed penalty for this node. With penalty 1, the x values above
        // and equal z values, this gives directionalPenalty + 12 + 1 + 0.
        int dirXLast = DirectionalPenalty(startPos.x, endPos.x, position.x);
        int dirZLast = DirectionalPenalty(startPos.z, endPos.z, position.z);

        int tdx1 = Mathf.Abs(endPos.x - position.x);
        int tdz1 = Mathf.Abs(endPos.z - position.z);

        int penalty = 1;
        if (null != agent)
        {
            penalty = agent.GuessPenaltyForNode(this);
        }

        costToGoal = penalty * (dirXLast + tdx1 + dirZLast + tdz1);

        searchPriority = costFromStart + costToGoal;
    }

    /// <summary>
    /// Returns the same heuristic as LoadCostAndPriority without storing it, except that boats get
    /// plain Manhattan distance with no backtrack term. A null target or agent gives 1.
    /// </summary>
    public int GuessCostToTarget(NavData target, NavData start, ItemAgent agent)
    {
        if (target == null || null == agent)
        {
            return 1;
        }

        GridPos startPos = start.position;
        GridPos endPos = target.position;
        GridPos currentPos = position;

        if (Item.IsBoat(agent.type))
        {
            int dx1 = Mathf.Abs(endPos.x - currentPos.x);
            int dz1 = Mathf.Abs(endPos.z - currentPos.z);

            // manhattan
            return dx1 + dz1;
        }

        int dirXLast = DirectionalPenalty(startPos.x, endPos.x, currentPos.x);
        int dirZLast = DirectionalPenalty(startPos.z, endPos.z, currentPos.z);

        int tdx1 = Mathf.Abs(endPos.x - currentPos.x);
        int tdz1 = Mathf.Abs(endPos.z - currentPos.z);

        int penalty = agent.GuessPenaltyForNode(this);

        return penalty * (dirXLast + tdx1 + dirZLast + tdz1);
    }


    /** Serializes the reference to this node into a string for the detailed seed save.
     * This will always take the simple form x/y/z but may also append a .subNodeIndex to
     * the end, or end with the phrase '.alt'. This means nothing cannot be stringserialized from
     * this function
     */

    public static NavData DeserializedNode(string nodeString)
    {
        if (nodeString == null)
        {
            return null;
        }

        // Split off sub node INDEX or ALT
        string[] split = nodeString.Split('/');
        if (split.Length == 0)
        {
            Debug.LogError("Unable to parse node: " + nodeString);
            return null;
        }


        GridPos pos;
        // The first piece must parse as the position of an existing node. A second piece of alt
        // selects its alt node, and a number selects a sub node. With any other piece count, the
        // main node is returned.
        if (PositionData.ReadPosition(split[0], out pos))
        {
            NavData mainNode = NavManager.Instance.GetData(pos);
            if (mainNode == null)
            {
                Debug.LogError("Unable to load nav at pos " + pos);
                return null;
            }

            // Handle case of subnodes in .x,y,z.subNodeIndex
            if (split.Length == 2)
            {
                // Handle case of subnodes in .x,y,z.alt
                if (split[1] == "alt")
                {
                    if (mainNode.altNode == null)
                    {
                        Debug.LogError("Tried to load alt node but couldn't find it " + pos);
                        return null;
                    }

                    return mainNode.altNode;
                }

                if (mainNode.subNodes == null)
                {
                    Debug.LogError("Tried to load sub nodes but couldn't find them " + pos);
                    return null;
                }

                int subNodeIndex;
                if (int.TryParse(split[1], out subNodeIndex))
                {
                    if (subNodeIndex < mainNode.subNodes.Length)
                    {
                        return mainNode.subNodes[subNodeIndex];
                    }
                    else
                    {
                        Debug.LogError("Sub node index " + subNodeIndex + " out of bounds of node " +
                                       mainNode.position);
                        return null;
                    }
                }
                else
                {
                    Debug.LogError("Unable to parse subNode Index " + split[1] + " on " + mainNode.position);
                    return null;
                }
            }

            return mainNode;
        }

        return null;
    }

    /// <summary>
    /// Produces the form DeserializedNode reads: the written position, plus /index for a sub node
    /// or /alt for an alt node.
    /// </summary>
    public string SerializedValue()
    {
        if (isSubNode)
        {
            return PositionData.Write(position) + "/" + subNodeIndex;
        }

        if (isAltNode)
        {
            return PositionData.Write(position) + "/alt";
        }

        return PositionData.Write(position);
    }

    public override string ToString()
    {
        if (isSubNode)
        {
            return "SubNode " + position + "/" + subNodeIndex;
        }

        return "NavNode " + position;
    }

    /// <summary>
    /// Searches only the four horizontal neighbors and returns -1 when other is not among them.
    /// </summary>
    public int DirTo(NavData other)
    {
        for (int i = 0; i < 4; i++)
        {
            if (navNeighbors[i] == other)
            {
                return i;
            }
        }

        return -1;
    }


    /// <summary>
    /// Finds the direction that leads from startNode to this node. A sub node is first looked up in
    /// startNode's sub node links, then in its horizontal neighbors, then entries 4 and 5 as up and
    /// down. If no link points here, it logs a warning and returns None.
    /// </summary>
    public MoveDir MovingDirFrom(NavData startNode)
    {
        if (startNode == null)
        {
            Debug.LogWarning("null start node");
            return MoveDir.None;
        }

        for (int i = 0; i < 4; i++)
        {
            if (isSubNode && startNode.subNodeNeighbors != null)
            {
                // Return primary direction for any neighbor searching, because
                // nav this node is a sub node neighbor of start node, but from this
                // node's perspective it is a primary direction
                if (startNode.subNodeNeighbors[i] == this)
                {
                    return (MoveDir) i;
                }
            }

            if (startNode.navNeighbors[i] == this)
            {
                return (MoveDir) i;
            }
        }

        // Up/Down deltas
        if (startNode.navNeighbors.Length >= 4)
        {
            if (startNode.navNeighbors[4] == this)
            {
                return MoveDir.Up;
            }

            if (startNode.navNeighbors[5] == this)
            {
                return MoveDir.Down;
            }
        }

        Debug.LogWarning("Unable to calculate moving dir from start: " + startNode + " to " + this);

        return MoveDir.None;
    }

    // Create sub node index on pathing nodes
    private void CreateSubNode(int index)
    {
        // Sub nodes copy the parent's block and position; only parentNode, isSubNode and
        // subNodeIndex set them apart. The subNodes array must already be allocated, which
        // CheckSubNodeState does first.
        NavData node = CreateNode();
        node.parentNode = this;
        node.isSubNode = true;
        node.parentBlock = parentBlock;
        node.position = position;
        node.subNodeIndex = index;

        node.LoadWorldVector();

        subNodes[index] = node;
    }

    /// <summary>
    /// Sub nodes add their quadrant offset to the parent's vector and alt nodes copy it, so the
    /// parent's worldVector must be current first. Main nodes build theirs from position and
    /// navOffset.
    /// </summary>
    public void LoadWorldVector()
    {
        if (isSubNode)
        {
            worldVector = parentNode.worldVector + LocalSubNodeVector(subNodeIndex);
        }
        else if (isAltNode)
        {
            worldVector = parentNode.worldVector;
        }
        else
        {
            worldVector = BlockManager.CreateVectorForPos(position, navOffset);
        }
    }

    // Crossovers are diagonal versions of path tiles, bridges, and tunnels.
    // They will eventually be used for flyovers on embverge, but for now we only
    // support pipes. This will likely be extended in the future.
    private void CreateAltNode()
    {
        // The alt node copies the parent's path type, block and position, so it can be linked like
        // the parent before its own attributes are calculated.
        NavData node = CreateNode();
        node.parentNode = this;
        node.isAltNode = true;
        node.parentBlock = parentBlock;
        node.position = position;
        node.navPathType = navPathType;

        node.LoadWorldVector();

        altNode = node;
    }

    /// <summary>
    /// Gives the horizontal quadrant offset plus the mean of this node's edge at index and at the
    /// next rotated index. For example, edges 1.0 and 1.4 give height 1.2.
    /// </summary>
    private Vector3 LocalSubNodeVector(int index)
    {
        Vector3 offset = OffsetForSubNodeIndex(index);

        float averageHeight = (globalNavEdges[index] + globalNavEdges[GridData.Rotate(index)]) * 0.5f;

        return new Vector3(offset.x, averageHeight, offset.z);
    }

    private Vector3 OffsetForSubNodeIndex(int index)
    {
        float quarter = 0.25f;
        switch (index)
        {
            case 0:
                return new Vector3(quarter, 0, quarter);
            case 1:
                return new Vector3(quarter, 0, -quarter);
            case 2:
                return new Vector3(-quarter, 0, -quarter);
            case 3:
                return new Vector3(-quarter, 0, quarter);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Scans every agent. Only agents with a valid path through this node queue a recalculation. If
    /// the node is also their behavior's target, their move state is forced back to PendingAssess.
    /// </summary>
    public void QueuePathRecalcIfInAgentPath()
    {
        foreach (ItemAgent agent in AgentManager.Instance.agents)
        {
            if (agent.IsNodeInPath(this))
            {
                if (agent.pathState == PathfindState.Valid)
                {
                    agent.QueuePathRecalc();
                    if (null != agent.currentBehavior && agent.currentBehavior.targetNode == this)
                    {
                        UnityEngine.Debug.Log("Was target! force full target reassess");
                        agent.moveState = MoveState.PendingAssess;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Spawns a debug marker once and links it to this node. Sub node markers are smaller.
    /// </summary>
    public void TryAddDebugNode()
    {
        if (null != debugNode)
        {
            return;
        }

        GameObject go = Object.Instantiate(PrefabManager.Instance.navDataDebugPrefab,
            worldVector,
            Quaternion.identity);
        debugNode = go.GetComponent<NavDebug>();
        debugNode.LinkData(this);

        if (isSubNode)
        {
            go.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        }
        else
        {
            go.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        }
    }

    public ItemSource GetItemSource()
    {
        return cachedItemSource;
    }

    public Structure GetOverlayStructure()
    {
        return cachedOverlayStructure;
    }

    public AgentPath GetPathStructure()
    {
        return cachedPathStructure;
    }

    public Structure GetNavStructure()
    {
        return cachedNavStructure;
    }

    public Building GetObstructingBuilding()
    {
        return cachedObstructingBuilding;
    }

    public Building GetBuilding()
    {
        return cachedBuilding;
    }

    public Structure GetStructure()
    {
        return cachedStructure;
    }


    /// <summary>
    /// Notifies each sensor on the node. Agent triggers are always notified, and inventory sensors
    /// only when the agent matches the sensor's tag filter. Null agents are ignored.
    /// </summary>
    public void OnAgentEntered(ItemConveyor agent)
    {
        if (sensors != null && null != agent)
        {
            for (int i = 0; i < sensors.Count; i++)
            {
                SensorStructure trigger = sensors[i];
                if (trigger is AgentTrigger agentTrigger)
                {
                    agentTrigger.EvalForOnAgentEntered(agent);
                }

                if (trigger is InventorySensor inventorySensor)
                {
                    if (agent.MatchesTagRequirement(inventorySensor.signalTagFilter))
                    {
                        inventorySensor.EvalInventory(agent.inventory);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sensors hear about the departure first. Then, if this node or its parent awaits reassessment
    /// and nothing is left on this node, its sub nodes or its alt node, both flags clear. The
    /// block's metadata is then queued for recalculation, and the agent records that its move
    /// caused it.
    /// </summary>
    public void OnAgentLeft(ItemConveyor agent)
    {
        if (sensors != null)
        {
            for (int i = 0; i < sensors.Count; i++)
            {
                SensorStructure trigger = sensors[i];
                if (trigger is AgentTrigger agentTrigger)
                {
                    agentTrigger.EvalForOnAgentLeft(agent);
                }
            }
        }

        if (isQueuedForReAssess || (parentNode != null && parentNode.isQueuedForReAssess))
        {
            if (!IsOccupiedRecursive())
            {
                isQueuedForReAssess = false;
                if (parentNode != null)
                {
                    parentNode.isQueuedForReAssess = false;
                }

                BlockManager.Instance.TryQueueMetadata(position);

                agent.didMovementTriggerMetadataCalc = true;
            }
        }
    }

    // Nodes connected to sub nodes inlets can be trusted to stay in the same spot,
    // unlike safe nodes which are merely visible, but could be destroyed (occupied vector, alt node)
    public bool IsSafeIdleNode()
    {
        // True only for a main node with no sub nodes and no access point at its position.
        return !isSubNode && subNodes == null && null == NavManager.Instance.GetAccessPoint(position);
    }


    /// <summary>
    /// Returns the first of the four horizontal matching neighbors that is not excludeNode, or -1
    /// if there is none.
    /// </summary>
    public int DirToMatchingNeighborExcluding(NavData excludeNode)
    {
        // 0-indexed matching neighbor treats sub nodes specially
        for (int i = 0; i < 4; i++)
        {
            //                ... as defined by the path node's preferred path
            //                ... disregarding any special sub nodes
            NavData neighbor = matchingPathNeighbors[i];
            if (null != neighbor && neighbor != excludeNode)
            {
                return i;
            }
        }

        return -1;
    }

    public Vector3 AgentPosition()
    {
        return position.WorldVector;
    }

    public bool RequiresOutletForDirectionPush()
    {
        return navPathType == NavPathType.Rail || navPathType == NavPathType.Chute;
    }

    /// <summary>
    /// Chute and conveyor debug lines sit 0.4 above the position, all others 0.15.
    /// </summary>
    public Vector3 DebugVector()
    {
        if (navPathType == NavPathType.Chute || navPathType == NavPathType.ConveyorBelt)
        {
            return position.WorldVector + new Vector3(0, 0.4f, 0);
        }

        return position.WorldVector + new Vector3(0, 0.15f, 0);
    }

    /// <summary>
    /// True when the node has exactly one matching neighbor, counted over all directions, and none
    /// of its four horizontal neighbors is obstructed by a building.
    /// </summary>
    public bool IsDefaultAutoPathDropoff()
    {
        if (numMatchingNeighbors != 1)
        {
            return false;
        }

        for (int i = 0; i < 4; i++)
        {
            NavData neighbor = navNeighbors[i];
            if (neighbor != null && neighbor.isBuildingObstructed)
            {
                return false;
            }
        }

        return true;
    }

    // Can be the HarvestNode or any of its potentially walkable neighnors
    public bool IsReachableHarvestNode(ItemType agentWalkabilityFilter)
    {
        if (IsPotentiallyWalkable(agentWalkabilityFilter))
        {
            return true;
        }

        // Otherwise any walkable horizontal neighbor makes the node reachable.
        for (int i = 0; i < 4; i++)
        {
            NavData neighbor = navNeighbors[i];
            if (null != neighbor)
            {
                if (neighbor.IsPotentiallyWalkable(agentWalkabilityFilter))
                {
                    return true;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// False when any occupant of this node, its sub nodes or its alt node cannot travel pathType.
    /// </summary>
    private bool IsNavCompatibleForAllOccupyingAgents(NavPathType pathType)
    {
        if (null != occupyingAgent)
        {
            if (!IsNavigationCompatible(occupyingAgent.type, pathType))
            {
                return false;
            }
        }

        if (subNodes != null)
        {
            for (int i = 0; i < subNodes.Length; i++)
            {
                NavData subNode = subNodes[i];
                ItemConveyor subAgent = subNode.occupyingAgent;
                if (null != subAgent)
                {
                    if (!IsNavigationCompatible(subAgent.type, pathType))
                    {
                        return false;
                    }
                }
            }
        }

        if (altNode != null && null != altNode.occupyingAgent)
        {
            if (!IsNavigationCompatible(altNode.occupyingAgent.type, pathType))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks whether a structure may be built while agents are present. A path that would be
    /// Unwalkable reports UnevenTerrain, and a path incompatible with an occupant reports Occupied.
    /// A default structure whose path type is neither None nor grass reports Occupied. Sub nodes
    /// and the alt node are checked recursively, and the first failure wins.
    /// </summary>
    public InvalidReason BuildStructureResult(StructureType structureType)
    {
        if (IsOccupiedRecursive())
        {
            NavPathType pathType = Structure.PathTypeForStructure(structureType);

            if (Structure.IsPath(structureType))
            {
                if (pathType == NavPathType.Unwalkable)
                {
                    return InvalidReason.UnevenTerrain;
                }

                if (!IsNavCompatibleForAllOccupyingAgents(pathType))
                {
                    return InvalidReason.Occupied;
                }
            }
            else if (Structure.IsDefaultStructure(structureType))
            {
                if (pathType != NavPathType.None)
                {
                    if (pathType != NavPathType.TerrainGrass)
                    {
                        return InvalidReason.Occupied;
                    }
                }
            }
        }

        if (subNodes != null)
        {
            for (int i = 0; i < subNodes.Length; i++)
            {
                InvalidReason result = subNodes[i].BuildStructureResult(structureType);
                if (result != InvalidReason.None)
                {
                    return result;
                }
            }
        }

        if (altNode != null)
        {
            InvalidReason altResult = altNode.BuildStructureResult(structureType);
            if (altResult != InvalidReason.None)
            {
                return altResult;
            }
        }

        return InvalidReason.None;
    }


    /// <summary>
    /// Raises BecameUnoccupied for subscribers; the delegate may be null.
    /// </summary>
    public void OnBecameUnoccupied()
    {
        nodeEventDelegate?.Invoke(NodeEvent.BecameUnoccupied);
    }

    private void PingStuckAgents()
    {
        for (int i = 0; i < navNeighbors.Length; i++)
        {
            NavData neighbor = navNeighbors[i];
            if (neighbor != null && neighbor.isOccupied &&
                neighbor.occupyingAgent.moveState == MoveState.PendingPath)
            {
                neighbor.occupyingAgent.moveDir = MoveDir.None;
            }
        }
    }


    private void SetRenderPosition(Vector3 v)
    {
    }


    /// <summary>
    /// Grass nodes count as terrain, as does any node at the lowest terrain block of its column.
    /// </summary>
    public bool IsTerrain()
    {
        if (navPathType == NavPathType.TerrainGrass)
        {
            return true;
        }

        if (position.y == BlockManager.Instance.GetTerrainGlobalMinY(position.x, position.z))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The Conditional attribute drops calls to this method from builds without UNITY_EDITOR.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void RefreshDebugNode()
    {
        if (null != debugNode)
        {
            debugNode.Refresh();
        }
    }


    /// <summary>
    /// Non-rail nodes accept any direction. Rails ask the path structure whether testDir is an
    /// outlet.
    /// </summary>
    public bool IsValidRailCartDirection(MoveDir testDir)
    {
        return navPathType != NavPathType.Rail || cachedPathStructure.IsLocalPathOutletForMoveDir(testDir, testDir);
    }

    /// <summary>
    /// Passes visibility to the occupant and to the sub nodes; the alt node is not updated here.
    /// </summary>
    public void SetVisible(bool visibleState)
    {
        isVisible = visibleState;

        if (null != occupyingAgent)
        {
            occupyingAgent.SetVisible(visibleState);
        }

        if (subNodes != null)
        {
            foreach (NavData subNode in subNodes)
            {
                if (subNode != null)
                {
                    subNode.SetVisible(visibleState);
                }
            }
        }
    }

    // Users items as conveyors
    public bool IsPipePath()
    {
        // These three pipe-like types get a fixed logic height for edges and corners and skip the
        // water and overhead checks in CurrentNavModifier.
        return navPathType == NavPathType.ManaPipe || navPathType == NavPathType.SteamPipe ||
               navPathType == NavPathType.WaterPower;
    }

    public bool IsNondirectionalPipe()
    {
        return false;
    }

}
