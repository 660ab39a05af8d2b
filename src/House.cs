using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A lodge: it houses population, keeps a few of each good it needs and consumes them, paying for
/// every item it uses and giving happiness while its needs are met. Higher house levels unlock more
/// needs, hold more people and give more happiness.
/// </summary>
public class House : Building
{
	[System.NonSerialized] public List<Market> linkedMarkets;
	/// <summary>Houses reached from this one along paths (HouseNetwork).</summary>
	[System.NonSerialized] public HashSet<House> neighborHouses;
	/// <summary>Upgrade levels of the neighbouring houses, which raise this house's happiness.</summary>
	[System.NonSerialized] public int linkedHouseUpgrades;

	protected override void Awake() {
		base.Awake();
		linkedMarkets = new List<Market>();
		neighborHouses = new HashSet<House>();
	}

	int HouseLevel {
		get {
			return LevelOfUpgrade(RecipeType.UpgradeHouse);
		}
	}

	/// <summary>
	/// Population the house holds at its level; levels past the table keep the last entry.
	/// </summary>
	public int CalcCapacity() {
		int[] provided = Crafting.GetCachedBuildingDef(type).populationProvided;
		if (provided == null || provided.Length == 0) {
			return 0;
		}
		return provided[Mathf.Min(HouseLevel, provided.Length - 1)];
	}

	public ProgressValueHappiness GetSupplyValue(ItemType goodsType) {
		if (itemConsumer == null) {
			return null;
		}
		return itemConsumer.GetSupplyValue(goodsType);
	}

	public bool IsLinkedToMarketType(BuildingType marketType) {
		foreach (Market m in linkedMarkets) {
			if (m != null && m.type == marketType) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Needs above the house's level stay locked (when house requirements are on).
	/// </summary>
	void UpdateLocks() {
		if (itemConsumer == null) {
			return;
		}
		int level = HouseLevel;
		foreach (KeyValuePair<ItemType, ProgressValueHappiness> kvp in itemConsumer.resourceValues) {
			SatisfactionCategory category = kvp.Value.satisfactionCategory;
			kvp.Value.isLocked = GameManager.addMinHouseRequirements && category != null && category.minHouseUpgrades > level;
		}
	}

	/// <summary>
	/// The need categories the house takes goods for at its level.
	/// </summary>
	public override HashSet<ItemType> ItemsAccepted() {
		HashSet<ItemType> result = new HashSet<ItemType>(new ItemEqualityComparer());
		if (itemConsumer == null) {
			return result;
		}
		UpdateLocks();
		foreach (KeyValuePair<ItemType, ProgressValueHappiness> kvp in itemConsumer.resourceValues) {
			if (!kvp.Value.isLocked) {
				result.Add(kvp.Key);
			}
		}
		return result;
	}

	/// <summary>
	/// The item fills an unlocked need and the house has room for it.
	/// </summary>
	public bool WantsItem(ItemType item) {
		ProgressValueHappiness value = GetSupplyValue(item);
		if (value == null) {
			return false;
		}
		UpdateLocks();
		return !value.isLocked && inventory.HasSpaceForSingleItem(item, SlotFilter.ExcludeOutput);
	}

	/// <summary>
	/// Needs run down over time; an empty need takes one matching item from the house, which the
	/// house pays for.
	/// </summary>
	public override void UpdateBuildingSimulation() {
		base.UpdateBuildingSimulation();
		if (itemConsumer == null || itemConsumer.resourceValues == null) {
			return;
		}
		UpdateLocks();
		itemConsumer.DepleteSupply();
		bool changed = itemConsumer.didStateChange;
		foreach (ProgressValueHappiness value in new List<ProgressValueHappiness>(itemConsumer.resourceValues.Values)) {
			if (!value.isLocked && value.currentValue <= 0f && TryConsumeFor(value)) {
				changed = true;
			}
		}
		if (changed) {
			RecalcHappiness();
		}
	}

	bool TryConsumeFor(ProgressValueHappiness value) {
		ItemType found = ItemType.None;
		foreach (KeyValuePair<ItemType, int> held in slotInventory.itemList.items) {
			if (held.Value > 0 && GetSupplyValue(held.Key) == value) {
				found = held.Key;
				break;
			}
		}
		if (found == ItemType.None || inventory.RemoveItem(found, 1) == 0) {
			return false;
		}
		value.Consume(found);
		HouseSellData sellData;
		if (Crafting.houseSellData.TryGetValue(found, out sellData) && sellData.goldValue > 0) {
			GameManager.Instance.ModifyPlayerResource(targetID, sellData.coinType, sellData.goldValue);
			ShowCurrencyGainAlert(sellData.coinType, sellData.goldValue);
		}
		OnInventoryChanged(InventoryChangeMode.Remove);
		return true;
	}

	/// <summary>
	/// Each met need gives its category's value; every level of this house and of its neighbours
	/// adds HouseUpgradeBonus to that.
	/// </summary>
	public void RecalcHappiness() {
		int total = 0;
		if (itemConsumer != null) {
			foreach (KeyValuePair<ItemType, ProgressValueHappiness> kvp in itemConsumer.resourceValues) {
				if (!kvp.Value.isLocked && kvp.Value.happinessValue > 0f) {
					total += Data.ValueForSatisfyingCategory(kvp.Key);
				}
			}
		}
		float multiplier = 1f + Data.HouseUpgradeBonus * (HouseLevel + linkedHouseUpgrades);
		int next = Mathf.RoundToInt(total * multiplier);
		if (next != currentHappinessProvided) {
			currentHappinessProvided = next;
			if (GameManager.Instance != null) {
				GameManager.Instance.isHappinessStale = true;
			}
		}
	}

	public override void OnUpgraded() {
		base.OnUpgraded();
		UpdateLocks();
		RecalcHappiness();
		BuildingManager.isHouseNetworkMetadataStale = true;
	}

	protected override void LoadFromData(BuildingData data) {
		base.LoadFromData(data);
		UpdateLocks();
		RecalcHappiness();
	}

	public override void HighlightAllEntityLinks() {
		base.HighlightAllEntityLinks();
		foreach (Market m in linkedMarkets) {
			TileHighlightManager.HighlightExistingLink(m);
		}
	}

	public override void ClearAllEntityLinks() {
		base.ClearAllEntityLinks();
		foreach (Market m in linkedMarkets) {
			if (m != null) {
				m.linkedHouses.Remove(this);
			}
		}
		linkedMarkets.Clear();
		foreach (House h in neighborHouses) {
			if (h != null) {
				h.neighborHouses.Remove(this);
			}
		}
		neighborHouses.Clear();
	}
}
