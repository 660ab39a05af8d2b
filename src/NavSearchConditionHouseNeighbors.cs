/// <summary>
/// Houses linked to a house: a walk along roads and footpaths (and anything within the include
/// radius) up to the path cost, matching the nodes of every house on the way.
/// </summary>
public class NavSearchConditionHouseNeighbors : NavSearchCondition {
    public override WalkabilityResultType WalkabilityResult(NavData nd) {
        if (!IsInIncludeRadius(nd.position) && !IsRoadNetworkNode(nd)) {
            return WalkabilityResultType.NotCompatibleWithAgent;
        }
        return RangeResult(nd.position);
    }

    public override bool MeetsRequirement(NavData nd) {
        return nd != null && nd.GetObstructingBuilding() is House && RangeResult(nd.position) == WalkabilityResultType.Walkable;
    }
}
