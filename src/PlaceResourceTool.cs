/*
 * Places fully grown fish or plant resources on one grid position or on a square of columns around
 * it. PerformAction fills tempGridPosSet through LoadState, then clears the cost through
 * CalcCurrentCost and charges it outside creative mode. It then places a resource at each gathered
 * position that PlaceResourceResult accepts. Each placement queues block metadata and linked
 * buildings, and the queue is processed after the loop.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaceResourceTool {
  public HashSet<GridPos> tempGridPosSet;
  public ItemList currentCost;
  ItemType currentResourceType;

  BlockManager bm { get { return BlockManager.Instance; } }

  public PlaceResourceTool()
  {
		this.currentCost = new ItemList();
		this.tempGridPosSet = new HashSet<GridPos>();
  }

  public bool IsValidActionTarget(GridPos testPos)
  {
    // Uses the resource type stored by the last LoadState, so LoadState must run before this.
    return PlaceResourceResult(currentResourceType, testPos) == InvalidReason.None;
  }

  /// <summary>
  /// Checks run in order and the first failure is returned: purchased terrain, navigation data,
  /// occupancy, and then surface type and height. A null navData returns before the fish check
  /// reads it.
  /// </summary>
  public static InvalidReason PlaceResourceResult(ItemType itemType, GridPos testPos)
  {
    if (!TerrainManager.HasPurchased(testPos.x, testPos.z)) {
      return InvalidReason.TerrainNotPurchasedYet;
    }

    NavData navData = NavManager.Instance.GetData(testPos);
    if (navData == null) {
      return InvalidReason.InvalidPath;
    } else if (navData.isOccupied) {
      return InvalidReason.Occupied;
    }

    Block block = BlockManager.Instance.GetBlock(testPos);
    if (block != null && block.HasAnyGameEntity()) {
      if (null != block.itemSource) {
        return InvalidReason.Occupied;
      } else if (block.structure != null && block.structure.type == Item.RequiredPlantStructure(itemType)) {
        // We allow planting fishes or plants on top of structures of the required type.
      } else {
        return InvalidReason.Occupied;
      }
    }

    if (itemType == ItemType.Fish) {
      if (navData.navPathType != NavPathType.OceanSurface) {
        return InvalidReason.RequiresSeaLevel;
      }
    } else {
      if (!navData.IsTerrain()) {
        return InvalidReason.RequiresTerrain;
      }
    }

    // This also applies to fish, so a position below the sea-level row is rejected even on ocean
    // surface.
    if (testPos.y < BlockManager.seaLevelBlockY) {
      return InvalidReason.RequiresTerrain;
    }

    return InvalidReason.None;
  }

  public void LoadState(ItemType resourceType, GridPos actionPos, int actionRadius)
  {
    this.currentResourceType = resourceType;
    this.tempGridPosSet.Clear();
    // Radius 0 keeps the exact position, including its height, and skips the purchase check;
    // PlaceResourceResult rejects unpurchased positions later.
    if (actionRadius == 0) {
      this.tempGridPosSet.Add(actionPos);
    } else {
      // A radius r covers a (2r+1) by (2r+1) square of columns. Radius 1 gives up to 9 positions,
      // one for each purchased column, at that column's terrain minimum height.
      for (int x = -actionRadius; x <= actionRadius; x++) {
        for (int z = -actionRadius; z <= actionRadius; z++) {
          Coord testCoord = new Coord(actionPos.x + x, actionPos.z + z);
          if (TerrainManager.HasPurchased(testCoord.x, testCoord.z)) {
            int terrainY = bm.GetTerrainGlobalMinY(testCoord.x, testCoord.z);
            // For example, a seabed at height 2 with sea level 5 becomes 5, so fish are placed on
            // the surface row.
            if (currentResourceType == ItemType.Fish) {
              // If we're planting fish, only allowing planting at or below sea level.
              terrainY = Mathf.Max(terrainY, BlockManager.seaLevelBlockY);
            }
            this.tempGridPosSet.Add(new GridPos(testCoord.x, terrainY, testCoord.z));
          }
        }
      }
    }
  }
		
	public void CalcCurrentCost()
  {
    this.currentCost.Clear();
    // No cost in either mode.
  }

  public void PerformAction(ItemType resourceToPlace, GridPos actionPos, int actionRadius)
  {
    this.LoadState(resourceToPlace, actionPos, actionRadius);
    this.CalcCurrentCost();

    if (!GameManager.CanPlayerAfford(this.currentCost)) {
      Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
    } else {
      if (!GameManager.Instance.creativeMode) {
        GameManager.Instance.SubtractFromShared(this.currentCost);
      }

      // Positions that fail the validity check are skipped and no message is shown for them.
      foreach(GridPos gridPos in this.tempGridPosSet) {
        if (IsValidActionTarget(gridPos)) {
          this.bm.CreateFullyGrownItemSource(this.currentResourceType, gridPos, false);
          this.bm.TryQueueMetadata(gridPos);
          BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(this.currentResourceType, gridPos);
        }
      }
      // Runs after the loop, so the queue filled by every placement is handled in a single pass.
      this.bm.ProcessMetadataQueue();
    } // Can afford.
  }
}
