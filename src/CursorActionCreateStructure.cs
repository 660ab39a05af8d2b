/*
 * Places structures from the cursor, either one at a time or as a dragged path or pipe run. Assign
 * derives a cursor type (Block, Pipe or Default) from the structure type, and most later methods
 * branch on that type. Pressing the action either anchors a drag at the highlighted position or
 * places at once; Perform then builds the dragged path or creates one structure, charging shared
 * resources outside creative mode. For path structures that use a specified path direction, the
 * pathDir and pathDirIndex set by RotateCursor feed EvaluateSpecifiedPath, validation, preview and
 * creation. CalcPotentialLinks fills connectorModifier, which LoadPreview and Perform later read
 * for connectors.
 */
using UnityEngine;

/// Cursor action for placing one or more instances of a Structure.
public class CursorActionCreateStructure : CursorAction {
    /// <summary>
    /// Set by Assign; InternalClear resets it to None.
    /// </summary>
    public StructureType structureType;
    /// <summary>
    /// Derived from structureType in Assign and read by BasePreviewType, OnActionDown,
    /// OnActionHold, UpdatePreviewDisplay and DrawActionHighlights to choose their branch.
    /// </summary>
    public StructureCursorType structureCursorType;

    // Only applicable to certain path structures
    private AutoPathType pathType;
    /// <summary>
    /// Passed to GetPathEvaluation, CalcValidityStructure and CreateStructureFromCursor. Here it is
    /// assigned only in RotateCursor, from PathDirForRotationIndex; a value of -1 makes
    /// RotateCursor switch to the alternate cursor instead of rotating.
    /// </summary>
    private int pathDir;
    /// <summary>
    /// Rotation step that RotateCursor advances; it wraps over 0 to 7 when drag auto-pathing is on
    /// and over 1 to 8 otherwise.
    /// </summary>
    private int pathDirIndex;

    // Only applicable to specific connector structures
    private int connectorModifier;

    /// Constructor.
    /// @param s Corresponding StructureType value.
    public CursorActionCreateStructure (StructureType s) {
        // Init runs before Assign, so Assign's InternalClear acts on an initialised action.
        Init();
        Assign(s);
    }

    /// Change out the assigned value.
    /// @param type The new StructureType.
    public void Assign (StructureType type) {
        // InternalClear sets structureType to None, so it has to run before the new type is
        // stored.
        InternalClear();
        structureType = type;
        // The block check comes first, so a type that would qualify as both block and pipe gets
        // the Block cursor.
        if (Structure.UsesBlockCursor(structureType)) {
            structureCursorType = StructureCursorType.Block;
        } else if (Structure.IsPipe(structureType)) {
            structureCursorType = StructureCursorType.Pipe;
        } else {
            structureCursorType = StructureCursorType.Default;
        }
    }

    /// Label of the action.
    public override string Label () {
        return TextDisplay.Text("Build");
    }

    /// Underlying assigned value of the action.
    public override object Value () {
        return structureType;
    }

    public override void OnAltCursorPressed () {
        // The alt pairs are symmetric, so pressing the alt key twice returns to the original
        // structure.
        StructureType altType = AltStructureType(structureType);
        // Check if there is an assigned alt StructureType.
        if (altType != StructureType.None) {
            // Inform of the structure change.
            Assign(altType);
        }
    }

    public override void OnHighlightChanged () {
        // Only re-evaluated while no drag has moved past its origin; during a real drag the path
        // is built from the drag instead.
        if (IsPlacingSingleSpecifiedPathDir()) {
            EvaluateSpecifiedPath();
        }
        // Flag the preview to recalculate
        CursorAction.c.cursorPreview.isBuildPreviewStale = true;
    }

    void EvaluateSpecifiedPath () {
        // Uses the foundation data at the highlighted position to pick the path variant and
        // placement direction for the current pathDir.
        GroundFillData foundData = BlockManager.Instance.FoundationDataForPos(CursorAction.c.highlightedTarget.actionPosition);
        PathEvaluation eval = MultiPath.GetPathEvaluation(structureType, CursorAction.c.highlightedTarget.actionPosition, pathDir, foundData);
        pathType = eval.pathType;
        CursorAction.c.cursorDir = eval.placeDir;
        // Copied so that validation, preview rotation and Perform all use the evaluated direction.
        CursorAction.c.derivedPlacementDir = CursorAction.c.cursorDir;
    }
    /// <summary>
    /// True only for path types that use the specified-direction cursor, and only while the drag
    /// direction is None or still at Origin.
    /// </summary>
    bool IsPlacingSingleSpecifiedPathDir () {
        return (
            (Structure.IsPath(structureType) && Structure.UsesSpecifiedPathDirCursor(structureType))
                && (CursorAction.c.structureDragDirection == StructureDragDirection.None
                        || CursorAction.c.structureDragDirection == StructureDragDirection.Origin)
        );
    }

