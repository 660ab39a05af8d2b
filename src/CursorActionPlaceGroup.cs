/*
 * Pastes a group of copied entities held in an EntityClipboard at the highlighted position.
 * Rotation and highlight changes recompute clipboard validity, and TargetActionResult rejects the
 * paste for any invalid item, any Base, any unavailable building type or any building cap that
 * would be exceeded. Perform works in three passes: it creates each copied building, structure or
 * agent and records it by clipboard item id, then links logic structures to other entities placed
 * in the same paste and finalises them, and finally charges the whole cost outside creative mode.
 * placedEntities is cleared at the end, so each paste starts empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// Cursor action for using an EntityClipboard.
/// Final frontier of clipboard duplication. This may primarily serve as a home for group paste, rather than applicable to every situation of planner pasting.
public class CursorActionPlaceGroup : CursorAction {
    /// <summary>
    /// Only the Full mode makes Perform check CanPasteBlock on every item before placing anything.
    /// </summary>
    private PlaceGroupValidationMode validationMode;
    public readonly EntityClipboard entityClipboard;
    /// <summary>
    /// Maps clipboard item id to the entity created for it; pass 2 indexes groupData with these
    /// keys, so each itemID must be usable as an index into groupData.
    /// </summary>
    Dictionary<int, WorldEntity> placedEntities;

    public CursorActionPlaceGroup () {
        entityClipboard = new EntityClipboard();
        placedEntities = new Dictionary<int, WorldEntity>();
        Init();
    }

    public override UnityEngine.Sprite IconSprite () {
        return IconManager.Instance.actionPlaceGroup;
    }
    
    public override string Label () {
        return TextDisplay.LabelForPlayerActionMode(PlayerActionMode.Build);
    }

    public override void UpdatePreviewDisplay () {
        CursorAction.c.cursorPreview.PositionMovePreview();
    }

    public override void RotateCursor (bool reverse) {
        // Every item is rotated first, then placement data and validity are recomputed for the
        // current position before the base rotation.
        foreach (EntityClipboardItem item in entityClipboard.groupData) {
            item.RotateData(reverse);
        }
        BlockValidator.LoadPlacementData(entityClipboard, CursorAction.c.highlightedActionPos);
        entityClipboard.CalcValidity(CursorAction.c.highlightedActionPos);
        base.RotateCursor(reverse);
    }

    public override void OnHighlightChanged () {
        base.OnHighlightChanged();
        // Validity follows the new position so TargetActionResult reads up-to-date reasons.
        entityClipboard.CalcValidity(CursorAction.c.highlightedActionPos);
    }

    public override InvalidReason TargetActionResult (CursorTarget target) {
        // The first item with an invalid reason decides the result.
        foreach (EntityClipboardItem item in entityClipboard.groupData) {
            if (item.invalidReason != InvalidReason.None) {
                return item.invalidReason;
            }
        }
        // Test for any individual cases which are invalidated by the group paste
        GameUtility.reusableBuildingCounter.Clear();
        foreach (EntityClipboardItem item in entityClipboard.groupData) {
            // Check the number of including building count
            if (item.copiedEntity is Building asBuilding) {
                // TryGetValue yields 0 for a type not yet seen, so three copied buildings of one
                // type count to 3.
                GameUtility.reusableBuildingCounter.TryGetValue(asBuilding.type, out int counter);
                // *Do* increment the counter for testing this specific paste
                GameUtility.reusableBuildingCounter[asBuilding.type] = counter + 1;
                // Assert that the paste group does not want to place any preconstructed Base
                if (asBuilding.type == BuildingType.Base) {
                    return InvalidReason.TargetNotCompatibleWithAction;
                }
                // Check for blocking building availability
                if (UnlockManager.GetAvailability(asBuilding.type) != BuildObjectAvailability.Available) {
                    return InvalidReason.TargetNotCompatibleWithAction;
                }
            }
        }
        if (GameUtility.reusableBuildingCounter.Count > 0) {
            foreach (KeyValuePair<BuildingType, int> pair in GameUtility.reusableBuildingCounter) {
                BuildingType bt = pair.Key;
                int maxBuilding = GameManager.Instance.MaxForBuildingType(bt);
                // A negative maximum means no cap. With a cap of 5, 4 existing and 2 pasted, 4 + 2
                // = 6 > 5 rejects the paste; a Lodge reports house capacity instead of the generic
                // count reason.
                if ((maxBuilding >= 0)
                    && ((BuildingManager.Instance.NumBuildingsOfType(bt) + pair.Value) > maxBuilding)
                    ) {
                    if (bt == BuildingType.Lodge) {
                        return InvalidReason.NotEnoughHouseCapacity;
                    } else {
                        return InvalidReason.MaxBuildingCountReached;
                    }
                }
            }
        }
        return InvalidReason.None;
    }

    public override void Perform () {
        // Perform the group paste
        GridPos anchor;
        // At or above the overlay layer, the anchor drops to the terrain minimum y for that
        // column.
        if (CursorAction.c.highlightedActionPos.y >= GridPos.minOverlayLayer) {
            anchor = new GridPos(CursorAction.c.highlightedActionPos.x,
                BlockManager.Instance.GetTerrainGlobalMinY(CursorAction.c.highlightedActionPos.x, CursorAction.c.highlightedActionPos.z),
                CursorAction.c.highlightedActionPos.z);
        } else {
            anchor = CursorAction.c.highlightedActionPos;
        }
        // Validation check
        if (validationMode == PlaceGroupValidationMode.Full) {
            // In Full mode one failing item aborts the whole paste before anything is created.
            foreach (EntityClipboardItem item in entityClipboard.groupData) {
                if (!item.CanPasteBlock()) {
                    return;
                }
            }
        }
        // Pass 1: Construction
        foreach (EntityClipboardItem item in entityClipboard.groupData) {
            // Items that fail to paste are left out of the map, so links that point to them are
            // skipped in pass 2.
            WorldEntity instance = TryPasteItem(item, anchor);
            if (null != instance) {
                placedEntities[item.itemID] = instance;
            }
        }
        // Pass 2: Assign any included connectors and finalize
        foreach (KeyValuePair<int, WorldEntity> pair in placedEntities) {
            // Linking waits until every item exists, so a logic structure can link to one created
            // later in pass 1. The comma-separated "logic_c" ids are matched only against entities
            // placed in this paste.
            LogicStructure logicTest = pair.Value.GetLogicStructure();
            if (null != logicTest) {
                List<int> connectedIds = entityClipboard.groupData[pair.Key].copiedData.ParsedList<int>("logic_c", ',');
                if (null != connectedIds) {
                    foreach (int id in connectedIds) {
                        if (placedEntities.TryGetValue(id, out WorldEntity connectorEntity)) {
                            LogicStructure connectorRef = connectorEntity.GetLogicStructure();
                            if (null != connectorRef) {
                                logicTest.LinkStructure(connectorRef);
                            }
                        }
                    }
                }
            }
            if (pair.Value is Structure structure) {
                structure.FinalizeLoadFromData();
            }
            if (pair.Value is Building building) {
                building.FinalizeLoadFromData();
            }
        }
        // Pass 3: Subractions
        if (!GameManager.Instance.creativeMode) {
            // The full group cost is charged even if some items returned null.
            GameManager.Instance.SubtractFromShared(totalBuildCost);
        }
        TileHighlightManager.Instance.areOverlayHighlightsStale = true;
        // Cleared so the next paste starts empty.
        placedEntities.Clear();
        ProcessQueue.Process();
    }

    WorldEntity TryPasteItem (EntityClipboardItem item, GridPos anchorPos) {
        WorldEntity instance = null;
        // The item's stored offset is applied to the anchor to get its world grid position.
        GridPos targetPosition = item.ActualPositionForOrigin(anchorPos);
        if (item.copiedData is BuildingData asBuildingData) {
            instance = TryPasteBuilding(asBuildingData, targetPosition);
        } else if (item.copiedData is StructureData asStructureData) {
            instance = TryPasteStructure(asStructureData, targetPosition, item.calculatedStructureLayerResult);
        } else if (item.copiedData is AgentData asAgentData) {
            instance = TryPasteWorker(asAgentData, targetPosition);
        }
        if (null != instance) {
            // Newly pasted buildings have their metadata marked stale.
            if (instance is Building asBuilding) {
                asBuilding.SetMetadataStale();
            }
        }
        return instance;
    }

    WorldEntity TryPasteWorker (AgentData agentData, GridPos placementPos) {
        if (agentData == null) {
            return null;
        }
        // A null worker ends the paste of this agent.
        ItemConveyor instance = CursorActionPlaceWorker.PerformCreateWorker(agentData.agentType, placementPos);
        if (null == instance) {
            return null;
        }
        // The new node is stored in the data before loading, so the load restores onto it.
        agentData.restoredOccupiedNode = instance.occupiedNode;
        instance.PerformLoadFromData(agentData);
        GameManager.Instance.OnCraftedAgent(instance.type);
        return instance;
    }

    Building TryPasteBuilding (BuildingData buildingData, GridPos placementPos) {
        if (buildingData == null) {
            return null;
        }
        uint id = TargetManager.Index;
        Building instance = CursorAction.bm.CreateBuilding(buildingData.type, placementPos, buildingData.facingDir, id);
		// Position is updated before the copied data is loaded; recipes are then flagged for
		// reassessment, state data cleared and the display refreshed.
		instance.OnWorldPositionChanged();
		instance.PerformLoadFromData(buildingData);
        instance.flagReassessAllRecipes = true;
        instance.ClearStateData();
        instance.UpdateDisplay();
        
        GameManager.Instance.OnPlayerCreatedBuilding(instance);
        return instance;
    }

    protected override void PerformCalcTotalBuildCost () {
        // Buildings add their cost including upgrades, structures their cached type cost; agents
        // add nothing.
        foreach (EntityClipboardItem item in entityClipboard.groupData) {
            if (item.copiedEntity is Building asBuilding) {
                asBuilding.AddTotalCostAndUpgradesToList(totalBuildCost);
            } else if (item.copiedEntity is Structure asStructure) {
                totalBuildCost.AddList(Crafting.GetCachedStructureCost(asStructure.type));
            }
        }
    }

    Structure TryPasteStructure (StructureData structureData, GridPos placementPos, StructureLayerResult layerResult) {
        if (structureData == null) {
            return null;
        }
        // Check the layer result first
        if (GameManager.allowPasteAppending) {
            if (layerResult == StructureLayerResult.Block) {
                Debug.LogError("Tried to paste structure with blocked result");
                return null;
            }
        } else if (layerResult != StructureLayerResult.DefaultValid) {
            Debug.LogError("Tried to paste structure with non-default layer result " + layerResult);
            return null;
        }
        Structure instance = BlockManager.Instance.CreateStructure(structureData.structureType, placementPos, structureData.facingDir);
        instance.PerformLoadFromData(structureData);
        return instance;
    }
}
