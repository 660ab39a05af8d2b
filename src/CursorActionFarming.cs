/*
 * Applies a farming action over a square area centred on the cursor through the shared farming
 * tool. Assign stores the action; LoadCurrentState, the cost calculation and Perform each forward
 * that action, actionPos and cursorToolRadius to the tool. Target validation ignores buildings,
 * agents and unassigned targets and checks the tile itself only at radius 0, and the overlay layer
 * depends on whether the planted item matches the mining filter.
 */
using UnityEngine;

/// Cursor action for using the FarmingActionTool.
public class CursorActionFarming : CursorAction {
    /// <summary>
    /// Set by Assign; InternalClear resets it to None.
    /// </summary>
    public FarmingAction farmingAction;

    public CursorActionFarming (FarmingAction f) {
        Init();
        Assign(f);
    }

    public void Assign (FarmingAction type) {
        // Cleared before assigning, since InternalClear sets the action to None.
        InternalClear();
        farmingAction = type;
    }
    public override object Value () {
        return farmingAction;
    }
    public override bool IsAffectedByCursorSize () {
        // Opts this action into the cursor size, so the tool radius applies.
        return true;
    }

    protected override void InternalClear () {
        base.InternalClear();
        farmingAction = FarmingAction.None;
    }

    public override void LoadCurrentState () {
        CursorAction.c.farmingActionTool.LoadState(farmingAction, actionPos, CursorAction.c.cursorToolRadius);
    }
    
    protected override void PerformCalcTotalBuildCost () {
        // The tool must recompute before currentCost is read.
        CursorAction.c.farmingActionTool.CalcCurrentCost();
        totalBuildCost.AddList(CursorAction.c.farmingActionTool.currentCost);
    }

    public override void Perform () {
        base.Perform();
        CursorAction.c.farmingActionTool.PerformAction(farmingAction, actionPos, CursorAction.c.cursorToolRadius);
        SoundManager.PlaySoundEffect(SoundEffectType.PlaceFootPath);
    }

    public override InvalidReason TargetActionResult (CursorTarget target) {
        // Buildings and agents are ignored rather than reported invalid.
        if (null != target.building || null != target.agent) {
            return InvalidReason.Ignore;
        }
        if (!target.isAssigned) {
            return InvalidReason.Ignore;
        }
        // At radius 0 the single tile must pass the farming rules; larger radii are not rejected
        // here.
        if (CursorAction.c.cursorToolRadius == 0) {
            return TileActionResult(target.actionPosition);
        }
        return InvalidReason.None;
    }

    public override InvalidReason TileActionResult (GridPos testPos) {
        // Base tile rules run first, then the farming rules; the first non-None reason is
        // returned.
        InvalidReason result = base.TileActionResult(testPos);
        if (result != InvalidReason.None) {
            return result;
        }
        result = FarmingActionTool.FarmingResult(farmingAction, testPos);
        if (result != InvalidReason.None) {
            return result;
        }
        return InvalidReason.None;
    }

    public override void LoadPreview () {
        CursorAction.c.cursorPreview.LoadPrimaryPreview(CursorAction.c.cursorPreview.blockCubePrefab);
    }

    public override void UpdatePreviewDisplay () {
    }

    public override void DrawActionHighlights (TileHighlightManager hm) {
        // Center highlight
        float gridSize = 1f + (CursorAction.c.cursorToolRadius * 2f);
        hm.DrawAreaOfEffect(CursorAction.c.highlightedActionPos, gridSize, true, false);
        // Tile highlights
        if (CursorAction.c.highlightedActionPos.y >= GridPos.minOverlayLayer) {
            hm.DrawOverlayTiles(CursorAction.c.highlightedActionPos, CursorAction.c.cursorToolRadius);
        } else {
            hm.DrawTerrainTiles(CursorAction.c.cursorToolRadius);
        }
    }

    public override void CalcPotentialLinks () {
        // Tilling and similar don't perform potential link calcs.
    }

    public override void CalcStaticAreasOfEffect (TileHighlightManager hm) {
        ItemType plantMatch = Item.PlantedItemFromFarmingAction(farmingAction);
        hm.StaticFlagPlantingTargets(plantMatch);
    }

    public override StructureOverlayLayer RequiredOverlayLayer () {
        // Planted items that match the mining output filter need the Mining layer; all others use
        // Terrain.
        if (Item.MatchesFilterCache(Item.PlantedItemFromFarmingAction(farmingAction), ItemType.FilterMineOutput)) {
            return StructureOverlayLayer.Mining;
        }
        return StructureOverlayLayer.Terrain;
    }
}
