/*
 * Turns a farming action at a cursor position into a set of target grid positions, prices them and
 * applies the action to each one that passes validation. LoadState fills tempGridPosSet and sets
 * currentAction, which CalcCurrentCost and IsValidActionTarget then read, so it must run first.
 * FarmingResult is the shared per-position test: it is used both when pricing and when acting, so
 * the charged positions and the changed positions go through the same check. PerformAction runs
 * the whole chain in order: load, price, afford check, payment, per-target action, then one
 * metadata queue flush.
 */
using System.Collections.Generic;
using UnityEngine;

public class FarmingActionTool
{
    /// <summary>
    /// Reused between calls and cleared in LoadState; as a set, a position added twice is counted
    /// and acted on only once.
    /// </summary>
    HashSet<GridPos> tempGridPosSet;
    public ItemList currentCost;
    FarmingAction currentAction;

    /// <summary>
    /// Reads BlockManager.Instance on every access rather than caching it.
    /// </summary>
    BlockManager bm { get { return BlockManager.Instance; } } // semi query to get latest access point

    public FarmingActionTool()
    {
        currentCost = new ItemList();
        tempGridPosSet = new HashSet<GridPos>();
    }
        

    public void LoadState(FarmingAction action, GridPos actionPos, int actionRadius)
    {
        currentAction = action;

        // make up a set of positions
        tempGridPosSet.Clear();

        // A radius of zero keeps actionPos exactly, skipping the purchase filter and layer
        // adjustment below; FarmingResult still rejects unpurchased terrain later.
        if (actionRadius == 0) // as below but testing for NOT inclusive
        {
            tempGridPosSet.Add(actionPos);
            return;
        }

        // Builds a square of side 2r+1: radius 1 gives x and z offsets of -1..1, so up to 9
        // columns. The inner loop variable named y offsets z.
        for (int x = -actionRadius; x <= actionRadius; ++x)
        {
            for (int y = -actionRadius; y <= actionRadius; ++y)
            {
                var coord = new Coord(actionPos.x + x, actionPos.z + y);

                // skip to not buy
                if (!TerrainManager.HasPurchased(coord.x, coord.z))
                    continue;

                int yLayer;
                // Overlay selections keep the cursor's y for every column, while ground selections
                // snap each column to its own lowest terrain block, so uneven ground still gets
                // one target per column.
                if (actionPos.y >= GridPos.minOverlayLayer)
                    yLayer = actionPos.y; // overlay selection as above at a point
                else
                    yLayer = bm.GetTerrainGlobalMinY(coord.x, coord.z); // ground layer

                tempGridPosSet.Add(new GridPos(coord.x, yLayer, coord.z));
            }
        }
    }        


    public void CalcCurrentCost()
    {
        currentCost.Clear();
        if (GameManager.Instance.creativeMode) // no cost
            return;

        // The single-target cost is added once per valid target: 5 valid positions out of 9 add it
        // five times.
        var singleCost = Crafting.GetCachedFarmingCost(currentAction); // use cache check for a single to skip checking for multiples and to not plant over existing 

        foreach (var i in tempGridPosSet)
        {
            if (IsValidActionTarget(i))
                currentCost.AddList(singleCost);
        }
    }


    public bool IsValidActionTarget(GridPos p)
    {
        // same as performing action
        return FarmingResult(currentAction, p) == InvalidReason.None;
    }


    /// <summary>
    /// Returns the first failing reason in order: unpurchased terrain, then the category checks,
    /// then nav occupation; None means the action can be applied.
    /// </summary>
    public static InvalidReason FarmingResult(FarmingAction farmingAction, GridPos testPos)
    {
        if (!TerrainManager.HasPurchased(testPos.x, testPos.z))
            return InvalidReason.TerrainNotPurchasedYet;

        var bm = BlockManager.Instance;
        var block = bm.GetBlock(testPos);

        var category = GetFarmingCategory(farmingAction);
        if (category == FarmingCategory.Maintenance)
        {
            // Water and fertilizer need a FarmTile whose matching amount is zero; any positive
            // amount counts as AlreadyFull.
            if (farmingAction == FarmingAction.ApplyWater || farmingAction == FarmingAction.ApplyFertilizer) // optional with water
            {
                // make sure right structure is there
                if (block == null || block.structure == null || block.structure.type != StructureType.FarmTile)
                    return InvalidReason.RequiresFarmTile;

                var farmTile = (FarmTile)block.structure;
                if (farmingAction == FarmingAction.ApplyWater && farmTile.waterAmount.currentValue > 0f)
                    return InvalidReason.AlreadyFull;
                else if (farmingAction == FarmingAction.ApplyFertilizer && farmTile.fertilizerAmount.currentValue > 0f)
                    return InvalidReason.AlreadyFull;
            }
            else if (farmingAction == FarmingAction.ApplyPickaxe)
            {
                // find gemGarden which has localPickaxeAmount
                if (block == null || block.itemSource == null || block.itemSource.localPickaxeAmount == null)
                    return InvalidReason.InvalidTriggerTarget;
                        
                // The pickaxe targets the block's item source rather than its structure and is
                // refused while its amount is above zero.
                if (block.itemSource.localPickaxeAmount.currentValue > 0f)
                    return InvalidReason.AlreadyFull;
            }
        }
        else
        {
            // using blockupdate no longer accomodates infra
            var itemType = Item.PlantedItemFromFarmingAction(farmingAction);
            var requiredStructureType = Item.RequiredPlantStructure(farmingAction);

            // just update based on ore from mine if mined -> required type is a hack attached to item mapping
            if (testPos.y == 1300 && Item.MatchesFilterCache(itemType, ItemType.FilterMineOutput)) // could miss if actually within non-mined range
                requiredStructureType = StructureType.None;

            // Each planter type must sit in the block's main structure slot, else a type-specific
            // Requires reason is returned; any other required type, including None set above at y
            // 1300, skips these checks.
            if (requiredStructureType == StructureType.FarmTile)
            {
                // check for FarmTile as an extra condition to working
                if (block == null || block.structure == null || block.structure.type != requiredStructureType)
                    return InvalidReason.RequiresFarmTile;
            }
            else if (requiredStructureType == StructureType.TreePlanter)
            {
                // check for TreePlanter as an extra condition to working
                if (block == null || block.structure == null || block.structure.type != requiredStructureType)
                    return InvalidReason.RequiresTreePlanter;
            }
            else if (requiredStructureType == StructureType.OmniPlanter)
            {
                // check for OmniPlanter as an extra condition to working
                if (block == null || block.structure == null || block.structure.type != requiredStructureType)
                    return InvalidReason.RequiresOmniPlanter;
            }

            // At y 1300 any existing item source blocks planting; elsewhere any entity other than
            // the required structure does, so the FarmTile or planter itself does not count as
            // occupying.
            if (testPos.y == 1300)
            {
                if (block != null && block.itemSource != null)
                    return InvalidReason.Occupied; // only supporting one ore item per overlay layer 
            }
            else
            {
                if (block != null && block.HasAnyGameEntityExcept(requiredStructureType))
                    return InvalidReason.Occupied;
            }
        }

        // nav data as a loose test for occupation which could be various
        var agentData = NavManager.Instance.GetData(testPos);
        // Applies to every category, including maintenance actions.
        if (agentData != null && agentData.IsOccupiedRecursive())
            return InvalidReason.Occupied;

        return InvalidReason.None;
    }


