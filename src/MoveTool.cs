using UnityEngine;

/// <summary>
/// Picks up the selected entities into a clipboard, previews them following the cursor and drops
/// them at the new anchor.
/// </summary>
public class MoveTool
{
    static CustomCursor c { get { return CustomCursor.Instance; } }

    public readonly EntityClipboard entityClipboard; // abstracted cluster of entities for press move
    public bool isMovingEntities;

    // ref state for interrogating decision
    ItemConveyor movedConveyor;
    ItemConveyor potentialParentLink;


    public MoveTool()
    {
        entityClipboard = new EntityClipboard();
    }
        

    /// <summary>
    /// The first use picks up, the next drops; a highlight outside the selection replaces the
    /// selection before pickup.
    /// </summary>
    public void Perform()
    {
        if (!isMovingEntities)
        {
            // already selected?
            if (c.selectedWorldEntities.ContainsCursorTarget(c.highlightedTarget))
            {
                PickUpTarget();
                return;
            }

            c.SetSelectionFromHighlight();
            if (c.selectedWorldEntities.isAssigned)
            {
                PickUpTarget();
                return;
            }
        }
        else if (isMovingEntities)
        {
            DropPickedUpTarget();
        }
    }


    void PickUpTarget()
    {
        // unlink whatever is picked up (paths/bridges remain unless mining)
        if (c.highlightedTarget.agent != null)
            c.highlightedTarget.agent.ClearCommandBehavior();
        if (c.highlightedTarget.conveyor != null)
            c.highlightedTarget.conveyor.UnlinkMovers();

        if (!c.selectedWorldEntities.isAssigned)
        {
            // only building/conveyor is selectable
            if (c.highlightedTarget.building != null || c.highlightedTarget.conveyor != null)
                c.SetSelectionFromHighlight();
            else
                return; // pointless pickup
        }

        // might be the same for some cases (eg single entity) but also the selection might be different as the offsets are more appropriate rather than generic
        // use the selected as that will encompass everything whereas the highlighted carries on to other base objects
        var basePos = c.selectedWorldEntities.GetBase();
        // The anchor takes x and z from the cursor and y from the selection base, so offsets keep
        // the group's height relative to its base.
        var anchorPos = new GridPos(c.highlightedActionPos.x, basePos.y, c.highlightedActionPos.z); // use type for overlay y from cursor

        // picks up everying regardless of filter options
        entityClipboard.LoadFromTargets(c.selectedWorldEntities, anchorPos, int.MaxValue);

        // Must come before any validity check, otherwise the picked-up entities would block their
        // own new positions.
        BlockValidator.SetIgnoreClipboard(entityClipboard); // required for validation tests to ignore base being moved otherwise it blocks
        // modify entities for updates
        foreach (var i in c.selectedWorldEntities.worldEntities)
        {
            if (i is ItemAgent)
                ((ItemAgent)i).SetAsIdle();
            // Collision stays off until ResetMoveAction switches it back on.
            i.SetCollisionState(false); // stop block checks for moving item
        }
        isMovingEntities = true;
    }

    // for post-init load data
    public void CalcPotentialCursorLinks()
    {
        foreach (var item in entityClipboard.groupData)
        {
            if (item.copiedData is BuildingData) // links only supported for buildings
            {
                var buildingData = (BuildingData)item.copiedData;
                var actualPos = item.ActualPositionForOrigin(c.highlightedActionPos);
                c.CalcPotentialCursorLinks(buildingData.type, actualPos, buildingData.facingDir);
            }
        }
    }


