/// <summary>
/// Walks only across power gears, which mesh with their neighbours, and matches each gear node, so
/// a fill from a gear collects the gear network it connects to.
/// </summary>
public class NavSearchConditionPowerGear : NavSearchCondition {
    public override WalkabilityResultType WalkabilityResult(NavData nd) {
        if (!IsPowerGearNode(nd)) {
            return WalkabilityResultType.NotCompatibleWithAgent;
        }
        return RangeResult(nd.position);
    }

    public override bool MeetsRequirement(NavData nd) {
        return nd != null && IsPowerGearNode(nd);
    }

    static bool IsPowerGearNode(NavData nd) {
        return nd.GetObstructingBuilding() is PowerGear;
    }
}
