/// <summary>
/// Matches water nodes: a flood fill from a building collects the water it can reach over land
/// within the limits (a fishery's fishing grounds).
/// </summary>
public class NavSearchConditionConnectedWater : NavSearchCondition {
    public override bool MeetsRequirement(NavData nd) {
        return nd != null && nd.resourceItem == ItemType.Water && RangeResult(nd.position) == WalkabilityResultType.Walkable;
    }
}
