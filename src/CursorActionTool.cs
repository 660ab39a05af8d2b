/*
 * Sends each cursor hook to the helper that matches cursorTool, using the Is...Tool groups, so one
 * class serves many tools. For removal and terrain tools, LoadCurrentState hands the helper the
 * position and radius before AssessTarget asks for cost and validity. Perform then applies the
 * helper's change. Terrain tools keep pressHeight from the press, and terrain and grass keep
 * lastPerformPos so a held button changes each reached cell once. Of these tools, only the grass
 * branch of Perform subtracts totalBuildCost here.
 */
using System.Collections.Generic;
using UnityEngine;

/// Cursor action for a CursorTool: selecting (SelectionTool), moving (MoveTool), picking up moving
/// items, removing (RemoveResourceTool), shaping terrain (TerrainModificationTool), adding water
/// (WaterManager) and growing or cutting grass.
public class CursorActionTool : CursorAction {
    public CursorTool cursorTool;

    // Height the flatten tools hold to, taken when the button goes down.
    private float pressHeight;
    // Cell of the last terrain or grass change, so holding changes each cell once.
    private GridPos lastPerformPos;

    public CursorActionTool (CursorTool t) {
        Init();
        cursorTool = t;
    }

    public override object Value () {
        return cursorTool;
    }

    public override string Label () {
        return TextDisplay.LabelForCursorTool(cursorTool);
    }

    bool IsSelectionTool {
        // Select, SelectBlock and SelectColumn all go through the selection tool.
        get { return cursorTool == CursorTool.Select || cursorTool == CursorTool.SelectBlock || cursorTool == CursorTool.SelectColumn; }
    }

    bool IsRemoveTool {
        get {
            return cursorTool == CursorTool.RemoveBlock || cursorTool == CursorTool.RemoveBlockFilter || cursorTool == CursorTool.RemoveResource
                || cursorTool == CursorTool.BulldozeAll || cursorTool == CursorTool.SelectedForDestroy;
        }
    }

    bool IsTerrainTool {
        get {
            return cursorTool == CursorTool.BlockUp || cursorTool == CursorTool.BlockDown || cursorTool == CursorTool.FlattenUp
                || cursorTool == CursorTool.FlattenDown || cursorTool == CursorTool.ModifyTerrainHeight;
        }
    }

    bool IsGrassTool {
        get { return cursorTool == CursorTool.GrowGrass || cursorTool == CursorTool.CutGrass; }
    }

    /// The removal rule the remove tool applies: everything on the cell for the bulldoze tools.
    CursorTool RemoveToolType {
        get {
            if (cursorTool == CursorTool.BulldozeAll || cursorTool == CursorTool.SelectedForDestroy) {
                // BulldozeAll and SelectedForDestroy are passed on as RemoveBlock, while
                // RemoveResource and the filter tools pass through unchanged.
                return CursorTool.RemoveBlock;
            }
            return cursorTool;
        }
    }

    public override bool IsAffectedByCursorSize () {
        // Only removal, terrain and grass scale with cursorToolRadius; Water acts on the single
        // action cell.
        return IsRemoveTool || IsTerrainTool || IsGrassTool;
    }

    public override void OnHighlightChanged () {
        base.OnHighlightChanged();
        if (IsSelectionTool) {
            // The selection tool tracks the new highlight itself; the base call has already marked
            // the build preview stale.
            CursorAction.c.selectionTool.OnHighlightChanged();
        } else if (cursorTool == CursorTool.Move) {
            CursorAction.c.moveTool.OnHighlightChanged();
            // Links are only recomputed while the move tool reports isMovingEntities.
            if (CursorAction.c.moveTool.isMovingEntities) {
                CursorAction.c.moveTool.CalcPotentialCursorLinks();
            }
        }
    }

    public override void LoadCurrentState () {
        if (IsRemoveTool) {
            // The filter is taken from the hovered cell until the button goes down.
            CursorAction.c.removeResourceTool.LoadState(actionPos, CursorAction.c.cursorToolRadius, RemoveToolType, !CursorAction.c.IsActionHeld);
        } else if (IsTerrainTool) {
            int clampDirection;
            // The height depends on the tool, and for ModifyTerrainHeight on pressHeight from the
            // last press.
            float height = TargetHeight(out clampDirection);
            CursorAction.c.terrainModificationTool.LoadState(actionPos, height, clampDirection, CursorAction.c.cursorToolRadius);
        }
    }

    protected override void PerformCalcTotalBuildCost () {
        if (IsRemoveTool) {
            // The helper recomputes its cost on every call, so with a drag path the same current
            // cost is added once per previewed structure.
            CursorAction.c.removeResourceTool.CalcCurrentCost();
            totalBuildCost.AddList(CursorAction.c.removeResourceTool.currentCost);
        } else if (IsTerrainTool) {
            CursorAction.c.terrainModificationTool.CalcCurrentCost();
            totalBuildCost.AddList(CursorAction.c.terrainModificationTool.currentCost);
        } else if (IsGrassTool) {
            // Grass tools charge a fixed cached cost per action.
            totalBuildCost.AddList(Crafting.GetCachedCursorToolCost(cursorTool));
        }
    }

