/*
 * Places a chosen natural resource over the cursor area through the shared place-resource tool.
 * Assign stores the item type; state loading, the cost calculation and Perform forward it with
 * actionPos and cursorToolRadius to the tool, and Perform charges the computed cost outside
 * creative mode. Layer 10 is admitted for raycasts in addition to the base layers.
 */
using UnityEngine;

/// Cursor action for using the PlaceResourceTool.
public class CursorActionPlaceAdminResources : CursorAction {
    /// <summary>
    /// Set by Assign; InternalClear resets it to None.
    /// </summary>
    public ItemType itemType;

    public CursorActionPlaceAdminResources (ItemType r) {
        Init();
        Assign(r);
    }

    public void Assign (ItemType type) {
        // Cleared first, since InternalClear sets itemType to None.
        InternalClear();
        itemType = type;
    }
    public override object Value () {
        return itemType;
    }

    public override string Label () {
        return TextDisplay.LabelForNaturalResource(itemType);
    }

    public override UnityEngine.Sprite IconSprite () {
        return IconManager.SpriteForNaturalResource(itemType);
    }

    protected override void InternalClear () {
        base.InternalClear();
        itemType = ItemType.None;
    }

    public override void LoadCurrentState () {
        CursorAction.c.placeResourceTool.LoadState(itemType, actionPos, CursorAction.c.cursorToolRadius);
    }
    
    protected override void PerformCalcTotalBuildCost () {
        // The tool must recompute before currentCost is read.
        CursorAction.c.placeResourceTool.CalcCurrentCost();
        totalBuildCost.AddList(CursorAction.c.placeResourceTool.currentCost);
    }

    public override void Perform () {
        base.Perform();
        CursorAction.c.placeResourceTool.PerformAction(itemType, actionPos, CursorAction.c.cursorToolRadius);
        // The sound is chosen for the spawned item type.
        SoundManager.PlaySoundEffect(SoundManager.EffectForSpawn(itemType));
        if (!GameManager.Instance.creativeMode) {
            // The cost calculated before Perform is subtracted, except in creative mode.
            GameManager.Instance.SubtractFromShared(totalBuildCost);
        }
    }

    public override InvalidReason TileActionResult (GridPos testPos) {
        // Base tile rules run first, then the resource placement rules; the first non-None reason
        // is returned.
        InvalidReason result = base.TileActionResult(testPos);
        if (result != InvalidReason.None) {
            return result;
        }
        result = PlaceResourceTool.PlaceResourceResult(itemType, testPos);
        if (result != InvalidReason.None) {
            return result;
        }
        return InvalidReason.None;
    }

    public override void LoadPreview () {
        CursorAction.c.cursorPreview.LoadPrimaryPreview(CursorAction.c.cursorPreview.blockCubePrefab);
    }

    public override bool AllowLayerRaycasts (int testLayer) {
        // Layer 10 is accepted here; every other layer is decided by the base class.
        if (testLayer == 10) {
            return true;
        } else {
            return base.AllowLayerRaycasts(testLayer);
        }
    }

    public override void DrawActionHighlights (TileHighlightManager hm) {
        hm.DrawPlaceResourceHighlightsForCursor();
    }

    public override void CalcPotentialLinks () {
        // Resource placement does not perform potential link calcs.
    }

    public override void CalcStaticAreasOfEffect (TileHighlightManager hm) {
        // Flags tiles matching the selected item type.
        hm.StaticFlagPlantingTargets(itemType);
    }
}
