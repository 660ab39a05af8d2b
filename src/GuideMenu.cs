using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game guide: tabs for items, buildings, structures, units, recipes and pro tips, a list of
/// the tab's entries, and the chosen entry's name, icon and description.
/// </summary>
public class GuideMenu : MenuCategoryListPanel
{
	public Text entryHeader;
	public Text entryDescription;
	public Image entryIcon;

	[NonSerialized]
	GuideCategory currentCategory = GuideCategory.None;

	public override void Show()
	{
		LoadCategories();
		ShowCategory(currentCategory == GuideCategory.None ? GuideCategory.Items : currentCategory);
		base.Show();
	}

	void LoadCategories()
	{
		if (null != categoryItems && categoryItems.Count > 0)
		{
			return;
		}
		foreach (GuideCategory category in Enum.GetValues(typeof(GuideCategory)))
		{
			if (category == GuideCategory.None)
			{
				continue;
			}
			ListButton button = GetCategoryItem();
			button.loadedObject = category;
			button.buttonText.text = TextDisplay.LabelForGuideCategory(category);
		}
	}

	/// <summary>
	/// Opens the guide on the entry for a world entity: its building, structure, unit or item.
	/// </summary>
	public void ShowTarget(WorldEntity target)
	{
		GuideCategory category = GuideCategory.None;
		object entry = null;
		if (target is Building building)
		{
			category = GuideCategory.Buildings;
			entry = building.type;
		}
		else if (target is Structure structure)
		{
			category = GuideCategory.Structures;
			entry = structure.type;
		}
		else if (target is ItemConveyor conveyor)
		{
			category = GuideCategory.Units;
			entry = conveyor.type;
		}
		else if (target is ItemSource source)
		{
			category = GuideCategory.Items;
			entry = source.item;
		}
		if (category != GuideCategory.None)
		{
			currentCategory = category;
		}
		Show();
		if (null != entry)
		{
			InteractiveMenuElement button = ListButtonWithObject(entry);
			if (null != button)
			{
				SelectItemExclusive(button);
				SnapToItem(button);
				ShowEntry(entry);
			}
		}
	}

	public void SnapToCategory(GuideCategory category)
	{
		LoadCategories();
		ShowCategory(category);
	}

	public override void OnSelectedCategory(ListButton selectedItem)
	{
		if (selectedItem.loadedObject is GuideCategory category)
		{
			ShowCategory(category);
		}
	}

	/// <summary>
	/// Lists the tab's entries and shows the first one.
	/// </summary>
	void ShowCategory(GuideCategory category)
	{
		currentCategory = category;
		SelectCategoryWithObject(category);
		ClearListItems();
		ResetBounds();
		object firstEntry = null;
		foreach (object entry in EntriesFor(category))
		{
			ListButton button = GetListItem();
			button.loadedObject = entry;
			button.buttonText.text = LabelFor(entry);
			button.iconImage.sprite = IconManager.GetSprite(entry);
			button.iconImage.enabled = null != button.iconImage.sprite;
			if (null == firstEntry)
			{
				firstEntry = entry;
				button.SetSelectionState(true);
			}
		}
		ShowEntry(firstEntry);
	}

	/// <summary>
	/// The entries the player can come across: hidden and disabled ones are left out. Buildings
	/// are left out only when disabled, since the base is hidden from building once it stands.
	/// </summary>
	static IEnumerable<object> EntriesFor(GuideCategory category)
	{
		switch (category)
		{
			case GuideCategory.Items:
				foreach (ItemType t in Crafting.physicalItemTypes)
				{
					if (Crafting.IsEntityEnabled(EntityId.FromItem(t)))
						yield return t;
				}
				break;
			case GuideCategory.Buildings:
				foreach (BuildingType t in Crafting.buildingCache.Keys)
				{
					if (Building.IsEnabled(t))
						yield return t;
				}
				break;
			case GuideCategory.Structures:
				foreach (StructureType t in Crafting.structureDefinitions.Keys)
				{
					if (UnlockManager.GetStructureAvailability(t) != BuildObjectAvailability.Hidden)
						yield return t;
				}
				break;
			case GuideCategory.Units:
				foreach (ItemType t in Crafting.workerItemTypes)
				{
					if (UnlockManager.GetItemConveyorAvailability(t) != BuildObjectAvailability.Hidden)
						yield return t;
				}
				break;
			case GuideCategory.Recipes:
				foreach (RecipeType r in Crafting.recipeCache.Keys)
				{
					if (Crafting.IsEntityEnabled(EntityId.FromRecipe(r)))
						yield return r;
				}
				break;
			case GuideCategory.ProTips:
				foreach (ProTip t in Enum.GetValues(typeof(ProTip)))
				{
					if (t != ProTip.None)
						yield return t;
				}
				break;
		}
	}

	static string LabelFor(object entry)
	{
		if (entry is ProTip tip)
		{
			return TextDisplay.HeaderForProTip(tip);
		}
		return TextDisplay.GetLabel(entry);
	}

	protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
	{
		base.OnSelectedItem(selectedItem);
		object entry = ((ListButton)selectedItem).loadedObject;
		ShowEntry(entry);
		if (entry is ProTip tip)
		{
			// The tip opens in the tip browser, whose Back to guide shows the guide again.
			Hide();
			Menu.Instance.notificationPanel.PlayOrQueueNotification(tip, NotificationPresentationMode.TipBrowser);
		}
	}

	/// <summary>
	/// Null clears the entry area.
	/// </summary>
	void ShowEntry(object entry)
	{
		if (null == entry)
		{
			entryHeader.text = string.Empty;
			entryDescription.text = string.Empty;
			entryIcon.enabled = false;
			return;
		}
		entryHeader.text = LabelFor(entry);
		entryDescription.text = TextDisplay.GetDescription(entry);
		entryIcon.sprite = IconManager.GetSprite(entry);
		entryIcon.enabled = null != entryIcon.sprite;
	}
}
