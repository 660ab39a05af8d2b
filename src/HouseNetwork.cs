/*
 * Rebuilds one house's neighbour set by flooding outward from its walkable footprint cells under
 * the neighbour search condition; each other house whose footprint is found among the reached
 * cells becomes a neighbour and adds its upgrade level, and happiness is recalculated from that.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which houses neighbour each other: those reached from a house along a short walk
/// (NavManager.searchConditionHouseNeighbors). A house's neighbours' upgrades raise its happiness.
/// </summary>
public static class HouseNetwork
{
	public static void LoadNeighborHouses(House house) {
		// Reset first, so returning early on a missing block leaves no old neighbours or bonus.
		house.neighborHouses.Clear();
		house.linkedHouseUpgrades = 0;
		if (house.block == null) {
			return;
		}
		if (house.isCachedNavFootprintStale) {
			house.CalcAllLinkedPositions();
		}
		NavSearchConditionHouseNeighbors condition = NavManager.Instance.searchConditionHouseNeighbors;
		condition.origin = house.block.Position;
		// Every footprint cell counts as reached, but only walkable ones seed the search.
		HashSet<GridPos> reached = new HashSet<GridPos>(new GridPosEqualityComparer());
		NavManager.Instance.openQueue.Clear();
		foreach (GridPos p in house.cachedNavFootprint) {
			reached.Add(p);
			NavData node = NavManager.Instance.GetData(p);
			if (node != null && condition.IsValidWalkabilityResult(node)) {
				NavManager.Instance.openQueue.Enqueue(node);
			}
		}
		if (NavManager.Instance.openQueue.Count > 0) {
			NavManager.Instance.LoadNavPositionsWithCondition(condition, reached);
		}
		HashSet<Building> houses = BuildingManager.Houses();
		if (houses != null) {
			foreach (Building b in houses) {
				House other = b as House;
				if (other == null || other == house) {
					continue;
				}
				if (GridPos.IsSetInSet(reached, other.cachedNavFootprint)) {
					house.neighborHouses.Add(other);
					house.linkedHouseUpgrades += other.LevelOfUpgrade(RecipeType.UpgradeHouse);
				}
			}
		}
		// Two neighbours at levels 1 and 2 give linkedHouseUpgrades 3, which feeds the happiness
		// multiplier.
		house.RecalcHappiness();
	}
}
