/*
 * Turns packable items into packages and back using fixed slots whose input or output role depends
 * on whether a Package or Unpackage recipe is assigned. TryBeginProduction scans the slots
 * round-robin from nextSlotIndex and fills in the recipe's inputs and outputs for the first slot
 * that can be processed. nextSlotIndex is saved, so the rotation carries over a reload.
 */
using UnityEngine;


public class Packager : Building
{
	/// <summary>
	/// Holds the slot where the next scan starts; it is set one past the slot last used so that
	/// filled slots take turns.
	/// </summary>
	public int nextSlotIndex;
	protected override void LoadFromData(BuildingData data)
	{
		base.LoadFromData(data);
		nextSlotIndex = data.IntProperty("nextSlotIndex");
	}

	public override BuildingData GetData()
	{
		BuildingData data = base.GetData();
		data.AddInt("nextSlotIndex", nextSlotIndex);
		return data;
	}

	public override void ReconfigureSlotsFromCurrentRecipes()
	{
		// Fixed slots are created only once, when none exist yet.
		if (slotInventory.itemSlotList.itemSlots.Count == 0)
		{
			LoadFixedItemSlots();
		}

		// If both recipes are assigned, the later one in the list wins, because each pass
		// overwrites the slot types.
		foreach (RecipeInstance rec in currentlyAssignedRecipes)
		{
			if (rec.type == RecipeType.Package)
			{
				foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
				{
					if (slot.designatedItemType == ItemType.FilterPackable)
					{
						slot.baseSlotType = SlotType.Input;
					}
					else if (slot.designatedItemType == ItemType.FilterPackage)
					{
						slot.baseSlotType = SlotType.Output;
					}
				}
				continue;
			}
			if (rec.type == RecipeType.Unpackage)
			{
				foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
				{
					if (slot.designatedItemType == ItemType.FilterPackable)
					{
						slot.baseSlotType = SlotType.Output;
					}
					else if (slot.designatedItemType == ItemType.FilterPackage)
					{
						slot.baseSlotType = SlotType.Input;
					}
				}
				continue;
			}
		}
	}
	public override void CalcCombinedInputsAndOutputs()
	{
		combinedRecipeInputs.Clear();
		combinedRecipeOutputs.Clear();
		foreach (RecipeInstance rec in currentlyAssignedRecipes)
		{
			foreach (ItemCount ic in rec.recipeTemplate.cachedInput)
			{
				// Currency inputs are left out of the combined inputs.
				if (Item.IsCurrency(ic.itemType))
				{
					continue;
				}
				combinedRecipeInputs.AddItemCount(ic);
			}
			foreach (ItemCount ic in rec.recipeTemplate.cachedOutput)
			{
				// Outputs are recorded by item type only, and counts are dropped.
				combinedRecipeOutputs.Add(ic.itemType);
			}
		}
	}

	public override void TryBeginProduction(RecipeInstance recipeInstance)
	{
		bool anyOutputFull = false;
		int numSlots = slotInventory.itemSlotList.itemSlots.Count;
		for (int j = 0; j < numSlots; j++)
		{
			// For example, with 4 slots and nextSlotIndex 2 the order is 2, 3, 0, 1. An index
			// equal to numSlots after the last slot wraps to 0 here.
			int i = (j + nextSlotIndex) % numSlots;
			ItemSlot slot = slotInventory.itemSlotList.itemSlots[i];
			if (slot.itemCount == 0)
			{
				continue;
			}
			ItemType slotFilled = slot.filledItemType;
			if (recipeInstance.type == RecipeType.Package)
			{
				// Packing needs packageCapacity units of one packable item plus room for one
				// packed item.
				if (Item.IsPackable(slotFilled) && inventory.Count(slotFilled) >= Item.packageCapacity)
				{
					if (inventory.HasSpaceForSingleItem(Item.PackedItem(slotFilled), SlotFilter.None))
					{
						recipeInstance.ClearInstanceItems();
						recipeInstance.inputs.Add(new ItemCount(slotFilled, Item.packageCapacity));
						recipeInstance.outputs.Add(new ItemCount(Item.PackedItem(slotFilled), 1));
						ConsumeAndBeginProduction(recipeInstance);
						nextSlotIndex = i + 1;
						return;
					}
					// Input was enough but there was no room, so the final state is OutputFull
					// rather than InputStarved.
					anyOutputFull = true;
				}
			}
			else if (recipeInstance.type == RecipeType.Unpackage)
			{
				if (Item.MatchesFilterCache(slotFilled, ItemType.FilterPackage))
				{
					// Unpacking needs room for packageCapacity units of the unpacked item.
					if (inventory.HasSpaceForItem(Item.UnpackedItem(slotFilled), Item.packageCapacity, SlotFilter.None))
					{
						recipeInstance.ClearInstanceItems();
						recipeInstance.inputs.Add(new ItemCount(slotFilled, 1));
						recipeInstance.outputs.Add(new ItemCount(Item.UnpackedItem(slotFilled), Item.packageCapacity));
						ConsumeAndBeginProduction(recipeInstance);
						nextSlotIndex = i + 1;
						return;
					}
					anyOutputFull = true;
				}
			}
		}
		if (anyOutputFull)
		{
			recipeInstance.productionState = ProductionState.OutputFull;
			return;
		}
		recipeInstance.productionState = ProductionState.InputStarved;
	}
}
