/*
 * Requirement that the base level reach at least requiredLevel, never met when the level is
 * Data.Disabled; buildings are not checked.
 */
using UnityEngine;

public class RequiredMinBaseLevel : Requirement
{
    public int requiredLevel;

    public RequiredMinBaseLevel( int level )
    {
        requiredLevel = level;
    }

    public override bool IsMet()
    {
        if( requiredLevel == Data.Disabled )
        {
            return false;
        }
        return GameManager.Instance.baseLevel >= requiredLevel;
    }

    public override bool IsBuildingMet( Building b )
    {
        return true;
    }

    public override string ToString()
    {
        // Displayed levels are one more than stored ones: stored 0 shows as Base Level 1.
        return string.Format( "Base Level " + (requiredLevel + 1) );
    }

    public string DisplayedLevel()
    {
        return TextDisplay.LocalizedNumber(requiredLevel + 1);
    }
}
