using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The build menu: the build categories on one side, the buildable entries of the chosen
/// category (Crafting.displayCategories) on the other. Choosing an entry puts it on the cursor.
/// </summary>
public class BuildMenu : MenuCategoryListPanel
{
	/// <summary>
	/// The key that selects each shown category: the first letter of its label that no category
	/// before it took. Null until the menu is first shown.
	/// </summary>
	[NonSerialized]
	public Dictionary<BuildCategoryType, KeyCode> buildCategoryHotkeys;

	[NonSerialized]
	BuildCategoryType selectedCategory = BuildCategoryType.None;

	public override void Show()
	{
		LoadCategories();
		base.Show();
	}

	/// <summary>
	/// Rebuilds the category column from the categories that have an entry to show, and reselects
	/// the last category (or the first one). Recipes and items are listed by category but not built.
	/// </summary>
	void LoadCategories()
	{
		ClearCategoryItems();
		buildCategoryHotkeys = new Dictionary<BuildCategoryType, KeyCode>();
		BuildCategoryType firstCategory = BuildCategoryType.None;
		bool isSelectedCategoryShown = false;
		foreach (BuildCategoryType category in Enum.GetValues(typeof(BuildCategoryType)))
		{
			if (category == BuildCategoryType.None || category == BuildCategoryType.Recipe || category == BuildCategoryType.Item || !HasVisibleEntry(category))
			{
				continue;
			}
			AssignHotkey(category);
			ListButton button = GetCategoryItem();
			button.loadedObject = category;
			button.buttonText.text = TextDisplay.HotkeyFormatted(category);
			button.iconImage.sprite = IconManager.GetSprite(category);
			if (firstCategory == BuildCategoryType.None)
			{
				firstCategory = category;
			}
			if (category == selectedCategory)
			{
				isSelectedCategoryShown = true;
			}
		}
		if (!isSelectedCategoryShown)
		{
			selectedCategory = firstCategory;
		}
		ShowCategory(selectedCategory);
	}