    public static bool IsMaintenanceAction(FarmingAction testActionType)
    {
        return testActionType == FarmingAction.ApplyWater || testActionType == FarmingAction.ApplyFertilizer || testActionType == FarmingAction.ApplyPickaxe;
    }
        

    public static FarmingCategory GetFarmingCategory(FarmingAction testActionType)
    {
        // Maintenance is tested before the switch; actions not listed fall through to None, which
        // FarmingResult handles on the planting branch.
        if (IsMaintenanceAction(testActionType))
            return FarmingCategory.Maintenance;

        switch (testActionType)
        {
            case FarmingAction.PlaceGrain:
            case FarmingAction.PlaceHerb:
            case FarmingAction.PlaceSugar:
            case FarmingAction.PlaceBerries:
            case FarmingAction.PlaceCarrot:
            case FarmingAction.PlacePotato:
            case FarmingAction.PlaceTomato:
            case FarmingAction.PlaceCotton:
            case FarmingAction.PlaceCactusFruit:
            case FarmingAction.PlaceDragonFruit:
                return FarmingCategory.Crops;

            case FarmingAction.PlaceApple:
            case FarmingAction.PlacePear:
            case FarmingAction.PlaceWood:
                return FarmingCategory.Trees;

            case FarmingAction.ProspectStone:
            case FarmingAction.ProspectCoal:
            case FarmingAction.ProspectIronOre:
            case FarmingAction.ProspectGoldOre:
            case FarmingAction.ProspectMana:
            case FarmingAction.ProspectGemRed:
            case FarmingAction.ProspectGemYellow:
            case FarmingAction.ProspectGemAqua:
            case FarmingAction.ProspectGemPurple:
                return FarmingCategory.Prospecting;

            case FarmingAction.PlaceStone:
            case FarmingAction.PlaceCoal:
            case FarmingAction.PlaceIronOre:
            case FarmingAction.PlaceGoldOre:
            case FarmingAction.PlaceMana:
            case FarmingAction.PlaceGemRed:
            case FarmingAction.PlaceGemYellow:
            case FarmingAction.PlaceGemAqua:
            case FarmingAction.PlaceGemPurple:
                return FarmingCategory.OrePlanting;
        }

        return FarmingCategory.None;
    }


    /// <summary>
    /// Price and payment are settled before any target changes; if the cost can't be afforded, a
    /// message is shown and nothing is modified.
    /// </summary>
    public void PerformAction(FarmingAction action, GridPos actionPos, int actionRadius)
    {
        this.LoadState(action, actionPos, actionRadius);

        CalcCurrentCost(); // get cost for multiple targets as well as the filled parameter
        if (!GameManager.CanPlayerAfford(currentCost))
        {
            Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
            return;
        }

        // Creative mode leaves currentCost empty and skips the subtraction.
        if (!GameManager.Instance.creativeMode)
            GameManager.Instance.SubtractFromShared(currentCost);

        foreach (var i in tempGridPosSet)
        {
            if (IsValidActionTarget(i))
            {
                // Maintenance is applied through the block's structure and is skipped where the
                // block has none.
                if (GetFarmingCategory(currentAction) == FarmingCategory.Maintenance)
                {
                    var block = bm.GetBlock(i);
                    if (block != null && block.structure != null)
                        BlockManager.TryApplyFarmingAction(block.structure, currentAction);
                }
                else
                {
                    // Planting creates an ungrown item source, then queues metadata for the
                    // position and for linkable buildings so their state refreshes.
                    ItemType newItem = Item.PlantedItemFromFarmingAction(currentAction);
                    bm.CreateUngrownItemSource(newItem, i);
                    bm.TryQueueMetadata(i); // force prospecting to refresh 
                    BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(newItem, i);
                }
            }
        }

        // The queue is flushed once after all targets rather than per target.
        bm.ProcessMetadataQueue();
    }
}
