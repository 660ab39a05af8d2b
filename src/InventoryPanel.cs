using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game summary of the player's stock: the base level (or the stars, once the player has
/// any), population, houses and happiness, the coins, and the counts of the items that the player
/// chose for the inventory hotbar (GameManager.inventoryHotbarItems).
/// </summary>
public class InventoryPanel : MenuPanel
{
	/// <summary>
	/// Number of item slots on the inventory hotbar.
	/// </summary>
	public const int InventoryHotbarSize = 13;

	public Image baseLevelIcon;
	public Text baseLevelLabel;
	public Text populationLabel;
	public Text houseLabel;
	public Text happinessLabel;
	public LayoutGroup currencyGrid;
	public LayoutGroup hotbarGrid;

	[NonSerialized]
	public bool isStale;

	/// <summary>
	/// Set once the player has stars; the base level then gives way to the star count.
	/// </summary>
	[NonSerialized]
	public bool isShowingStarsInsteadOfBase;

	List<CostIcon> hotbarIcons;
	List<CostIcon> currencyIcons;

	public override void Show()
	{
		isStale = true;
		base.Show();
	}

	public void ClearHotbarIcons()
	{
		Menu.ClearGrid(hotbarGrid);
		hotbarIcons?.Clear();
	}

	/// <summary>
	/// One icon per hotbar slot, in slot order; empty slots keep a blank icon so the slots don't
	/// shift.
	/// </summary>
	public void LoadHotbarIcons()
	{
		if (null == hotbarIcons)
		{
			hotbarIcons = new List<CostIcon>();
		}
		foreach (ItemType t in GameManager.Instance.inventoryHotbarItems)
		{
			CostIcon icon = Menu.Instance.AddCostIcon(hotbarGrid.transform);
			icon.isSourcedFromPlayerInventory = true;
			if (t == ItemType.None)
			{
				icon.loadedItem = ItemType.None;
				icon.itemIcon.enabled = false;
				icon.textLabel.text = string.Empty;
			}
			else
			{
				icon.LoadItem(t);
			}
			hotbarIcons.Add(icon);
		}
	}

	void LoadCurrencyIcons()
	{
		currencyIcons = new List<CostIcon>();
		Menu.ClearGrid(currencyGrid);
		foreach (ItemType t in Crafting.currencies)
		{
			CostIcon icon = Menu.Instance.AddCostIcon(currencyGrid.transform);
			icon.isSourcedFromPlayerInventory = true;
			icon.LoadItem(t);
			currencyIcons.Add(icon);
		}
	}

	public void UpdateDisplay()
	{
		GameManager gm = GameManager.Instance;
		if (null == hotbarIcons || hotbarIcons.Count == 0)
		{
			LoadHotbarIcons();
		}
		if (null == currencyIcons || currencyIcons.Count != Crafting.currencies.Count)
		{
			LoadCurrencyIcons();
		}

		foreach (CostIcon icon in hotbarIcons)
		{
			if (icon.loadedItem != ItemType.None)
			{
				icon.textLabel.text = TextDisplay.CompressedNumber(gm.sharedInventory.Count(icon.loadedItem));
			}
		}
		foreach (CostIcon icon in currencyIcons)
		{
			icon.textLabel.text = TextDisplay.CompressedNumber(gm._playerInventory.Count(icon.loadedItem));
		}

		if (isShowingStarsInsteadOfBase)
		{
			baseLevelIcon.sprite = IconManager.SpriteForItem(ItemType.Star);
			baseLevelLabel.text = TextDisplay.CompressedNumber(gm.researchInventory.Count(ItemType.Star));
		}
		else
		{
			baseLevelIcon.sprite = IconManager.SpriteForBuilding(BuildingType.Base);
			// Levels are stored from 0 and shown from 1.
			baseLevelLabel.text = TextDisplay.FormattedString("MenuBuildingLevel", TextDisplay.LabelForBuilding(BuildingType.Base), (gm.baseLevel + 1).ToString());
		}
		populationLabel.text = gm.populationCurrent + "/" + gm.populationMax;
		houseLabel.text = gm.houseCurrent + "/" + gm.houseMax;
		// Happiness and the production bonus it gives, e.g. "3200 (+40%)".
		happinessLabel.text = TextDisplay.CompressedNumber(gm.happinessProvided) + " (" + TextDisplay.SignedPercent(gm.happinessProductionModifier) + ")";

		isStale = false;
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.BackgroundOverlay;
	}
}
