using System.Collections.Generic;
using UnityEngine;

/// Base of what the cursor does at the highlighted position: validity, cost, preview and the
/// action itself. Subclasses call Init() from their constructors.
public class CursorAction {
    public static CustomCursor c { get { return CustomCursor.Instance; } }
    public static BlockManager bm { get { return BlockManager.Instance; } }

    /// Position the action applies to. Set from the highlighted target; a subclass may move it
    /// (e.g. onto a train's free hitch) in OnHighlightChanged.
    public GridPos actionPos;
    /// Cost of performing the action at the current target, recalculated by CalcTotalBuildCost.
    public ItemList totalBuildCost;
    /// Number of structures the cost covers: the length of an active drag path, otherwise 1.
    public int structurePreviewCount;
    /// Extra structures placed alongside the main one (connectors, pipe links).
    public List<AdditionalStructure> additionalStructures;
    /// Set when the next placement should paste the copied properties even without control held.
    public bool forcePaste;
    public InvalidReason invalidReason;
    public SelectionResult selectionResult;
    /// The preview type for the current target; starts from BasePreviewType on each assessment.
    public PreviewType derivedPreviewType;

    /// True while the action targets another entity for the selection (a drop-off, pick-up,
    /// harvest, supply, move or logic link) rather than acting on the tile itself.
    public bool isTargetingAction {
        get {
            switch (derivedPreviewType) {
                case PreviewType.AddLogicLink:
                case PreviewType.RemoveLogicLink:
                case PreviewType.SelectSensorOffset:
                case PreviewType.RemoveSensorOffset:
                case PreviewType.Move:
                case PreviewType.ItemDropoff:
                case PreviewType.ItemPickup:
                case PreviewType.Harvest:
                case PreviewType.Supply:
                case PreviewType.AttachToParentMover:
                    return true;
                default:
                    return false;
            }
        }
    }

    protected void Init () {
        totalBuildCost = new ItemList();
        additionalStructures = new List<AdditionalStructure>();
        InternalClear();
    }

    /// Resets the per-target state; subclasses also reset their assigned value.
    protected virtual void InternalClear () {
        actionPos = default(GridPos);
        totalBuildCost.Clear();
        structurePreviewCount = 0;
        additionalStructures.Clear();
        forcePaste = false;
        invalidReason = InvalidReason.None;
        selectionResult = SelectionResult.None;
        derivedPreviewType = PreviewType.None;
    }

    /// Underlying assigned value of the action (a StructureType, ItemType, FarmingAction...).
    public virtual object Value () {
        return null;
    }

    public virtual string Label () {
        return TextDisplay.GetLabel(Value());
    }

    /// Title of the context tips: what the action works with.
    public string GetHeader () {
        return TextDisplay.GetLabel(Value());
    }

    public virtual Sprite IconSprite () {
        return IconManager.GetSprite(Value());
    }

    /// Label of the alternate cursor, or null when the action has none.
    public virtual string AltCursorLabel () {
        return null;
    }

    public virtual void OnAltCursorPressed () {
    }

    protected virtual PreviewType BasePreviewType () {
        return PreviewType.Default;
    }

    /// Whether the cursor tool radius widens the action to an area.
    public virtual bool IsAffectedByCursorSize () {
        return false;
    }

    /// Overlay layer that must be shown while the action is assigned; None keeps the current one.
    public virtual StructureOverlayLayer RequiredOverlayLayer () {
        return StructureOverlayLayer.None;
    }

    /// Re-evaluates the action for a newly highlighted target. The order matters: the position is
    /// set before the highlight hook (which may move it), the tool state before the cost, and the
    /// cost before the validity.
    public void AssessTarget (CursorTarget target) {
        actionPos = target.actionPosition;
        derivedPreviewType = BasePreviewType();
        OnHighlightChanged();
        LoadCurrentState();
        CalcTotalBuildCost();
        invalidReason = TargetActionResult(target);
        if (!target.isAssigned || invalidReason == InvalidReason.Ignore) {
            selectionResult = SelectionResult.None;
        } else if (invalidReason == InvalidReason.None) {
            selectionResult = SelectionResult.Valid;
        } else {
            selectionResult = SelectionResult.Invalid;
        }
    }

