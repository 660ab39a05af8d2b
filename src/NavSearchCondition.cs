using System.Collections.Generic;

/// <summary>
/// What a NavManager search is looking for (MeetsRequirement) and which nodes it may walk through
/// on the way (WalkabilityResult). The base condition seeks a target node, a building, a natural
/// resource, a structure type or an idle spot, whichever of them is set.
/// </summary>
public class NavSearchCondition {
    public NavData targetNode;
    public Building seekBuilding;
    public ItemType seekResourceType;
    /// <summary>
    /// Resources the seeking agent can harvest; None puts no restriction on the resource.
    /// </summary>
    public ItemType agentHarvestFilter;
    public StructureType seekStructureType;
    public bool idleSpaceFlag;

    /// <summary>
    /// The agent type whose walkability rules apply; None walks everywhere.
    /// </summary>
    public ItemType agentWalkabilityFilter;
    public bool excludeOccupied;
    /// <summary>
    /// Set when an idle agent standing on the target node blocks the target for good.
    /// </summary>
    public bool isBlockedByIdleOccupied;
    public bool testWalkabilityDirection;
    /// <summary>
    /// Positions that count as walkable whatever stands there (the footprint of the building an
    /// agent starts in, so that it can walk out).
    /// </summary>
    public HashSet<GridPos> overrideIsWalkablePositions = new HashSet<GridPos>();

    /// <summary>
    /// The limits below are measured from origin; 0 turns a limit off.
    /// </summary>
    public GridPos origin;
    public int maxPathCost;
    /// <summary>
    /// Manhattan distance in x and z.
    /// </summary>
    public int maxBlockDistance;
    /// <summary>
    /// Half the side of a square in x and z.
    /// </summary>
    public int maxBlockRadius;
    public int maxSqrRadius;
    /// <summary>
    /// Positions within this square radius of origin are always walkable, whatever the path.
    /// </summary>
    public int includeRadius;

    public bool IsValidWalkabilityResult(NavData nd) {
        return WalkabilityResult(nd) == WalkabilityResultType.Walkable;
    }

    public virtual WalkabilityResultType WalkabilityResult(NavData nd) {
        if (overrideIsWalkablePositions != null && overrideIsWalkablePositions.Contains(nd.position)) {
            return WalkabilityResultType.Walkable;
        }
        WalkabilityResultType result = nd.GetWalkabilityPotential(agentWalkabilityFilter);
        if (result != WalkabilityResultType.Walkable) {
            return result;
        }
        return RangeResult(nd.position);
    }

    /// <summary>
    /// Tests the distance limits from origin, in the order distance, radius, squared radius.
    /// </summary>
    protected WalkabilityResultType RangeResult(GridPos p) {
        if (maxBlockDistance > 0 && !origin.IsInBlockDistance(p, maxBlockDistance)) {
            return WalkabilityResultType.ExceedsMaxBlockDistance;
        }
        if (maxBlockRadius > 0 && !origin.IsInRadius(p, maxBlockRadius)) {
            return WalkabilityResultType.ExceedsMaxBlockRadius;
        }
        if (maxSqrRadius > 0 && !p.IsInSqrRadius(origin, maxSqrRadius)) {
            return WalkabilityResultType.ExceedsMaxSqrRadius;
        }
        return WalkabilityResultType.Walkable;
    }

    protected bool IsInIncludeRadius(GridPos p) {
        return includeRadius > 0 && origin.IsInRadius(p, includeRadius);
    }

    /// <summary>
    /// Roads and footpaths, the network that links houses and markets.
    /// </summary>
    protected static bool IsRoadNetworkNode(NavData nd) {
        return nd.navPathType == NavPathType.Road || nd.navPathType == NavPathType.FootPath;
    }

    public virtual bool IsNavigableDirectionOut(NavData nd, MoveDir dir) {
        return nd.IsNavigableDirectionOut(dir);
    }

    public virtual bool IsNavigableDirectionIn(NavData nd, MoveDir dir) {
        return nd.IsNavigableDirectionIn(dir);
    }

    /// <summary>
    /// Searches test this before walkability, so a target that cannot be walked on (a building, a
    /// tree) is still found from a walkable neighbour.
    /// </summary>
    public virtual bool MeetsRequirement(NavData nd) {
        if (nd == null) {
            return false;
        }
        if (targetNode != null && nd == targetNode) {
            return true;
        }
        if (null != seekBuilding && (nd.GetObstructingBuilding() == seekBuilding || nd.GetBuilding() == seekBuilding)) {
            return true;
        }
        if (seekResourceType != ItemType.None && IsSoughtResource(nd)) {
            return true;
        }
        if (seekStructureType != StructureType.None && IsSoughtStructure(nd)) {
            return true;
        }
        if (idleSpaceFlag && nd.IsSafeIdleNode() && !nd.isOccupied && IsValidWalkabilityResult(nd)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A node holding the sought resource that the agent can harvest. Water is taken from any water
    /// node by every agent, so the harvest filter does not apply to it.
    /// </summary>
    bool IsSoughtResource(NavData nd) {
        if (nd.resourceItem == ItemType.None || !Item.MatchesFilterCache(nd.resourceItem, seekResourceType)) {
            return false;
        }
        if (agentHarvestFilter == ItemType.None || nd.resourceItem == ItemType.Water) {
            return true;
        }
        return Item.MatchesFilterCache(nd.resourceItem, agentHarvestFilter);
    }

    /// <summary>
    /// A structure of the sought type with nothing planted on it yet.
    /// </summary>
    bool IsSoughtStructure(NavData nd) {
        Structure s = nd.GetStructure();
        return null != s && s.type == seekStructureType && null == nd.GetItemSource();
    }
}
