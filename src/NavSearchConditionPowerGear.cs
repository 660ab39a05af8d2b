/// <summary>
/// Walks only across power gears, which mesh with their neighbours, and matches each gear node and
/// each node beside the gears that takes rotational power (a powered rail, a building run by it),
/// so a fill from a gear collects the gear network and what it drives.
/// </summary>
public class NavSearchConditionPowerGear : NavSearchCondition {
    public override WalkabilityResultType WalkabilityResult(NavData nd) {
        if (!IsPowerGearNode(nd)) {
            return WalkabilityResultType.NotCompatibleWithAgent;
        }
        return RangeResult(nd.position);
    }

    public override bool MeetsRequirement(NavData nd) {
        return nd != null && (IsPowerGearNode(nd) || TakesRotationalPower(nd));
    }

    static bool IsPowerGearNode(NavData nd) {
        Building b = nd.GetObstructingBuilding();
        return b != null && b.type == BuildingType.PowerGear;
    }

    static bool TakesRotationalPower(NavData nd) {
        Building b = nd.GetObstructingBuilding();
        if (b != null) {
            return b.CanLinkToPowerGear();
        }
        Structure s = nd.GetPathStructure();
        return s != null && s.progressValues != null && s.progressValues.ContainsKey(ItemType.UtilityRotationalPower);
    }
}
