/*
 * Works out which mine-shaft structures and mine-output item sources a mine links to.
 * PerformCalcLinkedPositions rebuilds the cached shaft network only while isMineShaftNetworkStale
 * is set, which loading and repositioning do. It then uses that cache, plus a square of terrain
 * around the mine, to collect item sources. LoadMineShaftInfluenceGrid seeds the shared NavManager
 * open queue from the mine's outer foundation cells and floods out through positions that the
 * mining condition accepts. Both static helpers fill caller-owned sets and reuse shared scratch
 * collections, which they clear on each call.
 */
using JalleLor.Common;
using System.Collections.Generic;
using UnityEngine;
using static BlockManager;
using static GameManager;

public class Mine : Building
{
	public bool isResourceNetworkStale = false;
	public bool isMineShaftNetworkStale = false;
	/// <summary>
	/// Holds the positions found by LoadMineShaftInfluenceGrid; it is reused across link
	/// recalculations until isMineShaftNetworkStale is set again.
	/// </summary>
	public HashSet<GridPos> cachedMineShaftNetwork;
	protected override void Awake()
	{
		cachedMineShaftNetwork = new HashSet<GridPos>();
		base.Awake();
	}

	protected override void OnCreatedFromCursor(BuildingType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		BuildingManager.CalcAllHouseMarketLinks(false);
	}

	protected override void LoadFromData(BuildingData data)
	{
		base.LoadFromData(data);
		// A loaded mine starts with an empty cache, so this forces a rebuild on the next link
		// calculation.
		isMineShaftNetworkStale = true;
	}

	protected override void PerformCalcLinkedPositions()
	{
		if (isMineShaftNetworkStale)
		{
			cachedMineShaftNetwork.Clear();
			LoadMineShaftInfluenceGrid(cachedMineShaftNetwork, block.Position);
			isMineShaftNetworkStale = false;
		}
		foreach (GridPos pos in cachedMineShaftNetwork)
		{
			Block block = BlockManager.Instance.GetBlock(pos);
			if (block != null && block.pathStructure != null
				&& block.pathStructure.type == StructureType.MineShaft)
			{
				linkedStructures.AddChild(block.pathStructure, true);
			}
		}
		// This is a shared scratch set, so it is cleared before filling to keep positions from an
		// earlier caller out.
		GameManager.Instance.tempReusablePositionSet.Clear();
		// For example, if the radius is 2 this adds a 5x5 square of 25 terrain positions. Each
		// shaft position then adds its 3x3 neighbourhood at height 1300 and at terrain height.
		LoadMiningLinkedPositions(GameManager.Instance.tempReusablePositionSet, block.Position, cachedMineShaftNetwork);
		foreach (GridPos pos in GameManager.Instance.tempReusablePositionSet)
		{
			Block block = BlockManager.Instance.GetBlock(pos);
			if (block != null && block.itemSource != null
				&& Item.MatchesFilterCache(block.itemSource.item, ItemType.FilterMineOutput))
			{
				linkedItemSources.AddChild(block.itemSource, true);
			}
		}
		isResourceNetworkStale = false;
	}


	public override void OnRepositioned()
	{
		base.OnRepositioned();
		isMineShaftNetworkStale = true;
		// Marks this mine's shaft cache for rebuild and sets the manager-wide flag that mine-shaft
		// links are stale.
		BlockManager.Instance.areAnyMineShaftLinksStale = true;
	}


	public static void LoadMiningLinkedPositions(HashSet<GridPos> targetList, GridPos origin, HashSet<GridPos> miningNetwork)
	{
		int maxDistance = NaturalResourceRadius(BuildingType.Mine);
		for (int i = -maxDistance; i <= maxDistance; i++)
		{
			for (int j = -maxDistance; j <= maxDistance; j++)
			{
				GridPos pos = BlockManager.Instance.GetTerrainPos(i + origin.x, j + origin.z);
				targetList.Add(pos);
			}
		}
		// Uses a shared scratch set that must be cleared first; being a set, it also merges the
		// overlapping 3x3 neighbourhoods of adjacent shaft cells.
		HashSet<Coord> linkCoords = GameUtility.Instance.miningCoordSet;
		linkCoords.Clear();
		foreach (GridPos pos in miningNetwork)
		{
			for (int i = -1; i <= 1; i++)
			{
				for (int j = -1; j <= 1; j++)
				{
					linkCoords.Add(new Coord(pos.x + i, pos.z + j));
				}
			}
		}
		foreach (Coord coord in linkCoords)
		{
			targetList.Add(new GridPos(coord.x, 1300, coord.z));
			targetList.Add(BlockManager.Instance.GetTerrainPos(coord.x, coord.z));
		}
	}

	public static void LoadMineShaftInfluenceGrid(HashSet<GridPos> targetList, GridPos origin)
	{
		// Without deep mining research the target set is left untouched, so the mine has no shaft
		// network.
		if (!Research.IsCompleted(RecipeType.ResearchDeepMining))
		{
			return;
		}

		// The open queue is shared, so it is cleared before seeding; otherwise the search would
		// expand leftover entries.
		NavManager.Instance.openQueue.Clear();
		GridPos baseGridPos = origin.WithHeight(1300);

		foreach (GridPos foundationPos in FoundationPositions(BuildingType.Mine, baseGridPos, 0))
		{
			targetList.Add(foundationPos.WithHeight(1300));
		}
		NavSearchConditionResourceLinks condition = NavManager.Instance.MiningSearchCondition(baseGridPos);
		foreach (GridPos outerPos in FoundationOuterPositions(BuildingType.Mine, baseGridPos, 0, false))
		{
			NavData outerData = NavManager.Instance.GetData(outerPos);
			if (outerData != null && condition.IsValidWalkabilityResult(outerData))
			{
				NavManager.Instance.openQueue.Enqueue(outerData);
			}
		}
		
		// If no outer cell passed the condition, only the foundation positions remain in the
		// result.
		if (NavManager.Instance.openQueue.Count == 0)
		{
			return;
		}
		NavManager.Instance.LoadNavPositionsWithCondition(condition, targetList);
	}
}
