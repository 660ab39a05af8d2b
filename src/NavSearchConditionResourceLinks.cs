/// <summary>
/// The positions a building links to for natural resources. With a walkable path type set (the
/// mine shafts) the walk keeps to that network and the network itself is collected; otherwise the
/// natural resources within the limits are.
/// </summary>
public class NavSearchConditionResourceLinks : NavSearchCondition {
    public bool requireLand;
    public NavPathType walkableNavPathType;

    public override WalkabilityResultType WalkabilityResult(NavData nd) {
        if (!IsInIncludeRadius(nd.position)) {
            if (walkableNavPathType != NavPathType.None && nd.navPathType != walkableNavPathType) {
                return WalkabilityResultType.NotCompatibleWithAgent;
            }
            if (requireLand && (nd.navPathType == NavPathType.OceanSurface || nd.navModifier == NavModifier.WaterBlocked)) {
                return WalkabilityResultType.RequiresLand;
            }
        }
        return RangeResult(nd.position);
    }

    public override bool MeetsRequirement(NavData nd) {
        if (nd == null || RangeResult(nd.position) != WalkabilityResultType.Walkable) {
            return false;
        }
        if (walkableNavPathType != NavPathType.None) {
            return nd.navPathType == walkableNavPathType;
        }
        return nd.resourceItem != ItemType.None;
    }
}