    /// <summary>
    /// Drop runs in three passes: detach all, then place all, then finalise, so items swapping
    /// cells never clash with each other.
    /// </summary>
    void DropPickedUpTarget()
    {
        var posToPlace = c.highlightedActionPos;
        // different layer handling for overlay vs ground where overlays float near ground as that's viewable
        if (posToPlace.y >= GridPos.minOverlayLayer)
            posToPlace = new GridPos(posToPlace.x, BlockManager.Instance.GetTerrainGlobalMinY(c.highlightedActionPos.x, c.highlightedActionPos.z), c.highlightedActionPos.z);
        else
            posToPlace = c.highlightedActionPos; // original 

        // reinstate any links that were modified if possible
        if (potentialParentLink != null && movedConveyor != null)
            ItemConveyor.SetLinkState(potentialParentLink, movedConveyor);

        // do paths/bridge first so they don't end up with unlinks from spawning/overlays etc
        foreach (var item in entityClipboard.groupData) // avoid wobbles during drop as clumsy moving, causes blocks to swap over sometimes rather than update
            DetachItem(item, posToPlace);
        foreach (var item in entityClipboard.groupData)
            TryMoveBlock(item, posToPlace);

        // finalise
        foreach (var item in entityClipboard.groupData) // stuff that depends on links
        {
            // Finalising comes after every item is placed, so merges do not depend on drop order.
            if (item.copiedEntity is Structure)  // finalise merges/up grades - avoid recursive chained merges otherwise drop order defines end result 
                ((Structure)item.copiedEntity).FinalizeLoadFromData();
            if (item.copiedEntity is Building)
                ((Building)item.copiedEntity).FinalizeLoadFromData();
        }

        TileHighlightManager.Instance.areOverlayHighlightsStale = true;

        // Reset comes before the queue is processed, so collision and ignore state are restored
        // first.
        ResetMoveAction(); // cleanup
        ProcessQueue.Process(); // offload queued stuff including mine refresh
    }


    /// <summary>
    /// Also called to cancel a move; it restores collision and clears the ignore list, the
    /// clipboard and the selection.
    /// </summary>
    public void ResetMoveAction()
    {
        potentialParentLink = null;

        foreach (var item in entityClipboard.groupData)
        {
            if (item.copiedEntity != null)
                item.copiedEntity.SetCollisionState(true); // switch back on as appropriate
        }
        BlockValidator.InitIgnored(); // cleanup ignore clipboard

        entityClipboard.groupData.Clear();
        c.ClearSelection();

        isMovingEntities = false;
    }

    // replacement based ops
    void DetachItem(EntityClipboardItem item, GridPos anchorPos)
    {
        var placementPos = item.ActualPositionForOrigin(anchorPos); // adjust based on offset

        if (item.copiedEntity is Building)
            TryDetatchBuilding((Building)item.copiedEntity, item.copiedData, placementPos);
        else if (item.copiedEntity is Structure)
            TryDetatch((Structure)item.copiedEntity);
    }


    void TryMoveBlock(EntityClipboardItem item, GridPos anchorPos)
    {
        var placementPos = item.ActualPositionForOrigin(anchorPos); // adjust based on offset

        if (item.copiedEntity is Building && item.copiedData is BuildingData)
            TryDrop((Building)item.copiedEntity, (BuildingData)item.copiedData, placementPos);
        else if (item.copiedEntity is Structure && item.copiedData is StructureData)
            TryDrop((Structure)item.copiedEntity, (StructureData)item.copiedData, placementPos);
    }

    void TryDetatch(Structure originalStructure)
    {
        if (originalStructure == null)
            return;

        // detach from original as part of move
        var originBlock = originalStructure.block;

        if (Structure.IsOverlay(originalStructure.type))
        {
            originBlock.overlayStructure = null;
        }
        else if (Structure.IsPath(originalStructure.type))
        {
            originBlock.pathStructure = null;
            if (originalStructure is MineShaft) // need extra refresh prep to avoid having to refresh again as inefficient
                ((MineShaft)originalStructure).FlagConnectedMinesAsStale();
        }
        else
            originBlock.structure = null;
    }


    void TryDrop(Structure originalStructure, StructureData structureData, GridPos placementPos)
    {
        if (structureData == null || originalStructure == null)
            return;

        // retain data with new location
        if (originalStructure is MultiPath && structureData.HasProperty("pd"))
        {
            // multi path use new as should be only partial update
            int pathDef = structureData.IntProperty("pd");
            ((MultiPath)originalStructure).includedPaths = StructureData.IncludedPathsFromRenderDetails(pathDef);
        }

        // Copies the four stored directions from the copied data back into the path.
        if (originalStructure is PipePath)
        {
            ((PipePath)originalStructure).pathDirs[0] = structureData.IntProperty("dir0");
            ((PipePath)originalStructure).pathDirs[1] = structureData.IntProperty("dir1");
            ((PipePath)originalStructure).pathDirs[2] = structureData.IntProperty("dir2");
            ((PipePath)originalStructure).pathDirs[3] = structureData.IntProperty("dir3");
        }

        if (!Structure.IsDirectionAgnostic(originalStructure.type))
            originalStructure.facingDir = structureData.facingDir;

        BlockManager.Instance.MoveStructureToBlock(originalStructure, placementPos);
    }