    protected override PreviewType BasePreviewType () {
        // Paths are checked before the pipe cursor, so a path type always gets the BuildPath
        // preview.
        if (Structure.IsPath(structureType)) {
            return PreviewType.BuildPath;
        } else if (structureCursorType == StructureCursorType.Pipe) {
            return PreviewType.Pipe;
        } else {
            return PreviewType.Default;
        }
    }

    protected override void InternalClear () {
        base.InternalClear();
        structureType = StructureType.None;
        structureCursorType = StructureCursorType.None;
    }

    protected override void PerformCalcTotalBuildCost () {
        // Adds the cached per-type cost to totalBuildCost, which Perform subtracts outside
        // creative mode.
        totalBuildCost.AddList(Crafting.GetCachedStructureCost(structureType));
    }
    public override string AltCursorLabel () {
        // Returns null when the type has no alt, so no alt label is shown.
        StructureType altType = AltStructureType(structureType);
        if (altType != StructureType.None) {
            return TextDisplay.LabelForStructureType(altType);
        }
        return null;
    }
    /// <summary>
    /// Maps each type to its paired alternate; any unlisted type gives None, which callers treat as
    /// having no alternate.
    /// </summary>
    public StructureType AltStructureType (StructureType testType) {
        switch (testType) {
            case StructureType.SupportHalf: return StructureType.HalfSupportRamp;
            case StructureType.HalfSupportRamp: return StructureType.SupportHalf;
            case StructureType.SupportWalkable: return StructureType.PillarScaffold;
            case StructureType.PillarScaffold: return StructureType.SupportWalkable;
            case StructureType.StoneArch: return StructureType.PillarScaffoldStone;
            case StructureType.PillarScaffoldStone: return StructureType.StoneArch;
            default: return StructureType.None;
        }
    }

    /// <summary>
    /// Pipes and draggable paths only start a drag here, anchored at the highlighted position;
    /// every other type places a structure immediately.
    /// </summary>
    public override void OnActionDown () {
        // Initial calculation of structures
        if (structureCursorType == StructureCursorType.Pipe || Structure.UsesDraggablePathCursor(structureType)) {
            // Set where the path should be anchored
            CursorAction.c.firstBlockPosition = CursorAction.c.highlightedActionPos;
            // Reset any pre-existing drag direction
            CursorAction.c.structureDragDirection = StructureDragDirection.Origin;
            // Clear preview
            CursorAction.c.cursorPreview.previewPath.Clear();
            // Sound feedback
            SoundManager.PlaySoundEffect(SoundEffectType.BeginPlacePath);
            // Special case for pipes
            if (structureCursorType == StructureCursorType.Pipe) {
                // Locks a planner axis for pipes; with the Y axis locked, DrawActionHighlights
                // draws a flat plane and AllowLayerRaycasts admits layer 13.
                CursorAction.c.AssignPlannerLockedAxis();
            }
        }
        else {
            // Records the height of the first placement and restricts selection depth before the
            // highlight is cleared; OnActionHold then keeps placing for Block and Default cursors.
            CursorAction.c.holdHeightRestriction = CursorAction.c.highlightedTarget.actionPosition.y;
            CursorAction.c.PerformCursorAction(this);
            CursorAction.c.restrictSelectionDepth = true;
            CursorAction.c.firstBlockPosition = CursorAction.c.highlightedActionPos;
            CursorAction.c.SetCursorEntityAsIgnore();
            CursorAction.c.ClearHighlight();
        }
    }

    public override void OnActionHold () {
        // All handled through upate
        if (Structure.UsesDraggablePathCursor(structureType)) {
            // Draggable paths do nothing per hold.
            return;
        }
        // Block placement also clears the highlight after each placement, while Default placement
        // keeps it.
        if (structureCursorType == StructureCursorType.Block) {
            CursorAction.c.PerformCursorAction(this);
            CursorAction.c.SetCursorEntityAsIgnore();
            CursorAction.c.ClearHighlight();
        }
        else if (structureCursorType == StructureCursorType.Pipe) {
            // NOTE: Handled in Update
        }
        else if (structureCursorType == StructureCursorType.Default) {
            CursorAction.c.PerformCursorAction(this);
            CursorAction.c.SetCursorEntityAsIgnore();
        }
    }

