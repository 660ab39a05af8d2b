/*
 * Decides how a buildable thing should appear: Hidden, LockedByRequirements, Available, or None
 * when the input can't be classified. GetAvailability sorts the input by runtime type, either an
 * EntityId by its type field or a raw BuildingType, StructureType, CursorTool, FarmingAction,
 * NaturalResource or ItemType value, and hands it to the matching per-kind method. The per-kind
 * methods mostly share one order: an enabled check that yields Hidden, then a creative, debug or
 * ignore-research bypass that yields Available, then a Research requirement list where the first
 * unmet entry yields LockedByRequirements. Because the enabled check comes before the bypass, a
 * disabled object stays hidden even in creative mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnlockManager
{
    /// <summary>
    /// A null input gives None. An EntityId is routed by its type field, so an EntityId of type
    /// Structure goes to GetStructureAvailability(entity.AsStructure). A bare ItemType is treated
    /// as an item conveyor, not as a farmable item.
    /// </summary>
    public static BuildObjectAvailability GetAvailability( object buildObject  )
    {
        if ( null == buildObject )
        {
            return BuildObjectAvailability.None;
        }

        EntityId entity;
        if ( buildObject is EntityId )
        {
            entity = (EntityId)buildObject;
            switch ( entity.type )
            {
                case EntityType.Building: return GetBuildingAvailability( entity.AsBuilding );
                case EntityType.Structure: return GetStructureAvailability( entity.AsStructure );
                case EntityType.CursorTool: return GetCursorToolAvailability( entity.AsCursorTool );
                case EntityType.FarmingAction: return GetFarmingActionAvailability( entity.AsFarmingAction );
                case EntityType.ItemConveyor: return GetItemConveyorAvailability( entity.AsItemConveyor );
                case EntityType.NaturalResource: return GetNaturalResourceAvailability( entity.AsNaturalResource );

                // The break leaves the switch without returning, so control falls through to the
                // final log below and the result is None, after two error logs.
                default: Debug.LogError( "No entity availability calculated " + entity ); break;
            }
        }
        else if ( buildObject is BuildingType )
        {
            BuildingType t = (BuildingType)buildObject;
            return GetBuildingAvailability( t );
        }
        else if ( buildObject is StructureType )
        {
            StructureType t = (StructureType)buildObject;
            return GetStructureAvailability( t );
        }
        else if ( buildObject is CursorTool )
        {
            CursorTool t = (CursorTool)buildObject;
            return GetCursorToolAvailability( t );
        }
        else if ( buildObject is FarmingAction )
        {
            FarmingAction t = (FarmingAction)buildObject;
            return GetFarmingActionAvailability( t );
        }
        else if ( buildObject is NaturalResource )
        {
            NaturalResource t = (NaturalResource)buildObject;
            return GetNaturalResourceAvailability( t );
        }
        else if ( buildObject is ItemType )
        {
            ItemType t = (ItemType)buildObject;
            return GetItemConveyorAvailability( t );
        }
        
        Debug.LogError( "No availability specified for " + buildObject );
        return BuildObjectAvailability.None;
    }

    /// <summary>
    /// Enabled and base rules run before the creative bypass, so they apply in every mode.
    /// </summary>
    public static BuildObjectAvailability GetBuildingAvailability( BuildingType t )
    {
        if ( !Building.IsEnabled( t ) )
        {
            return BuildObjectAvailability.Hidden;
        }

        // Only one base
        if ( BuildingType.Base == t )
        {
            // With one Base already built, a second Base is hidden even in creative mode.
            if ( 1 <= BuildingManager.Instance.NumBuildingsOfType( t ) )
            {
                return BuildObjectAvailability.Hidden;
            }
        }
        else
        {
            // Show entries if there is a base or creative mode
            if (!GameManager.Instance.creativeMode && BuildingManager.Instance.NumBuildingsOfType( BuildingType.Base ) == 0 ) 
            {
                return BuildObjectAvailability.Hidden;
            }
        }

        // Any one of the three flags skips the temple and research checks below.
        if ( GameManager.Instance.creativeMode || DebugCommands.everythingUnlocked || GameManager.Instance.ignoreResearchRequirements )
        {
            return BuildObjectAvailability.Available;
        }

        // With temple building turned off, each of the four temples is Available until one of that
        // type exists and Hidden after that, without consulting research.
        if ( !GameManager.enableBuildTemples )
        {
            if ( t == BuildingType.FireTemple || t == BuildingType.WaterTemple || t == BuildingType.EarthTemple || t == BuildingType.AirTemple )
            {
                if ( BuildingManager.Instance.NumBuildingsOfType( t ) == 0 )
                {
                    return BuildObjectAvailability.Available;
                }
                else
                {
                    return BuildObjectAvailability.Hidden;
                }
            }
        }

        // All requirements must be met; an empty list gives Available.
        List<Requirement> requirements = Research.RequirementsForBuilding( t );
        
        for ( int i = 0; i < requirements.Count; i++ )
        {
            if ( !requirements[i].IsMet() )
            {
                return BuildObjectAvailability.LockedByRequirements;
            }
        }

        return BuildObjectAvailability.Available;
    }
    
    public static BuildObjectAvailability GetStructureAvailability( StructureType t )
    {
        if ( !Structure.IsEnabled( t ) )
        {
            return BuildObjectAvailability.Hidden;
        }

        // A structure can be enabled yet still hidden when IsBuildable is false.
        if ( !Structure.IsBuildable( t ))
        {
            return BuildObjectAvailability.Hidden;
        }
        
        if ( GameManager.Instance.creativeMode || DebugCommands.everythingUnlocked || GameManager.Instance.ignoreResearchRequirements )
        {
            return BuildObjectAvailability.Available;
        }

        List<Requirement> requirements = Research.RequirementsForStructure( t );

        foreach ( Requirement r in requirements )
        {
            if ( !r.IsMet() )
            {
                return BuildObjectAvailability.LockedByRequirements;
            }
        }

        return BuildObjectAvailability.Available;
    }
    public static BuildObjectAvailability GetCursorToolAvailability( CursorTool t )
    {
        // The result here depends on def.enabled alone: false gives Hidden, and both later paths
        // give Available.
        CursorToolDef def = Crafting.GetCachedCursorTool( t );
        if ( !def.enabled )
        {
            return BuildObjectAvailability.Hidden;
        }

        if ( GameManager.Instance.creativeMode || DebugCommands.everythingUnlocked )
        {
            return BuildObjectAvailability.Available;
        }

        return BuildObjectAvailability.Available;
    }

    public static BuildObjectAvailability GetFarmingActionAvailability( FarmingAction t )
    {
        FarmingActionDef def = Crafting.GetCachedFarmingAction( t );
        if ( !def.enabled )
        {
            return BuildObjectAvailability.Hidden;
        }

        if ( GameManager.Instance.creativeMode || DebugCommands.everythingUnlocked || GameManager.Instance.ignoreResearchRequirements )
        {
            return BuildObjectAvailability.Available;
        }

        // Items that are planted are controlled through itemconversions for research
        ItemType plantedItem = Item.PlantedItemFromFarmingAction( t );
        // ItemType.None means the action plants nothing, so the item check is skipped. This check
        // runs after the bypass, so in creative mode the action is Available even when its planted
        // item is disabled.
        if ( ItemType.None != plantedItem )
        {
            if ( !Item.IsEnabled( plantedItem ))
            {
                return BuildObjectAvailability.Hidden;
            }
        }

        List<Requirement> requirements = Research.RequirementsForItemFarming( t );
        
        for ( int i = 0; i < requirements.Count; i++ )
        {
            if ( !requirements[i].IsMet() )
            {
                return BuildObjectAvailability.LockedByRequirements;
            }
        }

        return BuildObjectAvailability.Available;
    }

    public static BuildObjectAvailability GetNaturalResourceAvailability( NaturalResource r )
    {
        // Unlike the other kinds, there is no cached def here; the enabled state is looked up
        // through the generic EntityId wrapper.
        if ( !Crafting.IsEntityEnabled( EntityId.FromNaturalResource( r ) ) )
        {
            return BuildObjectAvailability.Hidden;
        }

        if ( GameManager.Instance.creativeMode || DebugCommands.everythingUnlocked ||
            GameManager.Instance.ignoreResearchRequirements )
        {
            return BuildObjectAvailability.Available;
        }

        List<Requirement> requirements = Research.RequirementsForNaturalResource( r );

        for ( int i = 0; i < requirements.Count; i++ )
        {
            if ( !requirements[i].IsMet() )
            {
                return BuildObjectAvailability.LockedByRequirements;
            }
        }

        return BuildObjectAvailability.Available;
    }

    public static BuildObjectAvailability GetItemConveyorAvailability( ItemType t )
    {
        ItemConveyorDef def = Crafting.GetCachedItemConveyor( t );
        if ( !def.enabled )
        {
            return BuildObjectAvailability.Hidden;
        }

        if ( GameManager.Instance.creativeMode || DebugCommands.everythingUnlocked ||
            GameManager.Instance.ignoreResearchRequirements )
        {
            return BuildObjectAvailability.Available;
        }

        List<Requirement> requirements = Research.RequirementsForItemConveyor( t );

        for ( int i = 0; i < requirements.Count; i++ )
        {
            if ( !requirements[i].IsMet() )
            {
                return BuildObjectAvailability.LockedByRequirements;
            }
        }

        return BuildObjectAvailability.Available;
    }
}
