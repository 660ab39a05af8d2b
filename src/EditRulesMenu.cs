/*
 * Lets the player flip rules on the live rule set, one category page at a time. Show builds the
 * category column once, then opens the last shown category or the first one, and each page
 * rebuilds its toggles from the rule set's current state. Pressing a toggle writes straight into
 * GameManager.Instance.ruleSet and marks it custom. The back and confirm handlers call
 * ApplyAllRuleSets, then hide the menu and invoke the stored delegate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Editor of the game's rule set (GameManager.ruleSet): the global switches, and per category of
/// entities which ones are enabled. Each entry is a toggle; its selection state shows whether the
/// rule is on. Any change makes the rule set a custom one.
/// </summary>
public class EditRulesMenu : MenuCategoryListPanel
{
	/// <summary>
	/// The order here is the order of the category column, and the first entry is the page shown
	/// the first time the menu opens.
	/// </summary>
	static readonly CreateGameProperty[] ruleCategories =
	{
		CreateGameProperty.GlobalRules,
		CreateGameProperty.RuleSetBuildings,
		CreateGameProperty.RuleSetPathStructures,
		CreateGameProperty.RuleSetStructureBlocks,
		CreateGameProperty.RuleSetLogisticBlocks,
		CreateGameProperty.RuleSetComputationalBlocks,
		CreateGameProperty.RuleSetPowerPipes,
		CreateGameProperty.RuleSetCursorTools,
		CreateGameProperty.RuleSetFarmingActions,
		CreateGameProperty.RuleSetItemConveyors,
		CreateGameProperty.RuleSetRecipes,
		CreateGameProperty.RuleSetItems
	};

	Menu.OnSelected backDelegate;
	Menu.OnSelected confirmDelegate;
	/// <summary>
	/// Stays None until a category has been shown; after that it survives Hide, so reopening
	/// returns to the same page.
	/// </summary>
	CreateGameProperty currentCategory = CreateGameProperty.None;

	/// <summary>
	/// Read on every use, so edits always go to whichever rule set the GameManager holds at that
	/// moment.
	/// </summary>
	static RuleSet ruleSet => GameManager.Instance.ruleSet;

	/// <summary>
	/// Opens the editor. backDelegate runs when the player goes back, confirmDelegate when the
	/// player confirms (the back delegate stands in when it is null). Either way the edited rules
	/// are applied first, since the edits are made on the live rule set.
	/// </summary>
	public void ShowWithDelegate(Menu.OnSelected backDelegate, Menu.OnSelected confirmDelegate)
	{
		this.backDelegate = backDelegate;
		this.confirmDelegate = confirmDelegate;
		Show();
	}

	public override void Show()
	{
		LoadCategories();
		ShowCategory(currentCategory == CreateGameProperty.None ? ruleCategories[0] : currentCategory);
		base.Show();
	}

	void LoadCategories()
	{
		// Category buttons are made only once; without this guard each Show would add another full
		// set.
		if (null != categoryItems && categoryItems.Count > 0)
		{
			return;
		}
		foreach (CreateGameProperty category in ruleCategories)
		{
			ListButton button = GetCategoryItem();
			// The enum is stored on the button so OnSelectedCategory can match it back.
			button.loadedObject = category;
			button.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(category);
		}
	}

	public override void OnSelectedCategory(ListButton selectedItem)
	{
		if (selectedItem.loadedObject is CreateGameProperty category)
		{
			ShowCategory(category);
		}
	}

	void ShowCategory(CreateGameProperty category)
	{
		currentCategory = category;
		SelectCategoryWithObject(category);
		// Removes the previous page's toggles before the new ones are added.
		ClearListItems();
		ResetBounds();
		// Global rules are booleans on the rule set and their buttons carry a CreateGameProperty,
		// while entity buttons carry an EntityId; OnSelectedItem tells the two kinds apart by
		// this.
		if (category == CreateGameProperty.GlobalRules)
		{
			AddRule(CreateGameProperty.CreativeMode, TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.CreativeMode), ruleSet.creativeMode);
			AddRule(CreateGameProperty.InfiniteMarkets, TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.InfiniteMarkets), ruleSet.infiniteMarkets);
			return;
		}
		foreach (EntityId id in EntitiesFor(category))
		{
			// The derived name and state include any override already in the rule set, so earlier
			// edits and custom names show up.
			ListButton button = AddRule(id, ruleSet.DerivedNameForEntity(id), ruleSet.DerivedEnabledState(id));
			button.iconImage.sprite = IconManager.GetSprite(id);
		}
	}

	ListButton AddRule(object rule, string label, bool state)
	{
		ListButton button = GetListItem();
		button.loadedObject = rule;
		button.buttonText.text = label;
		button.SetSelectionState(state);
		return button;
	}

	/// <summary>
	/// Lazy: it runs only while ShowCategory walks it. A category with no mapping falls to
	/// BuildCategoryType.None, and when displayCategories has no entry or a null list for that key,
	/// the page is empty.
	/// </summary>
	static IEnumerable<EntityId> EntitiesFor(CreateGameProperty category)
	{
		switch (category)
		{
			case CreateGameProperty.RuleSetBuildings:
				foreach (BuildingType t in Crafting.buildingCache.Keys)
					yield return new EntityId((int)t, EntityType.Building);
				break;
			case CreateGameProperty.RuleSetRecipes:
				foreach (RecipeType r in Crafting.recipeCache.Keys)
					yield return EntityId.FromRecipe(r);
				break;
			case CreateGameProperty.RuleSetItems:
				foreach (ItemType t in Crafting.physicalItemTypes)
					yield return EntityId.FromItem(t);
				break;
			default:
				List<EntityId> entries;
				if (Crafting.displayCategories.TryGetValue(BuildCategoryFor(category), out entries) && null != entries)
				{
					foreach (EntityId id in entries)
						yield return id;
				}
				break;
		}
	}

	/// <summary>
	/// The build category whose entries a rule set category holds.
	/// </summary>
	static BuildCategoryType BuildCategoryFor(CreateGameProperty category)
	{
		switch (category)
		{
			case CreateGameProperty.RuleSetPathStructures: return BuildCategoryType.Path;
			case CreateGameProperty.RuleSetStructureBlocks: return BuildCategoryType.BlockStructural;
			case CreateGameProperty.RuleSetLogisticBlocks: return BuildCategoryType.BlockLogistic;
			case CreateGameProperty.RuleSetComputationalBlocks: return BuildCategoryType.BlockComputational;
			case CreateGameProperty.RuleSetPowerPipes: return BuildCategoryType.Power;
			case CreateGameProperty.RuleSetCursorTools: return BuildCategoryType.Tools;
			case CreateGameProperty.RuleSetFarmingActions: return BuildCategoryType.Farming;
			case CreateGameProperty.RuleSetItemConveyors: return BuildCategoryType.Worker;
		}
		return BuildCategoryType.None;
	}

	/// <summary>
	/// Pressing an entry flips its rule.
	/// </summary>
	protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
	{
		ListButton button = selectedItem as ListButton;
		if (null == button)
		{
			return;
		}
		// The new state comes from the button, so the toggle and the rule stay in step; for
		// example, pressing a selected building writes enabled = false and deselects it.
		bool nextState = !button.isSelected;
		if (button.loadedObject is EntityId id)
		{
			ruleSet.SetEntityRule(id, CreateGameProperty.ObjectPropertyEnabled, nextState);
		}
		else if (button.loadedObject is CreateGameProperty rule)
		{
			if (rule == CreateGameProperty.CreativeMode)
			{
				ruleSet.creativeMode = nextState;
			}
			else if (rule == CreateGameProperty.InfiniteMarkets)
			{
				ruleSet.infiniteMarkets = nextState;
			}
		}
		// Runs on every press, even when loadedObject matches neither branch.
		ruleSet.SetAsCustom();
		button.SetSelectionState(nextState);
	}

	public void OnBackPressed()
	{
		// Applied before the delegate runs, so whatever the caller does next already works with
		// the edited rules.
		GameManager.Instance.ApplyAllRuleSets();
		Hide();
		backDelegate?.Invoke();
	}

	public void OnConfirmPressed()
	{
		GameManager.Instance.ApplyAllRuleSets();
		Hide();
		(confirmDelegate ?? backDelegate)?.Invoke();
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalExclusivePermanent;
	}
}
