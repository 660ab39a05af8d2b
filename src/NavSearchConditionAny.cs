/// <summary>
/// Matches every node the search may walk on, so a flood fill collects the whole walkable area
/// within the limits.
/// </summary>
public class NavSearchConditionAny : NavSearchCondition {
    public override bool MeetsRequirement(NavData nd) {
        return nd != null && IsValidWalkabilityResult(nd);
    }
}
