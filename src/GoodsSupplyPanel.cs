using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// How well the houses' needs are supplied, one row per satisfaction category: the share of houses
/// consuming the category's goods and the share kept happy by it. Shows every house and category
/// (ShowOverall), or the houses linked to one market for one sell category (ShowMarket).
/// </summary>
public class GoodsSupplyPanel : MenuListPanel
{
	[NonSerialized]
	public bool isStale;

	[NonSerialized]
	public bool isOverlayPanelPinned;

	/// <summary>
	/// The sell category whose rows are shown; None shows them all.
	/// </summary>
	[NonSerialized]
	public ItemType filterDisplayCategory;

	Market currentMarket;
	List<GoodsSupplyItem> categoryItems;

	public void ShowOverall()
	{
		currentMarket = null;
		filterDisplayCategory = ItemType.None;
		Show();
	}

	public void ShowMarket(Market market, ItemType displayCategory)
	{
		currentMarket = market;
		filterDisplayCategory = displayCategory;
		Show();
	}

	public override void Show()
	{
		UpdateDisplay();
		base.Show();
	}

	/// <summary>
	/// Unpins, and lets go of the selection panel's happiness item that opened the panel.
	/// </summary>
	public override void Hide()
	{
		isOverlayPanelPinned = false;
		Menu.Instance.selectionPanel.SelectGridItem(null);
		base.Hide();
	}

	public void UpdateDisplay()
	{
		if (null == categoryItems)
		{
			categoryItems = new List<GoodsSupplyItem>();
			// Ordered by the house level that a need starts at, so early needs come first.
			foreach (SatisfactionCategory category in Crafting.satisfactionData.Values.OrderBy(c => c.minHouseUpgrades))
			{
				GoodsSupplyItem item = GetGenericItem<GoodsSupplyItem>(listItemPrefab);
				item.LoadCategory(category);
				categoryItems.Add(item);
			}
		}

		List<House> houses = HousesInScope();
		foreach (GoodsSupplyItem item in categoryItems)
		{
			SatisfactionCategory category = item.satisfactionCategory;
			bool isShown = (filterDisplayCategory == ItemType.None || category.displayCategory == filterDisplayCategory) &&
				(null == currentMarket || Data.IsCategorySuppliedByMarketType(category.displayCategory, currentMarket.type));
			item.gameObject.SetActive(isShown);
			if (isShown)
			{
				LoadSupply(item, houses);
			}
		}
		isStale = false;
	}

	List<House> HousesInScope()
	{
		List<House> houses = new List<House>();
		if (null != currentMarket)
		{
			foreach (House h in currentMarket.linkedHouses)
			{
				houses.Add(h);
			}
		}
		else
		{
			HashSet<Building> allHouses = BuildingManager.Houses();
			if (null != allHouses)
			{
				foreach (Building b in allHouses)
				{
					if (b is House h)
					{
						houses.Add(h);
					}
				}
			}
		}
		return houses;
	}

	/// <summary>
	/// Counts only the houses that have the need (a house below the category's level has it
	/// locked). A house consumes while it holds supply, and is happy while its happiness for the
	/// need lasts; e.g. 3 of 4 houses consuming gives 0.75 and the label "3/4".
	/// </summary>
	static void LoadSupply(GoodsSupplyItem item, List<House> houses)
	{
		int total = 0;
		int consuming = 0;
		int happy = 0;
		ItemType key = item.satisfactionCategory.requestedGoodsCategory;
		foreach (House h in houses)
		{
			ProgressValueHappiness value;
			if (null == h.itemConsumer || null == h.itemConsumer.resourceValues ||
				!h.itemConsumer.resourceValues.TryGetValue(key, out value) || null == value || value.isLocked)
			{
				continue;
			}
			total++;
			if (value.currentValue > 0)
			{
				consuming++;
			}
			if (value.happinessValue > 0)
			{
				happy++;
			}
		}
		item.consumptionSlider.value = total > 0 ? (float)consuming / total : 0f;
		item.happinessSlider.value = total > 0 ? (float)happy / total : 0f;
		item.fulfillmentValue.text = consuming + "/" + total;
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalOverlay;
	}
}