    public override void Perform () {
        // Base work runs first, before either the path build or the single placement.
        base.Perform();
        // check to see if we should be constructing a path instead.
        if (
            CursorAction.c.structureDragDirection != StructureDragDirection.None
            && CursorAction.c.structureDragDirection != StructureDragDirection.Origin
        ) {
            // An active drag builds the whole path and charges the cost unless in creative mode.
            CursorAction.bm.CreateStructurePathFromCursor();
            if (!GameManager.Instance.creativeMode) {
                GameManager.Instance.SubtractFromShared(totalBuildCost);
            }
            SoundManager.QueueBuildSound(structureType);
            return;
        }
        // Paths and block structures restrict the selection axis for the rest of the action.
        if (Structure.IsPath(structureType) || structureCursorType == StructureCursorType.Block) {
            CursorAction.c.restrictSelectionAxis = true;
        }
        StructureLayerResult result;
        // Returns the new instance, if any, and the layer result describing how it fit into the
        // target block.
        Structure structureInstance = CursorAction.bm.CreateStructureFromCursor(structureType, actionPos, CursorAction.c.derivedPlacementDir, pathDir, out result);
        if (!GameManager.Instance.creativeMode) {
            // Charges only for results other than Append, Ignore and Update; a result of Update,
            // for example, costs nothing.
            if (result != StructureLayerResult.Append && result != StructureLayerResult.Ignore && result != StructureLayerResult.Update) {
                GameManager.Instance.SubtractFromShared(totalBuildCost);
            }
        }
        // A held control button or forcePaste copies properties onto the new structure; only when
        // that does not apply do transmitters receive the connectorModifier access flags.
        if (null != structureInstance && (CursorAction.c.userInput.isControlButtonDown || forcePaste)) {
            CursorAction.c.copyPropertiesTool.PasteTo(structureInstance);
        } else if (structureInstance is PipeItemTransmitter transmitter) {
            transmitter.ConfigureAccessFromFlags(connectorModifier);
        }
        // An Ignore result placed nothing, so no build sound is queued.
        if (result != StructureLayerResult.Ignore) {
            SoundManager.QueueBuildSound(structureType);
        }
    }

    /// <summary>
    /// Layer 9 is allowed only for structures that can be placed midair, 8 never, 12 and 0 always,
    /// 13 only while a planner axis other than None or Origin is locked; every other layer is
    /// rejected.
    /// </summary>
    public override bool AllowLayerRaycasts (int testLayer) {
        if (testLayer == 9) {
            return Structure.CanBePlacedMidair(structureType);
        } else if (testLayer == 8) {
            return false;
        } else if (testLayer == 12) {
            return true;
        } else if (testLayer == 0) {
            // Terrain layer allowed for paths
            return true;
        } else if (testLayer == 13) {
            // Axis locked placement
            return (
                CursorAction.c.plannerLockedAxis != StructureDragDirection.None
                && CursorAction.c.plannerLockedAxis != StructureDragDirection.Origin
            );
        }
        return false;
    }

    public override InvalidReason TargetActionResult (CursorTarget target) {
        // The occupied-node check runs before the tile check, and the first non-None reason is
        // returned.
        InvalidReason result = BlockValidator.BuildOnOccupiedNodeResult(structureType, actionPos);
        if (result != InvalidReason.None) {
            return result;
        }
        result = TileActionResult(actionPos);
        if (result != InvalidReason.None) {
            return result;
        }
        return InvalidReason.None;
    }

    public override InvalidReason TileActionResult (GridPos testPos) {
        // Base tile rules run first; any reason they give ends the check.
        InvalidReason result = base.TileActionResult(testPos);
        if (result != InvalidReason.None) {
            return result;
        }
        Block existingBlock = CursorAction.bm.GetBlock(testPos);
        // An existing block that would answer Block for this structure type makes the tile
        // Occupied before full validity is computed.
        if (existingBlock != null) {
            if (existingBlock.LayerResultForPotentialStructure(structureType) == StructureLayerResult.Block) {
                return InvalidReason.Occupied;
            }
        }
        bool singlePathDir = IsPlacingSingleSpecifiedPathDir();
        return BlockValidator.CalcValidityStructure(testPos, structureType, CursorAction.c.derivedPlacementDir, pathDir, singlePathDir);
    }

