/*
 * Requirement on the game's base level, either an exact match or an inclusive range, chosen by
 * constructor; the per-building check always passes.
 */
using UnityEngine;

public class RequiredExactBaseLevel : Requirement
{
    private bool isRange;
    private int requiredBaseLevel;
    private int maxBaseLevel;

    // constructor has incomplete require range of base level
    public RequiredExactBaseLevel( int level )
    {
        requiredBaseLevel = level;
        maxBaseLevel = 0;
        isRange = false;
    }

    // constructor has complete require range of base level
    public RequiredExactBaseLevel( int minLevelInclusive, int maxLevelInclusive )
    {
        requiredBaseLevel = minLevelInclusive;
        maxBaseLevel = maxLevelInclusive;
        isRange = true;
    }

    public override bool IsMet()
    {
        // A required level equal to Data.Disabled fails the requirement whatever the base level.
        if( requiredBaseLevel == Data.Disabled )
        {
            return false;
        }
        if( isRange )
            return GameManager.Instance.baseLevel >= requiredBaseLevel && GameManager.Instance.baseLevel <= maxBaseLevel;
        return GameManager.Instance.baseLevel == requiredBaseLevel;
    }

    public override bool IsBuildingMet( Building b )
    {
        return true;
    }
}
