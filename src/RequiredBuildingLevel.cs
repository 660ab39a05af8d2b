/*
 * Requirement met by a building whose upgrade level for one recipe type lies in the inclusive
 * range minLevel to maxLevel; IsMet always passes.
 */
using UnityEngine;

public class RequiredBuildingLevel : Requirement
{
    public int minLevel;
    public int maxLevel;
    public RecipeType upgradeRecipeType;

    public override bool IsMet()
    {
        return true;
    }

    public override bool IsBuildingMet(Building b)
    {
        int level = b.LevelOfUpgrade( upgradeRecipeType );
        // With min 1 and max 2, levels 1 and 2 pass while 0 and 3 fail.
        return level >= minLevel && 
               level <= maxLevel;
    }

    public RequiredBuildingLevel( RecipeType upgradeType, int min, int max )
    {
        upgradeRecipeType = upgradeType;
        minLevel = min;
        maxLevel = max;
    }
}
