/*
 * Raises, lowers or flattens a square of terrain columns around a position toward a world height,
 * and charges items scaled by the total height change. LoadState picks the columns to change and
 * sums how much each one moves. CalcCurrentCost turns that sum into a cost.
 * ClampOrFillTerrainToWorldHeight runs both, reshapes the chosen columns and blends their eight
 * neighbours' facing corners. It then repositions terrain structures and moves displaced conveyors
 * onto their remapped nav nodes. The remap collections fill during one modification and are
 * cleared at its end.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainModificationTool
{
	/// <summary>
	/// Base positions (x, the column's global min block y before changes, z) of the columns
	/// LoadState accepted.
	/// </summary>
	private HashSet<GridPos> tempGridPosSet;

	/// <summary>
	/// Accepted columns plus every neighbour touched while blending; each gets
	/// TestRepositionTerrainStructure afterwards.
	/// </summary>
	private HashSet<GridPos> finalGridPosSet;

	/// <summary>
	/// Scratch set reused by IsClampRangeObstructed and cleared at the start of each call.
	/// </summary>
	private HashSet<GridPos> tempClampRangeGridPosSet;

	/// <summary>
	/// Maps every cell swept by a column's height change to that column's new base cell.
	/// </summary>
	public Dictionary<GridPos, GridPos> remappingDictionary;

	/// <summary>
	/// Conveyors lifted off their nodes during reshaping, keyed to the cell they must end up on.
	/// </summary>
	public Dictionary<ItemConveyor, GridPos> conveyorsToRemap;

	public ItemList currentCost;

	/// <summary>
	/// Sum of the per-column changes; zero means no work and no cost.
	/// </summary>
	private int totalDiffChange;

	/// <summary>
	/// dirUp only fills, dirDown only cuts, and any other value flattens.
	/// </summary>
	private int clampDirection;

	/// <summary>
	/// Block layer of the target height. With a block height of 1, a world height of 2.5 gives 2
	/// and -0.5 gives -1, because the value is floored.
	/// </summary>
	public int targetY;

	private BlockManager bm => BlockManager.Instance;

	public TerrainModificationTool()
	{
		tempGridPosSet = new HashSet<GridPos>();
		finalGridPosSet = new HashSet<GridPos>();
		tempClampRangeGridPosSet = new HashSet<GridPos>();
		currentCost = new ItemList();
		remappingDictionary = new Dictionary<GridPos, GridPos>(100, new GridPosEqualityComparer());
		conveyorsToRemap = new Dictionary<ItemConveyor, GridPos>();
	}

	public void LoadState(GridPos position, float worldHeight, int clampDirection, int radius)
	{
		tempGridPosSet.Clear();
		targetY = Mathf.FloorToInt(worldHeight / GridPos.blockHeight);
		this.clampDirection = clampDirection;
		totalDiffChange = 0;
		// Visits a square of side 2 * radius + 1, so radius 0 checks only the centre and radius 2
		// checks 25 columns.
		for (int i = -radius; i <= radius; i++)
		{
			for (int j = -radius; j <= radius; j++)
			{
				Coord coord = new Coord(position.x + i, position.z + j);
				TerrainColumn terrain = bm.GetTerrain(coord.x, coord.z);
				// A column is also skipped when any neighbour is obstructed, because blending
				// later edits the neighbours' corners.
				if (terrain == null || IsClampRangeObstructed(terrain, targetY) || IsNeighborClampRangeObstructed(coord.x, coord.z, targetY))
				{
					continue;
				}
				tempGridPosSet.Add(new GridPos(coord.x, terrain.globalMinBlockY, coord.z));
				int value;
				// Up only fills, down only cuts, anything else flattens both ways.
				if (clampDirection == GridData.dirUp)
				{
					value = terrain.AmountToFillToGlobalHeight(worldHeight);
				}
				else if (clampDirection == GridData.dirDown)
				{
					value = terrain.AmountToClampToGlobalHeight(worldHeight);
				}
				else
				{
					value = terrain.AbsDiffFromGlobalHeight(worldHeight);
				}
				totalDiffChange += value;
			}
		}
	}

	public void CalcCurrentCost()
	{
		currentCost.Clear();
		if (GameManager.Instance.creativeMode)
		{
			return;
		}
		ItemList itemList;
		if (clampDirection == GridData.dirUp)
		{
			itemList = Crafting.GetCachedCursorToolCost(CursorTool.BlockUp);
		}
		else if (clampDirection == GridData.dirDown)
		{
			itemList = Crafting.GetCachedCursorToolCost(CursorTool.BlockDown);
		}
		else
		{
			itemList = Crafting.GetCachedCursorToolCost(CursorTool.FlattenUp);
		}
		foreach (KeyValuePair<ItemType, int> item in itemList.items)
		{
			// Each unit ingredient is multiplied by the total change. For example, 2 of an item
			// per unit with a total change of 7 costs 14.
			currentCost.AddItem(item.Key, item.Value * totalDiffChange);
		}
	}

	public void ClampOrFillTerrainToWorldHeight(GridPos position, float worldHeight, int clampDirection, int radius)
	{
		LoadState(position, worldHeight, clampDirection, radius);
		CalcCurrentCost();
		// Returns before charging when nothing moves, which includes the case where every column
		// was skipped.
		if (totalDiffChange == 0)
		{
			return;
		}
		if (!GameManager.CanPlayerAfford(currentCost))
		{
			Menu.ShowTimedMessage(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford));
			return;
		}
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.SubtractFromShared(currentCost);
		}
		foreach (GridPos tempGridPos in tempGridPosSet)
		{
			TerrainColumn terrain = bm.GetTerrain(tempGridPos.x, tempGridPos.z);
			if (terrain == null)
			{
				Debug.LogWarning("Unable to find terrain column for " + tempGridPos.x + " " + tempGridPos.z);
				continue;
			}
			// The base is read before reshaping so AddAgentRemapping can sweep from the old height
			// to the new one.
			int globalMinBlockY = terrain.globalMinBlockY;
			if (clampDirection == GridData.dirUp)
			{
				terrain.FillToGlobalHeight(worldHeight);
			}
			else if (clampDirection == GridData.dirDown)
			{
				terrain.ClampToGlobalHeight(worldHeight);
			}
			else
			{
				terrain.SetCornersToGlobalHeight(worldHeight, true);
			}
			AddAgentRemapping(terrain, globalMinBlockY);
			terrain.ApplyHeightsToMesh(true);
		}
		finalGridPosSet.Clear();
		foreach (GridPos columnPos in tempGridPosSet)
		{
			finalGridPosSet.Add(columnPos);
			// Offset from the centre. Its sign is reversed, but only absolute values are compared,
			// and an absolute value equal to radius means the column is on the square's edge.
			Coord coord = new Coord(position.x - columnPos.x, position.z - columnPos.z);
			// Only columns on the outer edge of the square, or beside a skipped column, need their
			// neighbours blended; other inner neighbours are already in the set.
			if (Mathf.Abs(coord.x) != radius && Mathf.Abs(coord.z) != radius && !HasNeighborOutsideSet(columnPos))
			{
				continue;
			}
			// Indices 0 to 3 move the neighbour's whole facing side, GridData.Inverse(i). Indices
			// 4 to 7 move only its single facing corner, Inverse(i - 4).
			for (int i = 0; i < 8; i++)
			{
				GridPos neighborPos = columnPos.Offset(i);
				TerrainColumn neighborTerrain = bm.GetTerrain(neighborPos);
				if (neighborTerrain == null)
				{
					continue;
				}
				// The neighbour's base is captured before its corners change, for the remapping
				// sweep and for the structure pass.
				int neighborGlobalMinBlockY = neighborTerrain.globalMinBlockY;
				GridPos neighborBasePos = new GridPos(neighborPos.x, neighborTerrain.globalMinBlockY, neighborPos.z);
				if (!finalGridPosSet.Contains(neighborBasePos))
				{
					finalGridPosSet.Add(neighborBasePos);
				}
				if (i < 4)
				{
					if (clampDirection == GridData.dirUp)
					{
						neighborTerrain.RaiseHeightForCornersOnSide(GridData.Inverse(i), worldHeight);
					}
					else if (clampDirection == GridData.dirDown)
					{
						neighborTerrain.LowerHeightForCornersOnSide(GridData.Inverse(i), worldHeight);
					}
					else
					{
						neighborTerrain.SetHeightForCornersOnSide(GridData.Inverse(i), worldHeight, true);
					}
					neighborTerrain.ApplyHeightsToMesh(true);
				}
				else
				{
					if (clampDirection == GridData.dirUp)
					{
						neighborTerrain.RaiseCorner(GridData.Inverse(i - 4), worldHeight);
					}
					else if (clampDirection == GridData.dirDown)
					{
						neighborTerrain.LowerCorner(GridData.Inverse(i - 4), worldHeight);
					}
					else
					{
						neighborTerrain.SetCorner(GridData.Inverse(i - 4), worldHeight, true);
					}
					neighborTerrain.ApplyHeightsToMesh(true);
				}
				AddAgentRemapping(neighborTerrain, neighborGlobalMinBlockY);
			}
		}
		// The metadata queue is processed once after the terrain is applied and again after
		// structures are repositioned.
		TerrainManager.ApplyTerrainModification();
		bm.ProcessMetadataQueue();
		foreach (GridPos finalGridPos in finalGridPosSet)
		{
			bm.TestRepositionTerrainStructure(finalGridPos);
		}
		bm.ProcessMetadataQueue();
		// If the target node already holds the conveyor, only its transform is snapped. If the
		// node is empty, the conveyor moves there. Otherwise the conveyor is left without a node.
		foreach (KeyValuePair<ItemConveyor, GridPos> conveyorRemap in conveyorsToRemap)
		{
			NavData data = NavManager.Instance.GetData(conveyorRemap.Value);
			if (data != null)
			{
				if (data.occupyingAgent == conveyorRemap.Key)
				{
					conveyorRemap.Key.MoveToCurrentPositionAndRotation();
				}
				else if (null == data.occupyingAgent)
				{
					Debug.Log("REPOSITION " + conveyorRemap.Key.ToString() + " to " + data.ToString());
					conveyorRemap.Key.RepositionToNode(data);
				}
				else
				{
					Debug.LogError("Couldn't reposition, target remap node is occupied by something else!");
				}
			}
			else
			{
				Debug.LogError("Couldn't find next nav node after remapping! Agent will have null occupying node");
			}
		}
		remappingDictionary.Clear();
		conveyorsToRemap.Clear();
	}

	/// <summary>
	/// Queues the cells between the old base and the new base. Raising the base from 3 to 5 queues
	/// 3 and 4, lowering it from 5 to 3 queues 5 and 4, and no change queues only the base itself.
	/// </summary>
	private void AddAgentRemapping(TerrainColumn c, int originalY)
	{
		int x = c.coord.x;
		int z = c.coord.z;
		int globalMinBlockY = c.globalMinBlockY;
		GridPos finalPos = new GridPos(x, globalMinBlockY, z);
		if (globalMinBlockY > originalY)
		{
			for (int i = originalY; i < globalMinBlockY; i++)
			{
				QueueOccupyingAgentsForRemap(new GridPos(x, i, z), finalPos);
			}
		}
		else if (globalMinBlockY < originalY)
		{
			for (int y = originalY; y > globalMinBlockY; y--)
			{
				QueueOccupyingAgentsForRemap(new GridPos(x, y, z), finalPos);
			}
		}
		else if (globalMinBlockY == originalY)
		{
			QueueOccupyingAgentsForRemap(new GridPos(x, globalMinBlockY, z), finalPos);
		}
	}

	private void QueueOccupyingAgentsForRemap(GridPos originalPos, GridPos finalPos)
	{
		remappingDictionary[originalPos] = finalPos;
		NavData data = NavManager.Instance.GetData(originalPos);
		// The occupant is detached and its node freed so the later pass can place it. A conveyor
		// queued twice keeps its last target.
		if (data != null && null != data.occupyingAgent)
		{
			ItemConveyor occupyingAgent = data.occupyingAgent;
			conveyorsToRemap[occupyingAgent] = finalPos;
			NavManager.Instance.SetOccupied(occupyingAgent.occupiedNode, null);
			occupyingAgent.occupiedNode = null;
		}
	}

	/// <summary>
	/// Returns true for an unpurchased column, or for any block between the base and targetY
	/// inclusive, in either direction, that holds a building, structure, overlay or non-footpath
	/// path. For example, a base of 4 and a target of 2 checks 4, 3 and 2.
	/// </summary>
	private bool IsClampRangeObstructed(TerrainColumn c, int targetY)
	{
		tempClampRangeGridPosSet.Clear();
		if (!TerrainManager.HasPurchased(c.coord.x, c.coord.z))
		{
			return true;
		}
		if (targetY >= c.globalMinBlockY)
		{
			for (int i = c.globalMinBlockY; i <= targetY; i++)
			{
				tempClampRangeGridPosSet.Add(new GridPos(c.coord.x, i, c.coord.z));
			}
		}
		else
		{
			for (int i = c.globalMinBlockY; i >= targetY; i--)
			{
				tempClampRangeGridPosSet.Add(new GridPos(c.coord.x, i, c.coord.z));
			}
		}
		foreach (GridPos tempClampRangeGridPos in tempClampRangeGridPosSet)
		{
			Block block = bm.GetBlock(tempClampRangeGridPos);
			if (block != null && (null != block.obstructingBuilding || null != block.structure || (null != block.pathStructure && block.pathStructure.type != StructureType.FootPath) || null != block.overlayStructure))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Matches on x and z only, with a linear scan, because stored positions carry each column's
	/// own base y. Returns true at the first of the eight neighbours that is not accepted.
	/// </summary>
	private bool HasNeighborOutsideSet(GridPos p)
	{
		for (int i = 0; i < 8; i++)
		{
			GridPos n = p.Offset(i);
			bool found = false;
			foreach (GridPos g in tempGridPosSet)
			{
				if (g.x == n.x && g.z == n.z)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				return true;
			}
		}
		return false;
	}

	private bool IsNeighborClampRangeObstructed(int centerX, int centerZ, int targetY)
	{
		// Missing neighbour columns count as unobstructed.
		Coord coord = new Coord(centerX, centerZ);
		for (int i = 0; i < 8; i++)
		{
			Coord neighborCoord = coord.Offset(i);
			TerrainColumn terrain = bm.GetTerrain(neighborCoord.x, neighborCoord.z);
			if (terrain != null && IsClampRangeObstructed(terrain, targetY))
			{
				return true;
			}
		}
		return false;
	}
}
