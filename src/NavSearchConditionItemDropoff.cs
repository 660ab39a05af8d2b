/// <summary>
/// The closest place to drop an item: a building that should be suggested for it (other than the
/// excluded one), or, when allowed, a chute that takes drop-offs or the free dead end of a conveyor.
/// </summary>
public class NavSearchConditionItemDropoff : NavSearchCondition {
    public ItemType itemType;
    public bool allowChutes;
    public bool allowConveyors;
    public BehaviorTarget excludeTarget;

    /// <summary>
    /// The closest-node search bounds the distance from its own start node, so only the seeking
    /// agent's walkability applies here.
    /// </summary>
    public override WalkabilityResultType WalkabilityResult(NavData nd) {
        return nd.GetWalkabilityPotential(agentWalkabilityFilter);
    }

    public override bool MeetsRequirement(NavData nd) {
        if (nd == null) {
            return false;
        }
        Building b = nd.GetObstructingBuilding();
        if (null != b) {
            return b != excludeTarget && b.ShouldSuggestAsDropoff(itemType);
        }
        Structure path = nd.GetPathStructure();
        if (allowChutes && path is Chute chute) {
            return chute.IsValidDropoff();
        }
        if (allowConveyors && nd.navPathType == NavPathType.ConveyorBelt) {
            return !nd.isOccupied && nd.IsDefaultAutoPathDropoff();
        }
        return false;
    }
}
