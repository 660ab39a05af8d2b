/*
 * Runs a building in two phases. In the first phase, ProgressOmniTempleBuild crafts fill
 * buildProgress, and once it is full the CompleteOmniTempleConstruction trigger marks the temple
 * finished, clears its inventory and starts fireworks. In the second phase,
 * OmniTempleConsumeRequestedItems crafts take random offering items and fill
 * requestCompletionCounter. When that counter is full, collecting pays Stars equal to its maximum
 * and resets it; collection happens by trigger, or automatically after production when autoCollect
 * is on. ShouldOverrideRecipeAvailability decides which of the four recipes is available from the
 * two counters and hasFinishedBuilding.
 */
using JalleLor.Common;
using System.Collections.Generic;
using UnityEngine;
using static GameManager;

public class OmniTemple : Building
{
	/// <summary>
	/// These values are static and read in Awake, so a change only affects temples created
	/// afterwards.
	/// </summary>
	public static int constructionRequiredCount = 100;
	public static int requestRequiredCount = 100;
	public bool hasFinishedBuilding = false;
	public bool isReadyToSendXP = false;
	public ProgressValueCounter buildProgress;
	public ProgressValueCounter requestCompletionCounter;
	public GameObject renderIncomplete;
	public GameObject renderComplete;
	/// <summary>
	/// Holds the item types for the next offering request, normally four picked at random.
	/// </summary>
	List<ItemType> scheduledItems;
	public PropertyItem<bool> autoCollect;
	protected override void Awake()
	{
		base.Awake();
		scheduledItems = new List<ItemType>();
		requestCompletionCounter = new ProgressValueCounter();
		requestCompletionCounter.maxValue = OmniTemple.requestRequiredCount;
		buildProgress = new ProgressValueCounter();
		buildProgress.maxValue = OmniTemple.constructionRequiredCount;
		autoCollect = new PropertyItem<bool>();
	}

	public override BuildingData GetData()
	{
		BuildingData data = base.GetData();
		if (hasFinishedBuilding)
		{
			// This key is written only for finished temples.
			data.AddInt("built", 1);
		}
		// Both counters are stored as rounded integers.
		data.AddInt("counter", Mathf.RoundToInt(requestCompletionCounter.currentValue));
		data.AddInt("buildProgress", Mathf.RoundToInt(buildProgress.currentValue));
		data.AddBool("autoCollect", autoCollect.value);
		if (scheduledItems.Count > 0)
		{
			data.AddItemList("scheduledItems", scheduledItems);
		}
		return data;
	}

	protected override void LoadFromData(BuildingData data)
	{
		base.LoadFromData(data);
		// The list is empty from Awake, so this loads exactly the saved items; with none saved,
		// four new offerings are picked.
		scheduledItems.AddRange(data.ItemListForProperty("scheduledItems"));
		if (scheduledItems.Count == 0)
		{
			SelectRandomOfferings(4);
		}
		requestCompletionCounter.InitializeValue(data.IntProperty("counter"));
		buildProgress.InitializeValue(data.IntProperty("buildProgress"));
		hasFinishedBuilding = data.IntProperty("built") == 1;
		autoCollect.InitializeValue(data.BoolProperty("autoCollect"));
		// A finished temple forces build progress to full whatever value was saved, so
		// UpdateDisplayForLevel shows the completed model.
		if (hasFinishedBuilding)
		{
			buildProgress.InitializeValue(buildProgress.maxValue);
		}
		UpdateDisplayForLevel();
	}

	public override void SpendTriggerItems(ItemList inputs)
	{
		foreach (var kvp in inputs.items)
		{
		}
	}

	public override void TryBeginProduction(RecipeInstance r)
	{
		// Every input is checked against the inventory before anything is consumed. For example,
		// needing 5 of an item while holding 3 marks the recipe InputStarved and stops.
		if (r.type == RecipeType.OmniTempleConsumeRequestedItems)
		{
			foreach (ItemCount inputItem in r.inputs)
			{
				if (inventory.Count(inputItem.itemType) < inputItem.count)
				{
					r.productionState = ProductionState.InputStarved;
					return;
				}
			}
			ConsumeAndBeginProduction(r);
			return;
		}

		base.TryBeginProduction(r);
	}

	public override void ApplyTrigger(RecipeType triggeredRecipe)
	{
		if (triggeredRecipe == RecipeType.CompleteOmniTempleConstruction)
		{
			CompleteConstruction();
		}
		else if (triggeredRecipe == RecipeType.CollectOmniTempleBonus)
		{
			FinalizeDeliveryAndCollectBonus();
		}
	}

	protected override EntityAlertType GetCurrentEntityAlertState()
	{
		if (!hasFinishedBuilding && buildProgress.IsFull())
		{
			return EntityAlertType.ConstructionComplete;
		}
		if (hasFinishedBuilding && requestCompletionCounter.IsFull())
		{
			return EntityAlertType.StarsReady;
		}
		return base.GetCurrentEntityAlertState();
	}

	protected override void PostProcessRecipeProduction()
	{
		base.PostProcessRecipeProduction();
		// Auto-collect is checked after each production pass, so a full counter pays out without
		// the manual trigger.
		if (autoCollect.value && requestCompletionCounter.IsFull())
		{
			ApplyTrigger(RecipeType.CollectOmniTempleBonus);
		}
	}