	static bool HasVisibleEntry(BuildCategoryType category)
	{
		List<EntityId> entries;
		if (!Crafting.displayCategories.TryGetValue(category, out entries) || null == entries)
		{
			return false;
		}
		foreach (EntityId id in entries)
		{
			if (IsShown(id))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Hidden entries (disabled by the rule set, or not offered) are left out; locked ones are
	/// shown with their lock.
	/// </summary>
	static bool IsShown(EntityId id)
	{
		BuildObjectAvailability availability = UnlockManager.GetAvailability(id);
		return availability == BuildObjectAvailability.Available || availability == BuildObjectAvailability.LockedByRequirements;
	}

	/// <summary>
	/// Key names are parsed from the letter, so a letter the input system has no key for gets none.
	/// </summary>
	void AssignHotkey(BuildCategoryType category)
	{
		string label = TextDisplay.LabelForBuildCategoryType(category).ToUpper();
		foreach (char c in label)
		{
			if (c < 'A' || c > 'Z')
			{
				continue;
			}
			KeyCode key;
			if (Enum.TryParse(c.ToString(), out key) && !buildCategoryHotkeys.ContainsValue(key))
			{
				buildCategoryHotkeys[category] = key;
				return;
			}
		}
	}

	public KeyCode HotkeyForCategory(BuildCategoryType category)
	{
		KeyCode key;
		if (null != buildCategoryHotkeys && buildCategoryHotkeys.TryGetValue(category, out key))
		{
			return key;
		}
		return KeyCode.None;
	}

	/// <summary>
	/// While the menu is open, a category's key selects it and the build menu key closes it.
	/// </summary>
	public void CheckBuildMenuHotkeys()
	{
		if (null != buildCategoryHotkeys)
		{
			foreach (KeyValuePair<BuildCategoryType, KeyCode> kvp in buildCategoryHotkeys)
			{
				if (Input.GetKeyDown(kvp.Value))
				{
					ShowCategory(kvp.Key);
					return;
				}
			}
		}
		if (CustomCursor.Instance.userInput.gameActionSet.BuildMenu.WasPressed)
		{
			SoundManager.PlayInterfaceSoundEffect(SoundEffectType.CloseMenu);
			Hide();
		}
	}

	public override void OnSelectedCategory(ListButton selectedItem)
	{
		if (selectedItem.loadedObject is BuildCategoryType category)
		{
			ShowCategory(category);
		}
	}

	void ShowCategory(BuildCategoryType category)
	{
		selectedCategory = category;
		if (null != categoryItems)
		{
			SelectCategoryWithObject(category);
		}
		ClearListItems();
		ResetBounds();
		List<EntityId> entries;
		if (category == BuildCategoryType.None || !Crafting.displayCategories.TryGetValue(category, out entries) || null == entries)
		{
			return;
		}
		foreach (EntityId id in entries)
		{
			if (IsShown(id))
			{
				AddEntry(id);
			}
		}
	}

	void AddEntry(EntityId id)
	{
		ListButton button = GetListItem();
		button.loadedObject = id;
		button.buttonText.text = GameManager.Instance.ruleSet.DerivedNameForEntity(id);
		button.iconImage.sprite = IconManager.GetSprite(id);

		ListItem listItem = button as ListItem;
		if (null != listItem && null != listItem.costGrid)
		{
			listItem.costGrid.Clear();
			listItem.costGrid.LoadPlayerCost(CostForEntity(id));
			listItem.costGrid.UpdatePlayerAffordability();
		}

		if (UnlockManager.GetAvailability(id) == BuildObjectAvailability.LockedByRequirements)
		{
			button.SetDisabledState(true);
			LockedIcon lockedIcon = Menu.InstantiatedMenuObject(Menu.Instance.lockedIconPrefab, button.transform).GetComponent<LockedIcon>();
			lockedIcon.loadedObject = id;
		}

		object alertObject = AlertObjectForEntity(id);
		button.SetAlertState(null != alertObject && GameManager.Instance.tutorialManager.GetAlertState(alertObject));
	}

	/// <summary>
	/// The player's cost of placing the entity; null for kinds that have none.
	/// </summary>
	static ItemList CostForEntity(EntityId id)
	{
		switch (id.type)
		{
			case EntityType.Building:
				return Crafting.GetCachedBuildingCost(id.AsBuilding);
			case EntityType.Structure:
				return Crafting.GetCachedStructureCost(id.AsStructure);
			case EntityType.CursorTool:
				return Crafting.GetCachedCursorToolCost(id.AsCursorTool);
			case EntityType.FarmingAction:
				return Crafting.GetCachedFarmingCost(id.AsFarmingAction);
			case EntityType.ItemConveyor:
				return Crafting.GetCachedItemConveyorCost(id.AsItemConveyor);
		}
		return null;
	}

	/// <summary>
	/// The value the tutorial keeps its "new" alerts under, for the kinds that can have one.
	/// </summary>
	static object AlertObjectForEntity(EntityId id)
	{
		switch (id.type)
		{
			case EntityType.Building:
				return id.AsBuilding;
			case EntityType.Structure:
				return id.AsStructure;
			case EntityType.ItemConveyor:
				return id.AsItemConveyor;
		}
		return null;
	}

	/// <summary>
	/// Puts the chosen entry on the cursor and closes the menu; the entry's alert is seen.
	/// </summary>
	protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
	{
		ListButton button = selectedItem as ListButton;
		if (null == button || !(button.loadedObject is EntityId id))
		{
			return;
		}
		TutorialManager tutorialManager = GameManager.Instance.tutorialManager;
		switch (id.type)
		{
			case EntityType.Building:
				tutorialManager.RemoveAlert(id.AsBuilding);
				break;
			case EntityType.Structure:
				tutorialManager.RemoveAlert(id.AsStructure);
				break;
			case EntityType.ItemConveyor:
				tutorialManager.RemoveAlert(id.AsItemConveyor);
				break;
		}
		button.SetAlertState(false);
		CustomCursor.Instance.TrySetCursor(id);
		Hide();
	}

	/// <summary>
	/// Recolours the shown costs after the player's inventory changed.
	/// </summary>
	public void UpdateBuildAffordability()
	{
		if (null == listItems)
		{
			return;
		}
		foreach (InteractiveMenuElement element in listItems)
		{
			ListItem listItem = element as ListItem;
			if (null != listItem && null != listItem.costGrid)
			{
				listItem.costGrid.UpdatePlayerAffordability();
			}
		}
	}
}
