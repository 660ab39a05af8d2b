/*
 * Recharges one depleted element item per production start, building the recipe's concrete inputs
 * and outputs from whichever depleted item the inventory holds. The four efficiency fields are
 * reset to 1 on creation and on load.
 */
using JalleLor.Common;
using UnityEngine;

public class Recharger : Building
{
	public float fireEfficiency = 1.0f;
	public float waterEfficiency = 1.0f;
	public float earthEfficiency = 1.0f;
	public float airEfficiency = 1.0f;
	protected override void LoadFromData(BuildingData data)
	{
		base.LoadFromData(data);
		InitializeEfficiencies();
	}

	public override Vector3 CubeHighlightSize()
	{
		return new Vector3(1.0f, 1.0f, 1.0f);
	}

	protected override void OnCreatedFromCursor(BuildingType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		InitializeEfficiencies();
	}

	public void InitializeEfficiencies()
	{
		fireEfficiency = 1.0f;
		waterEfficiency = 1.0f;
		earthEfficiency = 1.0f;
		airEfficiency = 1.0f;
	}

	public override void TryBeginProduction(RecipeInstance recipeInstance)
	{
		// AnyItem picks one depleted-element item; None means there is nothing to recharge.
		ItemType depleted = inventory.AnyItem(ItemType.FilterDepletedElement);
		if (depleted != ItemType.None)
		{
			recipeInstance.ClearInstanceItems();
			// The template's concrete inputs are copied and its filter entries are dropped; the
			// actual depleted item replaces them, and its recharged version becomes the output.
			foreach (ItemCount ic in recipeInstance.recipeTemplate.cachedInput)
			{
				if (!Item.IsFilter(ic.itemType))
				{
					recipeInstance.inputs.Add(ic);
				}
			}
			recipeInstance.inputs.Add(new ItemCount(depleted, 1));
			recipeInstance.outputs.Add(new ItemCount(Item.RechargedVersion(depleted), 1));
			ConsumeAndBeginProduction(recipeInstance);
			return;
		}
		recipeInstance.productionState = ProductionState.InputStarved;
	}
}