    /// The highlight moved: the preview has to be rebuilt for the new target.
    public virtual void OnHighlightChanged () {
        c.cursorPreview.isBuildPreviewStale = true;
    }

    /// Loads the tool that performs the action with the current position (area tools only).
    public virtual void LoadCurrentState () {
    }

    /// Clears totalBuildCost and adds the cost once per structure in the preview: each structure
    /// of an active drag path, otherwise a single one.
    public void CalcTotalBuildCost () {
        totalBuildCost.Clear();
        structurePreviewCount = 1;
        if (c.structureDragDirection != StructureDragDirection.None
            && c.structureDragDirection != StructureDragDirection.Origin
            && c.pathPlannerItems.Count > 1) {
            structurePreviewCount = c.pathPlannerItems.Count;
        }
        for (int i = 0; i < structurePreviewCount; i++) {
            PerformCalcTotalBuildCost();
        }
    }

    /// Adds the cost of one placement to totalBuildCost; free by default.
    protected virtual void PerformCalcTotalBuildCost () {
    }

    /// Pressing places once.
    public virtual void OnActionDown () {
        c.PerformCursorAction(this);
    }

    /// Holding keeps placing as the cursor moves.
    public virtual void OnActionHold () {
        c.PerformCursorAction(this);
    }

    /// Subclasses call this first: any performed action changes the world, so the save is stale.
    public virtual void Perform () {
        GameManager.Instance.isSaveFileStale = true;
    }

    /// Validity for the target as a whole; by default the action's own tile decides, and an
    /// unassigned target is ignored.
    public virtual InvalidReason TargetActionResult (CursorTarget target) {
        if (!target.isAssigned) {
            return InvalidReason.Ignore;
        }
        return TileActionResult(actionPos);
    }

    /// Validity for a single tile; the base rule is that the land has been purchased.
    public virtual InvalidReason TileActionResult (GridPos testPos) {
        return BlockValidator.CalcValidityGlobal(testPos);
    }

    public PreviewActionResult PreviewTileActionResult (GridPos testPos) {
        if (TileActionResult(testPos) == InvalidReason.None) {
            return PreviewActionResult.Valid;
        }
        return PreviewActionResult.Invalid;
    }

    /// Raycasts accept the terrain (0), buildings (9) and the layers 8 and 12 by default; the
    /// resource (10) and axis-lock or perch (13, 14) layers only for the actions that use them.
    public virtual bool AllowLayerRaycasts (int testLayer) {
        return testLayer == 0 || testLayer == 8 || testLayer == 9 || testLayer == 12;
    }

    /// Turns the cursor a quarter turn, counter-clockwise when reversed.
    public virtual void RotateCursor (bool reverse) {
        c.cursorDir = GridData.Rotate(c.cursorDir, reverse ? -1 : 1);
        c.derivedPlacementDir = c.cursorDir;
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
        c.TriggerPreviewRefresh();
    }

    /// No primary preview by default.
    public virtual void LoadPreview () {
    }

    /// Shows the primary preview at the highlighted position, facing the placement direction.
    public virtual void UpdatePreviewDisplay () {
        c.cursorPreview.PositionBuildPreview(OffsetType.None);
    }

    /// Highlights the parts of the target under the cursor.
    public virtual void DrawActionHighlights (TileHighlightManager hm) {
        hm.DrawHighlightsForCursorTarget(c.highlightedTarget);
    }

    /// Adds the entities the action would link to (c.ancillaryHighlightedEntities); none by default.
    public virtual void CalcPotentialLinks () {
    }

    /// Flags the positions the action's area of effect covers; none by default.
    public virtual void CalcStaticAreasOfEffect (TileHighlightManager hm) {
    }

    /// Leaves the action and goes back to selecting.
    public virtual void Escape (bool isGlobalEscape) {
        c.RevertToSelect();
    }
}
