using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A building under construction: it collects the cost of the building it becomes in construction
/// slots and turns into that building once they are full. Upgrades it was given are applied to the
/// finished building.
/// </summary>
public class Construction : Building
{
	[System.NonSerialized] public BuildingType constructionType;

	public void AssignConstructionType(BuildingType t) {
		constructionType = t;
		slotInventory.ResetToDefault();
		LoadFixedItemSlots();
	}

	/// <summary>
	/// One construction slot for each item of the target building's cost, holding that count.
	/// </summary>
	public override void LoadFixedItemSlots() {
		if (constructionType == BuildingType.None) {
			return;
		}
		foreach (KeyValuePair<ItemType, int> kvp in Crafting.GetCachedBuildingCost(constructionType).items) {
			if (kvp.Value > 0 && Item.IsDefaultPhysicalItem(kvp.Key)) {
				slotInventory.AddSlot(new ItemSlot(SlotType.Construction, kvp.Key, kvp.Value));
			}
		}
		CalcInventoryMetadata();
	}

	/// <summary>
	/// The cost items still missing.
	/// </summary>
	public override HashSet<ItemType> ItemsAccepted() {
		HashSet<ItemType> result = new HashSet<ItemType>(new ItemEqualityComparer());
		foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots) {
			if (slot.baseSlotType == SlotType.Construction && slot.itemCount < slot.rawCapacity) {
				result.Add(slot.designatedItemType);
			}
		}
		return result;
	}

	bool IsComplete() {
		foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots) {
			if (slot.baseSlotType == SlotType.Construction && slot.itemCount < slot.rawCapacity) {
				return false;
			}
		}
		return constructionType != BuildingType.None;
	}

	public override void ProcessInventoryChange(InventoryChangeMode pendingInventoryChange) {
		base.ProcessInventoryChange(pendingInventoryChange);
		if (!GameManager.isLoading && !isBeingDestroyed && IsComplete()) {
			CompleteConstruction();
		}
	}

	/// <summary>
	/// Saved under the target type and flagged, so a load makes a construction again.
	/// </summary>
	public override BuildingData GetData() {
		BuildingData data = base.GetData();
		data.type = constructionType;
		data.isConstruction = "1";
		return data;
	}

	public override string Title() {
		return TextDisplay.GetLabel(type) + " " + TextDisplay.GetLabel(constructionType);
	}

	/// <summary>
	/// Replaces the construction with the finished building, which keeps the place, facing and
	/// upgrades; the collected materials are used up.
	/// </summary>
	public void CompleteConstruction() {
		if (constructionType == BuildingType.None || block == null) {
			return;
		}
		GridPos pos = block.Position;
		int dir = facingDir;
		BuildingType finishedType = constructionType;
		Dictionary<RecipeType, int> upgrades = new Dictionary<RecipeType, int>(upgradeList);
		RemoveFromGame(true);
		Building finished = BlockManager.Instance.CreateBuildingFromCursor(finishedType, pos, dir);
		if (finished == null) {
			return;
		}
		foreach (KeyValuePair<RecipeType, int> kvp in upgrades) {
			if (kvp.Value > 0) {
				finished.SetUpgrade(kvp.Key, kvp.Value);
			}
		}
		finished.UpdateDisplay();
	}
}
