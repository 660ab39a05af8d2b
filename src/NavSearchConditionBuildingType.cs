/// <summary>
/// Matches a node that belongs to a building of the given type.
/// </summary>
public class NavSearchConditionBuildingType : NavSearchCondition {
    public BuildingType buildingType;

    public override bool MeetsRequirement(NavData nd) {
        if (nd == null) {
            return false;
        }
        Building b = nd.GetObstructingBuilding();
        if (null == b) {
            b = nd.GetBuilding();
        }
        return null != b && b.type == buildingType;
    }
}
