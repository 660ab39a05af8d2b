/*
 * Removes resources or structures from one grid position or from a square of columns, and reports
 * cost, highlighting and validity for that area. LoadState records the center and the tool, picks
 * a structure filter from the block under the cursor when asked, and fills tempGridPosSet.
 * CalcCurrentCost, TileActionResult, HasDeletableComponent and Perform all read that set, tool and
 * filter. Perform reloads the area with the stored tool but keeps the filter. The filter in force
 * comes from the latest LoadState with reloadStructureFilter set, or is the None set by Reset.
 * Outside creative mode the summed cost is charged before anything is deleted.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class RemoveResourceTool {
  readonly HashSet<GridPos> tempGridPosSet;
  public readonly ItemList currentCost;  
	private GridPos centerPos;
  private CursorTool cursorTool;
  /// <summary>
  /// Filter passed to IsBlockRemoveFilterCompatible. It is None whenever the tool is not the
  /// filtered block tool.
  /// </summary>
  StructureType removeStructureFilter;

  static BlockManager bm { get { return BlockManager.Instance; } }

  public RemoveResourceTool()
  {
		this.currentCost = new ItemList();
		this.tempGridPosSet = new HashSet<GridPos>();
  }

  public bool IsHighlightedPosition(GridPos testPos) {
    // True only for positions in the current area that still hold something the active tool can
    // delete.
    return this.tempGridPosSet.Contains(testPos) && this.HasDeletableComponent(testPos);
  }

  public void Reset()
  {
    // Because a custom cursor can be active for other tools, we need to make sure we reset to the appropriate state.
    this.removeStructureFilter = StructureType.None;
    this.cursorTool = CursorTool.None;
  }

  /// <summary>
  /// Priority example: a block holding a deletable overlay and a path picks the overlay's type; if
  /// the overlay is not deletable, it picks the path's type. This also turns off the straight-line
  /// restriction that OnActionDown may have set.
  /// </summary>
  void CalcRemoveStructureFilter(GridPos testPos)
  { 
    this.removeStructureFilter = StructureType.None;
    CustomCursor.Instance.restrictSelectionStraightLine = false;
    // By default we remove everything on top. Only filter when remove tool was explicitly selected.
    if (this.cursorTool == CursorTool.RemoveBlockFilter) {
      Block blockForRemoval = BlockManager.Instance.GetBlock(testPos);
      if (blockForRemoval != null) {
        if (null != blockForRemoval.overlayStructure && blockForRemoval.overlayStructure.IsDeletable()) {
          // Highest priority is the top overlay structure.
          this.removeStructureFilter = blockForRemoval.overlayStructure.type;
        } else if (null != blockForRemoval.pathStructure) {
          // Second priority is a path structure.
          this.removeStructureFilter = blockForRemoval.pathStructure.type;
        } else if (null != blockForRemoval.structure) {
          // Third priority is default to whatever structure is present.
          // Note this case can only occur on the very top block of a column.
          this.removeStructureFilter = blockForRemoval.structure.type;
        }
      }
    } // Cursor was a block category.
  }

  public void LoadState(GridPos actionPos, int actionRadius, CursorTool toolType, bool reloadStructureFilter)
  {
    this.centerPos = actionPos;
    this.cursorTool = toolType;
  	// Perform passes false here, so the filter picked earlier is kept.
  	if (reloadStructureFilter) {
	    this.CalcRemoveStructureFilter(actionPos);
  	}

    this.tempGridPosSet.Clear();
    if (actionRadius == 0) {
      this.tempGridPosSet.Add(actionPos);

      // In remove sea modes (currently only possible with radius 0) we also remove the sea level.
      // This is important to allow removing underwater structures at sea level.
      if (actionPos.y < BlockManager.seaLevelBlockY) {
        this.tempGridPosSet.Add(actionPos.WithHeight(BlockManager.seaLevelBlockY));
      }
    } else {
      // Each purchased column in the (2r+1) by (2r+1) square adds one position; unpurchased
      // columns add nothing.
      for (int x = -actionRadius; x <= actionRadius; x++) {
        for (int z = -actionRadius; z <= actionRadius; z++) {
          Coord testCoord = new Coord(actionPos.x + x, actionPos.z + z);
          if (TerrainManager.HasPurchased(testCoord.x, testCoord.z)) {
            int testY;
            if (actionPos.y >= GridPos.minOverlayLayer) {
              // Overlay structures should use the exact layer because they'll be underground otherwise.
              testY = actionPos.y;
            } else {
              testY = bm.GetTerrainGlobalMinY(testCoord.x, testCoord.z);
            }
            this.tempGridPosSet.Add(new GridPos(testCoord.x, testY, testCoord.z));
            // Here only the resource tool adds a sea-level entry, while radius 0 adds one for
            // every tool.
            if (this.cursorTool == CursorTool.RemoveResource && testY < BlockManager.seaLevelBlockY) {
              this.tempGridPosSet.Add(new GridPos(testCoord.x, BlockManager.seaLevelBlockY, testCoord.z));
            }
          }
        }
      }
    }
  }
		
	public void CalcCurrentCost()
  {
    this.currentCost.Clear();
    if (GameManager.Instance.creativeMode) {
      // No cost in this mode.
    } else {
      // Per-item cost of one removal. The loops below add scaled copies or whole copies of it for
      // each position.
      ItemList multiItemCost = Crafting.GetCachedCursorToolCost(this.cursorTool);
      foreach(GridPos gridPos in this.tempGridPosSet) {
        Block block = bm.GetBlock(gridPos);
        if (block != null) {
          if (this.cursorTool == CursorTool.RemoveResource) {
            if (null != block.itemSource) {
              if (block.itemSource.IsGrown()) {
                foreach(KeyValuePair<ItemType, int> entry in multiItemCost.items) {
                  // For example, a cost entry of 4 with a multiplier of 0.6 gives 2.4, which
                  // rounds up to 3.
                  int actualQuantity = Mathf.CeilToInt(entry.Value * Crafting.GetCachedRemoveItemMultiplier(block.itemSource.item));
                  this.currentCost.AddItem(entry.Key, actualQuantity);
                }
              } else {
                foreach(KeyValuePair<ItemType, int> entry in multiItemCost.items) {
                  // Growing sources cost a tenth, rounded up. An entry of 4 costs 1, and any
                  // positive entry costs at least 1.
                  int actualQuantity = Mathf.CeilToInt(entry.Value * 0.1f);
                  this.currentCost.AddItem(entry.Key, actualQuantity);
                }
              }
            }
          } else if (this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter) {
            // Each matching component on a block adds a full copy of the cost, so a block whose
            // path and structure both match costs twice. The overlay test is the same one Perform
            // uses.
            if (null != block.overlayStructure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.overlayStructure.type) && block.overlayStructure.IsDeletable()) {
              this.currentCost.AddList(multiItemCost);
            }
            if (null != block.pathStructure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.pathStructure.type)) {
              this.currentCost.AddList(multiItemCost);
            }
            if (null != block.structure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.structure.type)) {
              this.currentCost.AddList(multiItemCost);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Only the resource tool ignores buildings and agents; the block tools go on to the area checks.
  /// </summary>
  public InvalidReason TargetActionResult(CursorTarget target)
  {
    if (this.cursorTool == CursorTool.RemoveResource) {
      if (null != target.building || null != target.agent) {
        // Not a valid target. Don't need to delete these.
        return InvalidReason.Ignore;
      }
    }

    if (!target.isAssigned) {
      return InvalidReason.Ignore;
    }
    // If any tiles in the AOE are valid, allow it.
    foreach(GridPos otherPos in this.tempGridPosSet) {
      // Relies on tempGridPosSet from the latest LoadState. An empty set falls through to the
      // target's own reason.
      if (this.TileActionResult(otherPos) == InvalidReason.None) {
        return InvalidReason.None;
      }
    }

    // Otherwise return the target's reason.
    return this.TileActionResult(target.actionPosition);
  }

  /// <summary>
  /// Returns Ignore when nothing deletable is here. Returns IsSupportingOtherEntity when removing a
  /// matching base structure would leave something unsupported. Otherwise returns None, which
  /// includes every resource-tool position that has an item source.
  /// </summary>
  public InvalidReason TileActionResult(GridPos testPos)
  {
    if (!this.HasDeletableComponent(testPos)) {
      return InvalidReason.Ignore;
    }

    Block block = BlockManager.Instance.GetBlock(testPos);
    if (block != null) {
      if (this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter) {
        if (null != block.structure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.structure.type)) {
          GridPos testUpPos = testPos.Up;
          Block testBlockAbove = BlockManager.Instance.GetBlock(testUpPos);
          // Refuses removal when the block above holds an entity that needs support, or a
          // structure whose definition requires a terrain base.
          if (testBlockAbove != null && testBlockAbove.HasEntityRequiringSupport()) {
            return InvalidReason.IsSupportingOtherEntity;
          }
          if (testBlockAbove != null && testBlockAbove.structure != null && Data.GetStructureDefDefault(testBlockAbove.structure.type).requiresTerrainBase) {
            return InvalidReason.IsSupportingOtherEntity;
          }
          // A path that the filter would not remove would be left on top of the removed structure,
          // so the removal is refused.
          if (null != block.pathStructure && !Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.pathStructure.type)) {
            return InvalidReason.IsSupportingOtherEntity;
          }
        }
      } // Cursor was a block category.
    }

    return InvalidReason.None;
  }

  /// <summary>
  /// Resource tool: an item source counts. Unfiltered block tool: any overlay, path or base
  /// structure counts, with no filter or deletability check. Filtered block tool: a component must
  /// pass the filter, and an overlay must also be deletable. Any other tool returns false.
  /// </summary>
  public bool HasDeletableComponent(GridPos testPos)
  {
    Block block = BlockManager.Instance.GetBlock(testPos);
    if (block == null) {
      return false;
    }

    if (this.cursorTool == CursorTool.RemoveResource) {
      return (null != block.itemSource); 
    } else if (this.cursorTool == CursorTool.RemoveBlock) {
      return (null != block.overlayStructure || null != block.pathStructure || null != block.structure);
    } else if (this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter) {
      if (null != block.overlayStructure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.overlayStructure.type) && block.overlayStructure.IsDeletable()) {
        return true;
      }
      if (null != block.pathStructure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.pathStructure.type)) {
        return true;     
      }
      if (null != block.structure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.structure.type)) {
        return true;
      }
    } // Cursor was a block category.
    return false;
  }

  public void OnActionDown()
  {
    if (this.cursorTool == CursorTool.RemoveBlockFilter) {
      // Only a pipe filter below the overlay layers turns on the straight-line restriction;
      // CalcRemoveStructureFilter turns it off again.
      if (Structure.IsPipe(this.removeStructureFilter) && this.centerPos.y < GridPos.minOverlayLayer) {
        CustomCursor.Instance.restrictSelectionStraightLine = true;
      }
    }
  }    

  public void Perform(GridPos actionPos, int actionRadius)
  {
    // Uses the stored tool and keeps the current filter, so LoadState with the intended tool must
    // have run earlier.
    this.LoadState(actionPos, actionRadius, this.cursorTool, false);
    this.CalcCurrentCost();

    if (!GameManager.CanPlayerAfford(this.currentCost)) {
      Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
    } else {
      // The cost is charged once for the whole area, before any deletion.
      if (!GameManager.Instance.creativeMode) {
        GameManager.Instance.SubtractFromShared(this.currentCost);
      }

      foreach(GridPos gridPos in this.tempGridPosSet) {
        Block block = bm.GetBlock(gridPos);
        if (block != null) {
          if (this.cursorTool == CursorTool.RemoveResource) {
            if (null != block.itemSource) {
              // Grown and growing sources are both removed; growth only affects the cost.
              block.itemSource.RemoveFromGame(true);
            }
          } else if (this.cursorTool == CursorTool.RemoveBlock || this.cursorTool == CursorTool.RemoveBlockFilter) {
            // Removal order is overlay, then path, then base structure, each tested with the same
            // rules as in CalcCurrentCost.
            if (null != block.overlayStructure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.overlayStructure.type) && block.overlayStructure.IsDeletable()) {
              block.overlayStructure.DeleteFromCursor();
            }
            if (null != block.pathStructure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.pathStructure.type)) {
              block.pathStructure.DeleteFromCursor();
            }
            if (null != block.structure && Structure.IsBlockRemoveFilterCompatible(this.removeStructureFilter, block.structure.type)) {
              block.structure.DeleteFromCursor();
            }
          } // Cursor was a block category.
        }
      }
    } // Can afford.
  }
}