    protected override PreviewType BasePreviewType () {
        // While selecting, a purchasable terrain chunk under the cursor turns the preview into
        // RevealTerrain, but only when terrain purchases are allowed.
        if (IsSelectionTool && null != CursorAction.c.highlightedTarget.terrainContainer
            && CursorAction.c.highlightedTarget.terrainContainer.isPurchaseable
            && GameManager.Instance.allowTerrainPurchases) {
            return PreviewType.RevealTerrain;
        }
        return PreviewType.Default;
    }

    public override InvalidReason TargetActionResult (CursorTarget target) {
        if (IsSelectionTool) {
            // Any assigned target can be selected.
            return target.isAssigned ? InvalidReason.None : InvalidReason.Ignore;
        }
        if (cursorTool == CursorTool.Move) {
            return CursorAction.c.moveTool.TargetActionResult();
        }
        if (IsRemoveTool) {
            return CursorAction.c.removeResourceTool.TargetActionResult(target);
        }
        if (cursorTool == CursorTool.PickUpItem) {
            if (!target.isAssigned) {
                return InvalidReason.Ignore;
            }
            // Only a PhysicalItemMover can be picked up; other conveyors are incompatible.
            return target.conveyor is PhysicalItemMover ? InvalidReason.None : InvalidReason.TargetNotCompatibleWithAction;
        }
        if (IsTerrainTool || IsGrassTool || cursorTool == CursorTool.Water) {
            // These tools keep the base rule that the action tile must be on purchased land.
            return base.TargetActionResult(target);
        }
        // The camera and paint tools do nothing with a target.
        return target.isAssigned ? InvalidReason.TargetNotCompatibleWithAction : InvalidReason.Ignore;
    }

    public override void OnActionDown () {
        if (IsSelectionTool) {
            // Selection acts at once and returns, so PerformCursorAction is not called for it.
            CursorAction.c.selectionTool.PerformSelection(this);
            return;
        }
        if (IsRemoveTool) {
            CursorAction.c.removeResourceTool.OnActionDown();
            // firstBlockPosition records where the removal drag began.
            CursorAction.c.firstBlockPosition = CursorAction.c.highlightedActionPos;
        }
        if (IsTerrainTool) {
            int clampDirection;
            // pressHeight is captured before the first perform, so a held ModifyTerrainHeight
            // stroke flattens toward the height of the column first pressed.
            pressHeight = CurrentColumnHeight();
            TargetHeight(out clampDirection);
        }
        CursorAction.c.PerformCursorAction(this);
        // Recording the pressed cell stops OnActionHold from repeating the change on that same
        // cell.
        lastPerformPos = actionPos;
    }

    /// Removing keeps going while held; terrain and grass change each newly reached cell once;
    /// the other tools act on the press only.
    public override void OnActionHold () {
        if (IsRemoveTool) {
            CursorAction.c.PerformCursorAction(this);
        } else if ((IsTerrainTool || IsGrassTool) && !actionPos.Equals(lastPerformPos)) {
            CursorAction.c.PerformCursorAction(this);
            lastPerformPos = actionPos;
        }
    }

    public override void Perform () {
        base.Perform();
        if (cursorTool == CursorTool.Move) {
            CursorAction.c.moveTool.Perform();
        } else if (IsRemoveTool) {
            // The removal uses the state that LoadCurrentState gave the helper, over the current
            // radius.
            CursorAction.c.removeResourceTool.Perform(actionPos, CursorAction.c.cursorToolRadius);
            SoundManager.PlaySoundEffect(SoundEffectType.DestroyBlock);
        } else if (cursorTool == CursorTool.PickUpItem) {
            PickUpItem(CursorAction.c.highlightedTarget.conveyor as PhysicalItemMover);
        } else if (IsTerrainTool) {
            int clampDirection;
            float height = TargetHeight(out clampDirection);
            CursorAction.c.terrainModificationTool.ClampOrFillTerrainToWorldHeight(actionPos, height, clampDirection, CursorAction.c.cursorToolRadius);
            SoundManager.PlaySoundEffect(SoundEffectType.TerrainDig);
        } else if (cursorTool == CursorTool.Water) {
            WaterManager.Instance.AddWater(actionPos);
        } else if (IsGrassTool) {
            // Growing sets full grass (1) and cutting sets none (0). The cost is charged after the
            // change and skipped in creative mode.
            SetGrass(cursorTool == CursorTool.GrowGrass ? 1f : 0f);
            if (!GameManager.Instance.creativeMode) {
                GameManager.Instance.SubtractFromShared(totalBuildCost);
            }
        }
    }

    /// The moving item goes into the player's inventory.
    void PickUpItem (PhysicalItemMover mover) {
        if (null == mover) {
            return;
        }
        ItemCount carried = mover.GetItemCount();
        // A mover that carries nothing adds nothing to inventory but is still removed.
        if (carried.itemType != ItemType.None && carried.count > 0) {
            ItemList pickedUp = new ItemList();
            pickedUp.AddItem(carried.itemType, carried.count);
            GameManager.Instance.AddToShared(pickedUp);
            Menu.Instance.inventoryPanel.isStale = true;
        }
        mover.RemoveFromGame(true);
    }

