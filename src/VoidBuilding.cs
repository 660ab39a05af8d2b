/*
 * Destroys items: each production start consumes one unit of the first item in the slot inventory
 * with a positive count.
 */
using UnityEngine;
using static GameManager;

public class VoidBuilding : Building
{
	public override void TryBeginProduction(RecipeInstance recipeInstance)
	{
		// An empty inventory marks the recipe InputStarved.
		if (inventory.totalItemCount == 0)
		{
			recipeInstance.productionState = ProductionState.InputStarved;
			return;
		}
		foreach (var pair in slotInventory.itemList.items)
		{
			if (pair.Value > 0)
			{
				recipeInstance.ClearInstanceItems();
				recipeInstance.inputs.Add(new ItemCount(pair.Key, 1));
				ConsumeAndBeginProduction(recipeInstance);
				return;
			}
		}
	}
}
