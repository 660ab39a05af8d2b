using UnityEngine;

/// <summary>
/// A market's reach: roads and footpaths from the market, up to the path cost, squared radius and
/// height difference, plus everything within the include radius. The buildings along the way are
/// collected with the network, so the houses next to a road are found.
/// </summary>
public class NavSearchConditionMarketPath : NavSearchCondition {
    /// <summary>
    /// Largest height difference from origin, in grid steps; 0 turns the limit off.
    /// </summary>
    public int maxHeightDiff;

    public override WalkabilityResultType WalkabilityResult(NavData nd) {
        if (!IsInIncludeRadius(nd.position)) {
            if (!IsRoadNetworkNode(nd)) {
                return WalkabilityResultType.NotCompatibleWithAgent;
            }
            if (maxHeightDiff > 0 && Mathf.Abs(nd.position.y - origin.y) > maxHeightDiff) {
                return WalkabilityResultType.ExceedsMaxHeightDiff;
            }
        }
        return RangeResult(nd.position);
    }

    public override bool MeetsRequirement(NavData nd) {
        if (nd == null) {
            return false;
        }
        if (IsValidWalkabilityResult(nd)) {
            return true;
        }
        return null != nd.GetObstructingBuilding() && RangeResult(nd.position) == WalkabilityResultType.Walkable;
    }
}
