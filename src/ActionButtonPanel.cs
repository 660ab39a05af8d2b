/*
 * Builds and refreshes the context panel for the currently selected world entity. ShowTarget is
 * the central path: it shows the panel, and when the target changes or isStale is set it clears
 * the grid (keeping the header) and rebuilds groups of controls for a building or a rail conveyor.
 * Redraw and RedrawIfDisplaying force that rebuild by setting isStale, while Refresh re-runs
 * ShowTarget without one. Update rewrites the header text every frame. Button callbacks send
 * manual crafting through GameManager and recipe choice to the recipe select panel.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ActionButtonPanel : MenuPanel
{
	public Text entityName;
	public Text entityDetails;
	public LayoutGroup layoutGroup;
	public WorldEntity target;
	public GameObject headerRegion;
	public GameObject buttonGroupPrefab;
	public GameObject upgradeButtonPrefab;
	public GameObject craftButtonPrefab;
	public GameObject genericButtonPrefab;
	public GameObject railsControlPrefab;
	public GameObject switchControlPrefab;
	public GameObject workerAssignmentButtonPrefab;
	public GameObject productionModifierRowPrefab;
	public GameObject progressDisplayPrefab;
	public GameObject researchProgressDisplayPrefab;
	/// <summary>
	/// Cached so ShowTarget can update its building and display on calls that do not rebuild;
	/// destroyed and set to null whenever the grid is rebuilt.
	/// </summary>
	private WorkerAssignmentButton workerAssignmentButton;
	/// <summary>
	/// Tracked so a rebuild can destroy it; its building is assigned once, when it is created.
	/// </summary>
	private ProductionModifierRow productionModifierRow;
	/// <summary>
	/// Forces ShowTarget to rebuild even for an unchanged target; ShowTarget clears it again after
	/// clearing the grid.
	/// </summary>
	public bool isStale;

	/// <summary>
	/// Clearing target first makes the next ShowTarget rebuild, and stops UpdateHeader from writing
	/// stale text.
	/// </summary>
	public override void Hide()
	{
		target = null;
		base.Hide();
	}

	/// <summary>
	/// Rebuilds only when the panel is already showing testTarget; the cast puts both sides of the
	/// comparison in UnityEngine.Object terms.
	/// </summary>
	public void RedrawIfDisplaying( BehaviorTarget testTarget)
	{
		if(null != target && target == (UnityEngine.Object)testTarget){
			isStale = true;
			ShowTarget(target);
		}
	}

	public void Redraw()
	{
		if(null != target){
			isStale = true;
			ShowTarget(target);
		}
	}

	/// <summary>
	/// Leaves isStale unset, so on the same target existing controls stay and only the worker
	/// button, grid visibility and header are updated.
	/// </summary>
	public void Refresh()
	{
		if(null != target){
			ShowTarget(target);
		}
	}

	void Update()
	{
		UpdateHeader();
	}

	/// <summary>
	/// The detail colour is set on every call, even when there is no target.
	/// </summary>
	void UpdateHeader()
	{
		if(null != target){
			entityName.text = target.Title();
			entityDetails.text = target.DetailText();
		}
		entityDetails.color = Color.red;
	}

	/// <summary>
	/// Example: showing building A twice in a row builds its controls on the first call (target was
	/// null); on the second, target equals A and isStale is false, so nothing is rebuilt.
	/// </summary>
	public void ShowTarget( WorldEntity targetToShow)
	{
		if(null == targetToShow){
			Hide();
			return;
		}
		bool needsRebuild = false;
		// Shown before the rebuild checks so the panel is visible whether or not controls change.
		base.Show();
		if(null == target){
			needsRebuild = true;
		}
		if(target != targetToShow || isStale){
			target = targetToShow;
			// The header region survives the clear so the name and detail text stay in place.
			Menu.ClearGridExcept(layoutGroup, headerRegion);
			needsRebuild = true;
			// Dropping these references keeps later updates from touching controls built for the
			// previous target.
			if(null != workerAssignmentButton){
				Destroy(workerAssignmentButton.gameObject);
				workerAssignmentButton = null;
			}
			if(null != productionModifierRow){
				Destroy(productionModifierRow.gameObject);
				productionModifierRow = null;
			}
			isStale = false;
		}

		// Groups are instantiated under layoutGroup in this order, which sets their sibling order:
		// workers, modifiers, research, temple, triggers, upgrades, crafts, recipe select.
		if(needsRebuild){
			if(target is Building){
				var building = (Building)target;

				// Worker assignment appears only when the cached building definition allows
				// workers.
				if(Crafting.GetCachedBuildingDef(building.type).canSupportWorkers){
					GameObject workerGroup = Instantiate(buttonGroupPrefab, layoutGroup.transform);
					GameObject workerObject = Instantiate(workerAssignmentButtonPrefab, workerGroup.transform);
					workerAssignmentButton = workerObject.GetComponent<WorkerAssignmentButton>();
				}

				// Lodges and buildings with storage inventories get no production modifier row.
				if(building.type != BuildingType.Lodge && !building.inventory.isStorage){
					GameObject modifierGroup = Instantiate(buttonGroupPrefab, layoutGroup.transform);
					GameObject modifierObject = Instantiate(productionModifierRowPrefab, modifierGroup.transform);
					productionModifierRow = modifierObject.GetComponent<ProductionModifierRow>();
					productionModifierRow.displayedBuilding = building;
				}

				if(building.IsRecipeCategoryAssigned(RecipeCategory.Research)){
					// Created lazily, so a building whose research recipes all map to
					// ItemType.None adds no empty group.
					LayoutGroup researchGroup = null;
					foreach(RecipeInstance recipe in building.currentlyAssignedRecipes){
						if(recipe.category == RecipeCategory.Research){
							ItemType researchResult = Research.ResearchResultFromRecipe(recipe.type);
							if(ItemType.None != researchResult){
								if(null == researchGroup){
									researchGroup = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
								}
								Instantiate(researchProgressDisplayPrefab, researchGroup.transform).GetComponent<ResearchProgressDisplay>().LoadResearch(researchResult);
							}
						}
					}
				}

				// The cast relies on OmniTemple-typed buildings being OmniTemple instances; the
				// display shows offerings once building has finished and construction progress
				// before.
				if(building.type == BuildingType.OmniTemple){
					LayoutGroup templeGroup = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
					var temple = (OmniTemple)building;
					if(temple.hasFinishedBuilding){
						ProgressDisplay offeringsDisplay = Instantiate(progressDisplayPrefab, templeGroup.transform).GetComponent<ProgressDisplay>();
						offeringsDisplay.LoadProgress(temple.requestCompletionCounter, "OmniTempleOfferingsMade", IconManager.SpriteForItem(ItemType.Star));
						offeringsDisplay.UpdateDisplay();
					}else{
						ProgressDisplay constructionDisplay = Instantiate(progressDisplayPrefab, templeGroup.transform).GetComponent<ProgressDisplay>();
						constructionDisplay.LoadProgress(temple.buildProgress, "ConstructionProgress", IconManager.SpriteForItem(ItemType.UtilityBuildProgress));
						constructionDisplay.UpdateDisplay();
					}
				}

				// Each call adds its own group only if the building has at least one matching
				// recipe.
				LoadOneOffButtonsForCategory(RecipeCategory.Trigger);
				LoadOneOffButtonsForCategory(RecipeCategory.Upgrade);

				// One CraftButton per assigned recipe, all in one group created on the first
				// recipe; selecting one opens recipe select.
				LayoutGroup craftGroup = null;
				foreach(RecipeInstance recipe in building.currentlyAssignedRecipes){
					if(null == craftGroup){
						craftGroup = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
					}
					CraftButton craftButton = Instantiate(craftButtonPrefab, craftGroup.transform).GetComponent<CraftButton>();
					craftButton.LoadBuildingItem(building, recipe);
					craftButton.onSelectedDelegate = ShowRecipeSelect;
				}

				// Shares the craft group when one exists so the select button sits beside the
				// craft buttons.
				if(building.ShouldShowRecipeSelect()){
					LayoutGroup selectGroup;
					if(null != craftGroup){
						selectGroup = craftGroup;
					}else{
						selectGroup = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
					}
					AddRecipeSelectButton(selectGroup);
				}
			}else if(target is ItemConveyor){
				var conveyor = (ItemConveyor)target;
				// Only rail carts and steam engines get rail controls; both are cast to RailCart.
				if(conveyor.type == ItemType.RailCart || conveyor.type == ItemType.SteamTrainEngine){
					LayoutGroup railGroup = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
					AddRailControlsButton(railGroup, (RailCart)conveyor);
				}
			}
		}

		// Runs on every call, rebuild or not, so the worker display tracks the building's current
		// state.
		if(null != workerAssignmentButton && target is Building){
			var building = (Building)target;
			workerAssignmentButton.parentBuilding = building;
			workerAssignmentButton.UpdateDisplay();
		}

		// The control grid is hidden when it has no children at all.
		layoutGroup.gameObject.SetActive(layoutGroup.transform.childCount > 0);
		UpdateHeader();
	}

	public void AddRecipeSelectButton( LayoutGroup parentGrid)
	{
		// Parent is set after instantiation and localScale reset to one, because SetParent keeps
		// world scale by default and could leave the button scaled.
		GameObject buttonObject = Instantiate(genericButtonPrefab);
		buttonObject.transform.SetParent(parentGrid.transform);
		buttonObject.transform.localScale = Vector3.one;
		ListButton button = buttonObject.GetComponent<ListButton>();
		button.buttonText.text = TextDisplay.Text("MenuFunctionSelectRecipe");
		button.onSelectedDelegate = ShowRecipeSelect;
	}

	/// <summary>
	/// The sender is cast to UpgradeButton; LoadOneOffButtonsForCategory wires only UpgradeButtons
	/// to this callback.
	/// </summary>
	public void OnCraftManuallyPressed( InteractiveMenuElement sendingButton)
	{
		var upgradeButton = (UpgradeButton)sendingButton;
		if(null == upgradeButton.building){
			Debug.LogError("Null building on manual craft button");
			return;
		}
		// Known affordability failures show their label; Valid spends and crafts; anything else
		// shows a craft error.
		CraftResult result = GameManager.CanAfford(upgradeButton.recipe, upgradeButton.building);
		if(result == CraftResult.NotEnoughGold ||
		   result == CraftResult.NotEnoughHouses ||
		   result == CraftResult.NotEnoughHappiness ||
		   result == CraftResult.MissingBuildingItems ||
		   result == CraftResult.MissingPlayerItems){
			Menu.ShowTimedMessage(TextDisplay.GetLabel(result));
		}else if(result == CraftResult.Valid){
			GameManager.SpendRecipe(upgradeButton.recipe, upgradeButton.building);
			upgradeButton.building.OnCrafted(RecipeInstance.Create(upgradeButton.recipe));
		}else{
			Debug.Log("invalid: " + result);
			Menu.ShowTimedMessage(TextDisplay.LabelForCraftError(result));
		}
		// Runs after every outcome; Redraw sets isStale so the whole panel rebuilds with the new
		// state.
		upgradeButton.building.CalcEntityAlertState();
		Menu.Instance.actionButtonPanel.Redraw();
		Menu.Instance.itemTooltipPanel.Hide();
	}

	/// <summary>
	/// Rechecks ShouldShowRecipeSelect, so craft buttons do nothing here when the building does not
	/// allow recipe selection.
	/// </summary>
	public void ShowRecipeSelect( InteractiveMenuElement sendingButton)
	{
		if(target is Building){
			var building = (Building)target;
			if(building.ShouldShowRecipeSelect()){
				Menu.Instance.recipeSelectPanel.ShowBuilding(building);
			}
		}
	}

	/// <summary>
	/// Uses the same parent-then-reset-scale pattern as AddRecipeSelectButton and returns the
	/// button for the caller to keep.
	/// </summary>
	public SwitchControlsButton AddSwitchControlsButton( LayoutGroup parentGrid, LogicStructure switchable)
	{
		GameObject buttonObject = Instantiate(switchControlPrefab);
		buttonObject.transform.SetParent(parentGrid.transform);
		buttonObject.transform.localScale = Vector3.one;
		SwitchControlsButton button = buttonObject.GetComponent<SwitchControlsButton>();
		button.LoadSwitch(switchable);
		return button;
	}

	public RailControlsButton AddRailControlsButton( LayoutGroup parentGrid, RailCart cart)
	{
		GameObject buttonObject = Instantiate(railsControlPrefab);
		buttonObject.transform.SetParent(parentGrid.transform);
		buttonObject.transform.localScale = Vector3.one;
		RailControlsButton button = buttonObject.GetComponent<RailControlsButton>();
		button.cart = cart;
		return button;
	}

	/// <summary>
	/// Walks the building type's potential recipes in that order, keeping those both available now
	/// and of the given category. Example: two available upgrades and no triggers give no trigger
	/// group and one upgrade group with two buttons.
	/// </summary>
	void LoadOneOffButtonsForCategory( RecipeCategory category)
	{
		LayoutGroup buttonGroup = null;
		if(!(target is Building)){
			return;
		}
		var building = (Building)target;
		List<RecipeType> availableTypes = building.AvailableRecipeTypes();
		foreach(RecipeType recipeType in Crafting.PotentialRecipeTypesForBuilding(building.type)){
			if(availableTypes.Contains(recipeType) && Crafting.GetRecipe(recipeType).category == category){
				if(null == buttonGroup){
					buttonGroup = Instantiate(buttonGroupPrefab, layoutGroup.transform).GetComponent<LayoutGroup>();
				}
				UpgradeButton upgradeButton = Instantiate(upgradeButtonPrefab, buttonGroup.transform).GetComponent<UpgradeButton>();
				upgradeButton.LoadBuildingItem(building, recipeType);
				upgradeButton.onSelectedDelegate = OnCraftManuallyPressed;
			}
		}
	}

	/// <summary>
	/// True for any School building, whatever recipes it has assigned.
	/// </summary>
	public bool IsShowingResearch()
	{
		return null != target && target is Building && ((Building)target).type == BuildingType.School;
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.BackgroundOverlay;
	}

	public void OnHeaderHover()
	{
	}

	public void OnHeaderHoverOut()
	{
	}
}
