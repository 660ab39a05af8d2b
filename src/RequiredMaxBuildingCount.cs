/*
 * Requirement that passes while the number of buildings of one type is at most
 * maxBuildingsAllowed; buildings themselves are not checked.
 */
using UnityEngine;

public class RequiredMaxBuildingCount : Requirement
{
    BuildingType buildingType;
    int maxBuildingsAllowed;

    public RequiredMaxBuildingCount( BuildingType type, int maxCount )
    {
        buildingType = type;
        maxBuildingsAllowed = maxCount;
    }

    public override bool IsMet()
    {
        // Inclusive: with a max of 1, one existing building still passes.
        return BuildingManager.Instance.NumBuildingsOfType( buildingType ) <= maxBuildingsAllowed;
    }

    public override bool IsBuildingMet(Building b)
    {
        return true;
    }
}
