using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A market: it stocks the goods of its groups and sells them to the houses its influence network
/// (the paths around it) reaches.
/// </summary>
public class Market : Building
{
	[System.NonSerialized] public List<House> linkedHouses;
	/// <summary>Path positions the market serves; a house whose footprint touches them is linked.</summary>
	[System.NonSerialized] public HashSet<GridPos> cachedInfluenceNetwork;
	[System.NonSerialized] public bool isCachedNetworkStale = true;

	protected override void Awake() {
		base.Awake();
		linkedHouses = new List<House>();
		cachedInfluenceNetwork = new HashSet<GridPos>(new GridPosEqualityComparer());
	}

	/// <summary>
	/// The influence network: the positions around the market and every position reached from them
	/// along market paths (NavManager.searchConditionMarketPath).
	/// </summary>
	protected override void PerformCalcLinkedPositions() {
		base.PerformCalcLinkedPositions();
		cachedInfluenceNetwork.Clear();
		NavSearchConditionMarketPath condition = NavManager.Instance.searchConditionMarketPath;
		condition.origin = block.Position;
		NavManager.Instance.openQueue.Clear();
		foreach (GridPos p in cachedNavFootprint) {
			cachedInfluenceNetwork.Add(p);
			NavData node = NavManager.Instance.GetData(p);
			if (node != null && condition.IsValidWalkabilityResult(node)) {
				NavManager.Instance.openQueue.Enqueue(node);
			}
		}
		if (NavManager.Instance.openQueue.Count > 0) {
			NavManager.Instance.LoadNavPositionsWithCondition(condition, cachedInfluenceNetwork);
		}
		isCachedNetworkStale = false;
	}

	/// <summary>
	/// Upgraded houses buy more: every upgrade level among the linked houses adds HouseUpgradeBonus
	/// to the market's speed.
	/// </summary>
	public override void CalcStaticProductionModifier() {
		base.CalcStaticProductionModifier();
		int houseLevels = 0;
		foreach (House h in linkedHouses) {
			if (h != null) {
				houseLevels += h.LevelOfUpgrade(RecipeType.UpgradeHouse);
			}
		}
		float bonus = houseLevels * Data.HouseUpgradeBonus;
		productionModifierBuildingType += bonus;
		productionModifierBaseline += bonus;
		CalcDynamicProductionModifier();
	}

	public override void HighlightAllEntityLinks() {
		base.HighlightAllEntityLinks();
		foreach (House h in linkedHouses) {
			TileHighlightManager.HighlightExistingLink(h);
		}
	}

	public override void ClearAllEntityLinks() {
		base.ClearAllEntityLinks();
		foreach (House h in linkedHouses) {
			if (h != null) {
				h.linkedMarkets.Remove(this);
			}
		}
		linkedHouses.Clear();
	}
}