    /// <summary>
    /// Only structures using the specified-direction cursor step pathDir; direction-agnostic types
    /// return without rotating, and everything else falls through to the base rotation.
    /// </summary>
    public override void RotateCursor (bool reverse) {
        // Special rotation case for structures which specify terrain pathing
        if (IsPlacingSingleSpecifiedPathDir()) {
            // Without a path direction, switch to the alternate cursor instead.
            if (pathDir == -1) {
                // Without a path direction the key switches to the alternate structure instead of
                // rotating.
                CursorAction.c.AltCursor();
                return;
            }
            // Advance to the next rotation index and path direction
            if (reverse) {
                // Reverse steps down and wraps: with auto-path, 0 becomes -1 and then 7; without
                // it, 1 becomes 0 and then 8, so index 0 is skipped.
                pathDirIndex--;
                if (GameManager.useDragAutoPath) {
                    if (pathDirIndex == -1) {
                        pathDirIndex = 7;
                    }
                }
                else {
                    if (pathDirIndex == 0) {
                        pathDirIndex = 8;
                    }
                }
            } else {
                if (GameManager.useDragAutoPath) {
                    // Forward with auto-path wraps 7 to 0; without it, 8 gives 9 % 9 = 0, which is
                    // lifted to 1, keeping the range 1 to 8.
                    pathDirIndex = (pathDirIndex + 1) % 8;
                }
                else {
                    pathDirIndex = (pathDirIndex + 1) % 9;
                    if (pathDirIndex == 0) {
                        pathDirIndex = 1;
                    }
                }
            }
            // For example, index 1 gives pathDir 3, and index 8 falls to the default case and
            // gives 0.
            pathDir = PathDirForRotationIndex(pathDirIndex);
            CursorAction.c.TriggerPreviewRefresh();
        }
        else if (structureType != StructureType.None && Structure.IsDirectionAgnostic(structureType)) {
            return;
        }
        // Also reached after the specified-path branch, so the base rotation still runs after
        // pathDir changes.
        base.RotateCursor(reverse);
    }

    public override void LoadPreview () {
        CursorAction.c.cursorPreview.ClearBuildPreview();
        StructureRenderPair renderPair;
        // Connectors at or above the overlay layer always preview variant 0; below it the preview
        // reflects the linked sides in connectorModifier.
        if (Structure.IsConnector(structureType)) {
            if (actionPos.y >= GridPos.minOverlayLayer) {
                renderPair = new StructureRenderPair(structureType, 0);
            } else {
                renderPair = new StructureRenderPair(structureType, connectorModifier);
            }
        } else if (IsPlacingSingleSpecifiedPathDir()) {
            renderPair = new StructureRenderPair(structureType, (int)pathType);
        } else {
            renderPair = new StructureRenderPair(structureType);
        }
        GameObject instance = GameObject.Instantiate(CursorAction.c.cursorPreview.GetCachedStructurePrefab(renderPair));
        CursorAction.c.cursorPreview.buildPreview = instance;
        // The preview is rotated by the derived placement direction, which EvaluateSpecifiedPath
        // may have changed.
        CursorAction.c.cursorPreview.buildPreview.transform.rotation = GridData.RotationForDir(CursorAction.c.derivedPlacementDir);
        BlockOutline outline = instance.GetComponent<BlockOutline>();
        // Prefabs without a BlockOutline skip the overlay sprite assignment.
        if (null != outline) {
            MaterialManager.AssignToOverlayLogisticSprite(outline.spriteRenderer, Menu.Instance.OverlayState());
        }
    }

    public override void UpdatePreviewDisplay () {
        // Block cursors use the shared positioning; other cursors are positioned, retinted and
        // rotated here.
        if (structureCursorType == StructureCursorType.Block) {
            CursorAction.c.cursorPreview.PositionBuildPreview(OffsetType.None);
        }
        else {
            GameObject preview = CursorAction.c.cursorPreview.buildPreview;
            preview.SetActive(true);
            PreviewTile tile = preview.GetComponent<PreviewTile>();
            if (null != tile) {
                tile.AdjustMeshAndMaterial(CursorAction.c.highlightedActionPos, HighlightType.Default);
            }
            // At or above the overlay layer the preview sits at height 0 for that position; below
            // it, it uses the block position.
            if (CursorAction.c.highlightedActionPos.y >= GridPos.minOverlayLayer) {
                preview.transform.position = CursorAction.c.highlightedActionPos.VectorWithHeight(0f);
            } else {
                preview.transform.position = BlockManager.CreateVectorForPos(CursorAction.c.highlightedActionPos, OffsetType.None);
            }
            preview.transform.rotation = GridData.RotationForDir(CursorAction.c.derivedPlacementDir);
        }
    }