    void TryDetatchBuilding(Building originalBuilding, PropertyList buildingData, GridPos placementPos)
    {
        if (originalBuilding == null)
            return;

        // basic relocation test - doesn't handle say north east rotation change - only treated as origin moved so a move op
        if (buildingData is BuildingData)
        {
            int copiedDataDir = ((BuildingData)buildingData).facingDir;

            // reposition graphic
            if (!originalBuilding.block.Position.Equals(placementPos) || copiedDataDir != originalBuilding.facingDir)
                originalBuilding.block.building = null; // reset original otherwise ok
        }
    }


    void TryDrop(Building originalBuilding, BuildingData buildingData, GridPos placementPos)
    {
        if (buildingData == null || originalBuilding == null)
            return;

        int copiedDataDir = buildingData.facingDir;
        // Must match the detach test, otherwise a building could be detached and never placed.
        if (!originalBuilding.block.Position.Equals(placementPos) || copiedDataDir != originalBuilding.facingDir)
        {
            int originalDir = originalBuilding.facingDir;
            var originalPos = originalBuilding.block.Position;

            // prepare data requirement 
            BlockManager.Instance.MoveBuildingToBlock(originalBuilding, placementPos, copiedDataDir);

            // The old position and direction are read before the move, because links are
            // reassessed from them.
            originalBuilding.ReassessAllLinks(originalPos, originalDir, placementPos); // move block
            originalBuilding.OnRepositioned(); // new position data
        }
    }


    /// <summary>
    /// Reports the first invalid item; any one invalid or unmovable building blocks the whole
    /// group.
    /// </summary>
    public InvalidReason TargetActionResult()
    {
        // block move state check
        if (isMovingEntities)
        {
            foreach (var i in entityClipboard.groupData)
            {
                // if any are invalid then it all is
                if (i.invalidReason != InvalidReason.None)
                    return i.invalidReason;

                // generic check for block placement but extra test on building for movability
                if (i.copiedEntity is Building)
                {
                    var building = (Building)i.copiedEntity;
                    if (!building.IsMovable())
                        return InvalidReason.TargetNotCompatibleWithAction; // special for generic extra test eg no plant inside archway (move king)
                }
            }
        }

        if (!c.highlightedTarget.isAssigned)
            return InvalidReason.Ignore; // part of a larger pipeline of checks eg within base area

        return InvalidReason.None;
    }