	public override void OnCrafted(RecipeInstance craftedRecipe)
	{
		if (craftedRecipe.type == RecipeType.OmniTempleConsumeRequestedItems)
		{
			// Each consume craft adds 1, so with the default maximum of 100 it takes 100 crafts.
			// Once full, the default recipes are reselected, and their availability is now decided
			// by the full counter.
			requestCompletionCounter.ModifyValue(1f);
			if (requestCompletionCounter.IsFull())
			{
				SelectDefaultRecipes();
			}
		}
		else if (craftedRecipe.type == RecipeType.ProgressOmniTempleBuild)
		{
			buildProgress.ModifyValue(1f);
			if (buildProgress.IsFull())
			{
				SelectDefaultRecipes();
				UpdateDisplayForLevel();
			}
		}
		base.OnCrafted(craftedRecipe);
	}

	public int NumRemainingConstructionStarts()
	{
		// Starts from the remaining capacity and subtracts recipes already producing. For example,
		// progress 97 of 100 gives 3, and one build recipe in production leaves 2.
		int result = Mathf.RoundToInt(buildProgress.RemainingCapacity());
		foreach (RecipeInstance r in currentlyAssignedRecipes)
		{
			if (r.type == RecipeType.ProgressOmniTempleBuild && r.productionState == ProductionState.Producing)
			{
				result--;
			}
		}
		return result;
	}

	public int RemainingConstructionCost(ItemType t)
	{
		int result = 0;
		int numStarts = NumRemainingConstructionStarts();
		foreach (RecipeInstance r in currentlyAssignedRecipes)
		{
			if (r.type == RecipeType.ProgressOmniTempleBuild)
			{
				// The template's per-craft count is multiplied by the starts left. For example, 2
				// of item t with 2 starts adds 4 for each assigned build recipe.
				result += r.recipeTemplate.inputs.Count(t) * numStarts;
			}
		}
		return result;
	}


	public override bool ShouldOverrideRecipeAvailability(RecipeType testType, ref bool overrideValue)
	{
		// Returns true for the four temple recipes so their availability comes from the temple
		// state; every other recipe returns false.
		if (testType == RecipeType.CollectOmniTempleBonus)
		{
			overrideValue = hasFinishedBuilding && requestCompletionCounter.IsFull();
			return true;
		}
		if (testType == RecipeType.OmniTempleConsumeRequestedItems)
		{
			overrideValue = hasFinishedBuilding && !requestCompletionCounter.IsFull();
			return true;
		}
		if (testType == RecipeType.CompleteOmniTempleConstruction)
		{
			overrideValue = !hasFinishedBuilding && buildProgress.IsFull();
			return true;
		}
		if (testType == RecipeType.ProgressOmniTempleBuild)
		{
			overrideValue = !hasFinishedBuilding && buildProgress.GetProgress() < 1f;
			return true;
		}
		return false;
	}

	void RunFireworks()
	{
		BlockManager.Instance.PlayTargetingParticles(this);
	}

	public override void OnUpgraded()
	{
		base.OnUpgraded();
		UpdateDisplayForLevel();
	}

	void FinalizeDeliveryAndCollectBonus()
	{
		// The payout is the counter's maximum, so 100 Stars with the default request count.
		int requestCompletionResult = requestCompletionCounter.maxValue;
		GameManager.Instance.ModifyPlayerResource(targetID, ItemType.Star, requestCompletionResult);
		ShowCurrencyGainAlert(ItemType.Star, requestCompletionResult);
		requestCompletionCounter.SetValue(0f);
		SelectDefaultRecipes();
	}

	public void CompleteConstruction()
	{
		hasFinishedBuilding = true;
		buildProgress.InitializeValue(buildProgress.maxValue);
		// Leftover construction materials are discarded on completion.
		inventory.Clear();
		RunFireworks();
		SelectDefaultRecipes();
	}

	protected override void OnCreatedFromCursor(BuildingType createdType)
	{
		base.OnCreatedFromCursor(createdType);
		UpdateDisplayForLevel();
		SelectRandomOfferings(4);
	}

	public void UpdateDisplayForLevel()
	{
		// This depends on build progress rather than hasFinishedBuilding, so the completed model
		// appears as soon as progress fills, before the completion trigger.
		bool useComplete = buildProgress.IsFull();
		renderIncomplete.SetActive(!useComplete);
		renderComplete.SetActive(useComplete);
	}
	
	/// <summary>
	/// Fills the recipe's inputs from the scheduled items with their required counts, then
	/// schedules four fresh offerings for the next request.
	/// </summary>
	public void LoadOfferings(RecipeInstance rec)
	{
		if (scheduledItems.Count < 4)
		{
			SelectRandomOfferings(4 - scheduledItems.Count);
		}
		rec.inputs.Clear();
		foreach (ItemType t in scheduledItems)
		{
			rec.inputs.Add(new ItemCount(t, CountRequiredForItem(t)));
		}
		SelectRandomOfferings(4);
	}

	public int CountRequiredForItem(ItemType t)
	{
		// The first matching entry wins; an unlisted item logs a warning and requires 1.
		foreach (ItemCount request in Data.Instance.defaultOmniTempleRequests)
		{
			if (request.itemType == t)
			{
				return request.count;
			}
		}
		Debug.LogWarning("No item request count specified for " + t);
		return 1;
	}

	public void SelectRandomOfferings(int num)
	{
		// The list is cleared first, so num is the new total rather than an addition.
		scheduledItems.Clear();
		Item.LoadRandomItemsFromFilter(ItemType.FilterTempleOfferings, num, scheduledItems);
	}
}