    /// <summary>
    /// Default cursors draw their highlights and return; roads and footpaths, read from the
    /// controller's cursor structure type, get grey preview tiles plus a solid target tile.
    /// </summary>
    public override void DrawActionHighlights (TileHighlightManager hm) {
        // Context highlights
        if (structureCursorType == StructureCursorType.Default) {
            // Special overlay highlights for roads
            if (CursorAction.c.cursorStructureType == StructureType.Road || CursorAction.c.cursorStructureType == StructureType.FootPath) {
                // Render preview tiles in light grey
                hm.DrawPreviewTiles(4, int.MaxValue, false);
                // Highlight the targeted tile
                hm.tilePool.PooledObject().AdjustMeshAndMaterial(CursorAction.c.highlightedActionPos, HighlightType.Solid);
            } else {
                // Default overlay highlights
                hm.DrawTerrainTiles(4);
            }
            return;
        }
        // Pipe cursor plane highlight
        else if (CursorAction.c.cursorStructureCursorType == StructureCursorType.Pipe && CursorAction.c.plannerLockedAxis == StructureDragDirection.Y) {
            // Pipes locked to the Y axis draw a flat tile plane around the target.
            hm.DrawFlatPreviewTiles(CursorAction.c.highlightedTarget.actionPosition, 4, HighlightType.Default);
        }
    }

    public override void CalcPotentialLinks () {
        // Reset on every call, so flags never carry over from a previous highlight.
        connectorModifier = 0;
        if (Structure.IsConnector(structureType)) {
            // Looks for a building in the cursor direction, which sets flag 1.
            Building entryTarget = BlockManager.FacingBuilding(CursorAction.c.highlightedActionPos, CursorAction.c.cursorDir);
            if (null != entryTarget && entryTarget.CanLinkToConnector(structureType)) {
                CursorAction.c.ancillaryHighlightedEntities.Add(entryTarget);
                GameUtility.SetFlag(ref connectorModifier, 1, true);
            }
            // Looks for a building in the opposite direction, which sets flag 2.
            Building exitTarget = BlockManager.FacingBuilding(CursorAction.c.highlightedActionPos, GridData.Inverse(CursorAction.c.cursorDir));
            if (null != exitTarget && exitTarget.CanLinkToConnector(structureType)) {
                CursorAction.c.ancillaryHighlightedEntities.Add(exitTarget);
                GameUtility.SetFlag(ref connectorModifier, 2, true);
            }
            // Both flags, value 3, are set only when neither side has any building; a building on
            // one side that cannot link leaves its flag unset, so the value can be 0.
            if (null == entryTarget && null == exitTarget) {
                // Fall back to defaults if no modifiers are present
                GameUtility.SetFlag(ref connectorModifier, 1, true);
                GameUtility.SetFlag(ref connectorModifier, 2, true);
            }
        }
    }

    public override void CalcStaticAreasOfEffect (TileHighlightManager hm) {
        hm.CalcStaticAreasOfEffect(structureType);
    }

    /// <summary>
    /// Indexes 0 and 4 both give 0 and indexes 2 and 6 both give 1; 8 and any other value fall to
    /// 0.
    /// </summary>
    static int PathDirForRotationIndex (int index) {
        switch (index) {
        case 0: return 0;
        case 1: return 3;
        case 2: return 1;
        case 3: return 4;
        case 4: return 0;
        case 5: return 5;
        case 6: return 1;
        case 7: return 2;
        default: return 0;
        }
    }

    /// <summary>
    /// Any drag state, including Origin, is cancelled by clearing the preview path and planner
    /// items instead of running the base escape.
    /// </summary>
    public override void Escape (bool isGlobalEscape) {
        // Special escape for dragging structures
        if (CursorAction.c.structureDragDirection != StructureDragDirection.None) {
            CursorAction.c.structureDragDirection = StructureDragDirection.None;
            CursorAction.c.cursorPreview.previewPath.Clear();
            CursorAction.c.pathPlannerItems.Clear();
        } else {
            // Standard escape
            base.Escape(isGlobalEscape);
        }
    }
}