    /// <summary>
    /// Rail carts change direction in place; clipboard items are rotated, and validity is rechecked
    /// only if something turned.
    /// </summary>
    public void Rotate(bool reverse)
    {
        bool rotatedSomething = false;

        // for buildable objects that are part of selection group (not the same as active entity and others query active first)
        foreach (var i in c.selectedWorldEntities.worldEntities)
        {
            if (i is RailCart)
            {
                // up left, down right, up right, down left for normal rotation
                int dir = reverse ? -1 : 1;
                ((RailCart)i).TestRotationFrom(GridData.RotateMoveDir(((RailCart)i).moveDir, dir), dir); // just set direction - cannot move into a neighbour direction like item conveyors
                rotatedSomething = true;
            }
        }

        // for block copied group
        foreach (var i in entityClipboard.groupData)
        {
            i.RotateData(reverse);
            rotatedSomething = true;
        }

        if (rotatedSomething)
        {
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.RotateCursor);
            entityClipboard.CalcValidity(c.highlightedActionPos);

            // force update 
            c.TriggerPreviewRefresh();
        }
    }


    /// <summary>
    /// Repositions a single picked-up conveyor to snap to its target, then rechecks the group at
    /// the resulting position.
    /// </summary>
    public void OnHighlightChanged()
    {
        var actionPos = c.highlightedActionPos; // default to terrain

        movedConveyor = null;
        potentialParentLink = null;
        var pickedTargetConveyor = c.SinglePickedUpTarget() as ItemConveyor;
        if (pickedTargetConveyor != null) // only updated reposition unique to item conveyor, not dropped on root node of a dense
        {
            movedConveyor = pickedTargetConveyor;
            ItemConveyor attachPoint;
            if (ItemConveyor.CanBeAttachedAsChildMover(movedConveyor.type) && c.TryGetHighlightedTrainAttachPoint(out attachPoint)) // both normal and smaller mover
            {
                // force snap to parent attach which can be onegative node (the last executed node) (in the correct movedir) 
                // or any of the child nodes as during loading move the object might actually be triggered on a child node
                // hack in here to force re-define new move dir from target before adjusting position
                NavData newParentOccupiedTargetNode = null; // remember for tweak relative facing below

                // With no separate last node, the new node is the reverse of the attach point's
                // occupied node; otherwise the new node is the attach point's last path node,
                // placed between nodes.
                if (attachPoint.lastPathNode == null || attachPoint.lastPathNode == attachPoint.occupiedNode)
                {
                    newParentOccupiedTargetNode = attachPoint.occupiedNode.ReverseNode(attachPoint.moveDir, movedConveyor.type); // no need to flip as is not already processed
                    if (CanReposition(movedConveyor, newParentOccupiedTargetNode))
                    {
                        // check position not already attached? otherwise could end up same node multiple times as unique instances
                        movedConveyor.RepositionToNode(newParentOccupiedTargetNode);
                        potentialParentLink = attachPoint;
                        actionPos = newParentOccupiedTargetNode.position;
                    }
                }
                else
                {
                    // reversed node as requied for existing train stuff, it's from the perspective of the newly attached
                    newParentOccupiedTargetNode = attachPoint.lastPathNode;
                    if (CanReposition(movedConveyor, newParentOccupiedTargetNode))
                    {
                        actionPos = newParentOccupiedTargetNode.position;

                        var neighbourNode = newParentOccupiedTargetNode.GetNeighbor(GridData.InverseMove(attachPoint.moveDir)); // needed for moving between nodes
                        if (neighbourNode != null && neighbourNode.IsPotentiallyWalkable(movedConveyor.type))
                        {
                            // means the movedConveyor needs to move too
                            movedConveyor.RepositionToNodeProgress(newParentOccupiedTargetNode, neighbourNode, attachPoint.moveDir, attachPoint.progressToNextNodePosition); // position between nodes
                            potentialParentLink = attachPoint;
                        }
                    }
                }
                    
                // Points the moved conveyor back toward the attach point so the pair face the same
                // way; -1 means no direction could be found.
                if (newParentOccupiedTargetNode != null) // special relative tweak for relative direction as otherwise when attaching the two objects can mismatch
                {
                    int newDirTo = newParentOccupiedTargetNode.DirTo(attachPoint.occupiedNode); // the original dir
                    if (newDirTo != -1)
                    {
                        movedConveyor.moveDir = GridPos.MoveDirForGlobalDir(newDirTo);
                        movedConveyor.MoveToCurrentPositionAndRotation(); // as the rotation drives new direction so needs update
                    }
                }
            }
            else
            {
                //  normal convenior/cart behaviour or train attach not possible to another node
                var targetNode = c.highlightedTarget.TargetNode();
                if (CanReposition(movedConveyor, targetNode))
                    movedConveyor.RepositionToNode(targetNode);
            }

            // terrain snap based on node positions
            if (pickedTargetConveyor.progressToNextNodePosition >= 0.5f)
                pickedTargetConveyor.terrainNode = pickedTargetConveyor.occupiedNode; // details for multi block terrain
            else
                pickedTargetConveyor.terrainNode = pickedTargetConveyor.lastPathNode;
        }

        if (isMovingEntities)
            entityClipboard.CalcValidity(actionPos); // needs active refresh to match new positions
    }

        
    /// <summary>
    /// Fails on a missing node, on a node taken by another agent, or on one this type cannot walk.
    /// </summary>
    bool CanReposition(ItemConveyor testConveyor, NavData targetNode)
    {
        if (targetNode == null)
            return false;
        if (targetNode.isOccupied && targetNode.occupyingAgent != testConveyor)
            return false;
        if (!targetNode.IsPotentiallyWalkable(testConveyor.type))
            return false;
        return true;
    }
        

    // move tool needs to find from terrain as builings eg footprints are valid targets for a move or paste
    public GridPos ActionPosFromTerrainHit(int terrainX, int terrainZ)
    {
        var terrainColumn = BlockManager.Instance.GetTerrain(terrainX, terrainZ); // tweak on building/terrain hit
        // GridPos.Zero is returned when there is no terrain column at that spot.
        if (terrainColumn == null)
            return GridPos.Zero;

        if (isMovingEntities)
        {
            var movingBuilding = c.selectedWorldEntities.SingleBuilding();
            if (movingBuilding != null)
            {
                // do special test for potential bigger multi-level buildings
                var yValCalced = Mathf.FloorToInt(terrainColumn.globalMax / GridPos.blockHeight); // hack fix to give preview for the top level on big bases in siege type scenarios
                return new GridPos(terrainX, yValCalced, terrainZ);
            }
        }

        // default 
        return new GridPos(terrainX, terrainColumn.globalMinBlockY, terrainZ); // the lowest block which is a terrain
    }
}