    /// Sets the grass of the purchased columns in the tool's square where grass can grow.
    void SetGrass (float amount) {
        int radius = CursorAction.c.cursorToolRadius;
        // Walks a square with sides of 2*radius+1 centred on actionPos; a radius of 1 covers nine
        // columns.
        for (int x = -radius; x <= radius; x++) {
            for (int z = -radius; z <= radius; z++) {
                int worldX = actionPos.x + x;
                int worldZ = actionPos.z + z;
                TerrainColumn column = CursorAction.bm.GetTerrain(worldX, worldZ);
                // Cutting skips the CanGrassGrow check, so grass can be cleared from any purchased
                // column.
                if (null == column || !TerrainManager.HasPurchased(worldX, worldZ) || (amount > 0f && !column.CanGrassGrow())) {
                    continue;
                }
                TerrainContainer container = TerrainManager.GetContainerForGlobalCoord(worldX, worldZ);
                // The container stores grass in local coordinates, so the global cell is shifted
                // by the container's minimum corner. For example, world x 37 in a container
                // starting at 32 is local 5.
                int localX = worldX - container.minGridPosCoord.x;
                int localZ = worldZ - container.minGridPosCoord.z;
                container.SetGrassAmount(localX, localZ, amount);
                container.DrawProceduralTerrainTexture(localX, localZ);
            }
        }
    }

    float CurrentColumnHeight () {
        TerrainColumn column = CursorAction.bm.GetTerrain(actionPos.x, actionPos.z);
        // A missing column counts as height 0.
        return null != column ? column.globalMax : 0f;
    }

    /// The height the terrain tool works toward and how: raise by a block (up fills), lower by a
    /// block (down cuts), or flatten both ways (0) to the top or bottom of the targeted column or
    /// to the height where the press began.
    float TargetHeight (out int clampDirection) {
        TerrainColumn column = CursorAction.bm.GetTerrain(actionPos.x, actionPos.z);
        float blockHeight = GridPos.blockHeight;
        float max = null != column ? column.globalMax : 0f;
        float min = null != column ? column.globalMin : 0f;
        switch (cursorTool) {
        case CursorTool.BlockUp:
            clampDirection = GridData.dirUp;
            // With blockHeight 1 and a top of 2.4, BlockUp aims for 3 and FlattenUp also aims for
            // 3. At an exact top of 2, BlockUp still rises to 3 while FlattenUp stays at 2.
            return (Mathf.FloorToInt(max / blockHeight) + 1) * blockHeight;
        case CursorTool.BlockDown:
            clampDirection = GridData.dirDown;
            // With a bottom of 2.4, BlockDown aims for 2; at an exact bottom of 2 it goes down to
            // 1.
            return (Mathf.CeilToInt(min / blockHeight) - 1) * blockHeight;
        case CursorTool.FlattenUp:
            clampDirection = 0;
            return Mathf.CeilToInt(max / blockHeight) * blockHeight;
        case CursorTool.FlattenDown:
            clampDirection = 0;
            return Mathf.FloorToInt(min / blockHeight) * blockHeight;
        default:
            clampDirection = 0;
            // ModifyTerrainHeight, and any other tool reaching this branch, rounds pressHeight to
            // the nearest whole block.
            return Mathf.RoundToInt(pressHeight / blockHeight) * blockHeight;
        }
    }

    public override void RotateCursor (bool reverse) {
        if (cursorTool == CursorTool.Move) {
            // The move tool turns the carried entities itself, without changing cursorDir or
            // playing the rotate sound.
            CursorAction.c.moveTool.Rotate(reverse);
            return;
        }
        base.RotateCursor(reverse);
    }

    public override void UpdatePreviewDisplay () {
        if (IsSelectionTool) {
            CursorAction.c.selectionTool.UpdatePreviewDisplay();
        } else if (cursorTool == CursorTool.Move) {
            if (CursorAction.c.moveTool.isMovingEntities) {
                // When no entities are being moved, the move tool shows no preview.
                CursorAction.c.cursorPreview.PositionMovePreview();
            }
        } else {
            base.UpdatePreviewDisplay();
        }
    }

    public override void DrawActionHighlights (TileHighlightManager hm) {
        if (IsRemoveTool || IsTerrainTool || IsGrassTool) {
            // Area tools highlight the terrain tiles within the radius instead of the target's
            // parts.
            hm.DrawTerrainTiles(CursorAction.c.cursorToolRadius);
            return;
        }
        base.DrawActionHighlights(hm);
    }

    public override void Escape (bool isGlobalEscape) {
        // Escape while moving entities only cancels the move; a second Escape leaves the tool.
        if (cursorTool == CursorTool.Move && CursorAction.c.moveTool.isMovingEntities) {
            CursorAction.c.moveTool.ResetMoveAction();
            return;
        }
        base.Escape(isGlobalEscape);
    }
}
