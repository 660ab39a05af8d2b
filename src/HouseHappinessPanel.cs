/*
 * Panel showing how well one house's demand is met for each goods category, with a row of category
 * tabs that chooses which satisfaction rows are visible. UpdateDisplay builds the tabs and rows
 * once, or rebuilds them when isStale is set. DisplayCurrentGroup then filters the rows to
 * currentDisplayGroup and loads each visible row's value from the house. Update refreshes every
 * row each frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class HouseHappinessPanel : MenuListPanel
{
	/// <summary>
	/// Set by the one-argument ShowForHouse and cleared by Hide. It controls whether the close and
	/// pin buttons appear.
	/// </summary>
	[System.NonSerialized] public bool isOverlayPanelPinned = false;
	House currentHouse = null;
	[System.NonSerialized] public ItemType currentDisplayGroup;
	public GameObject closeButton;
    public GameObject pinButton;

	public Image categoryIcon;
	public Text categoryLabel;
	public Text categoryValueText;
	public LayoutGroup categorySelectionLayoutGroup;
	public GameObject categorySelectionButtonPrefab;

	public Dictionary<ItemType, ItemIcon> categorySelectionButtons;
	Dictionary<ItemType, ConsumptionStatusItem> satisfactionCategories;

	public bool isStale = false;

	#region Setup

	protected void Update ()
		{
		foreach (var item in listItems)
			(item as ConsumptionStatusItem).UpdateDisplay ();
		}

	#endregion

	#region Menu state

	public override void Hide ()
		{
		// Unpins before hiding and clears the selection panel's chosen grid item.
		this.isOverlayPanelPinned = false;
		Menu.Instance.selectionPanel.SelectGridItem (null);
		base.Hide ();
		}

	public void ShowForHouse (House h)
		{
		this.currentHouse = h;
		this.isOverlayPanelPinned = true;

		// Only this overload swaps in a category. The two-argument overload shows whatever it is
		// given and leaves the pin state unchanged.
		if (currentDisplayGroup == default (ItemType)) // if set to None, set it to an actual category for a better experience
			currentDisplayGroup = ItemType.FilterMarketFood;

		this.Show ();
		}

	public void ShowForHouse(House h, ItemType displayCategory)
	{
		this.currentHouse = h;
		this.currentDisplayGroup = displayCategory;

		this.Show();
	}

	#endregion

	#region Satisfaction categories

	public override void Show ()
		{
		UpdateDisplay ();
		base.Show ();
		}

	public void UpdateDisplay ()
		{
		closeButton.SetActive (isOverlayPanelPinned);
        pinButton.SetActive(isOverlayPanelPinned);

		// A stale panel discards its tabs and rows here, so the null-or-stale checks below rebuild
		// them from current crafting data.
		if (isStale)
			{
			if (categorySelectionButtons != null) {
				Menu.ClearGrid (categorySelectionLayoutGroup);
				categorySelectionButtons.Clear ();
				}
			if (satisfactionCategories != null)
				{
				Menu.ClearGrid (this.listItemGrid);
				listItems.Clear ();
				satisfactionCategories.Clear ();
				}

			}
		if (categorySelectionButtons == null || isStale)
			{
			// Add tabs

			categorySelectionButtons = new Dictionary<ItemType, ItemIcon> ();
			foreach (var displayCategory in Crafting.sellCategories)
				{
				AddCategorySelectionButton (displayCategory);
				}
			}

		if (satisfactionCategories == null || isStale)
			{
			// Two header rows come before the category rows in the list.
			AddHeader ();
			AddHeader ();

			// Add the new categories.
			satisfactionCategories = new Dictionary<ItemType, ConsumptionStatusItem> (new ItemEqualityComparer ());
			// Rows are added in order of the house upgrades each category needs, fewest first. A
			// later category with an equal requestedGoodsCategory replaces the earlier row in the
			// map.
			foreach (var category in Crafting.satisfactionData
				.OrderBy (element => element.Value.minHouseUpgrades)
				.Select (element => element.Value))
				{
				AddItem (category);
				}
			}
		isStale = false;
		DisplayCurrentGroup ();
		}

	void AddCategorySelectionButton (ItemType displayCategory)
		{
		var button = GetMenuElement<ItemIcon> (categorySelectionButtonPrefab, categorySelectionLayoutGroup.transform);
		button.itemIcon.sprite = IconManager.SpriteForSellCategory (displayCategory);
		button.loadedItem = displayCategory;
		button.tooltipType = TooltipType.None;
		button.onSelectedDelegate += OnSelectedCategory;

		// Add to the button grid
		categorySelectionButtons[displayCategory] = button;
		}

	void OnSelectedCategory (InteractiveMenuElement element)
		{
		var button = (ItemIcon)element;

		currentDisplayGroup = button.loadedItem;
		DisplayCurrentGroup ();
		}

	/// <summary>
	/// The tabs, label and icon always follow currentDisplayGroup. The rows change only when a
	/// house is loaded, so with no house they keep their last visibility.
	/// </summary>
	void DisplayCurrentGroup ()
		{
		foreach (var button in categorySelectionButtons)
			{
			button.Value.SetSelectionState (button.Value.loadedItem == currentDisplayGroup);
			}
		categoryLabel.text = TextDisplay.LabelForItem (currentDisplayGroup);
		categoryValueText.text = string.Empty;

		if (currentDisplayGroup == default (ItemType))
			{
			categoryIcon.sprite = IconManager.SpriteForNoneItem ();
			}
		else
			{
			categoryIcon.sprite = IconManager.SpriteForItem (currentDisplayGroup);
			}

		// Hide or show categories to match poistion
		if (null != currentHouse)
			{
			foreach (var consumptionKet in satisfactionCategories)
				{
				if (consumptionKet.Value.category.displayCategory == this.currentDisplayGroup)
					{
					consumptionKet.Value.gameObject.SetActive(true);
					// Rows are keyed by requested goods, which is also the key into the house
					// consumer's resource values.
					consumptionKet.Value.LoadProgressValue(currentHouse.itemConsumer.resourceValues[consumptionKet.Key]);
                    }
                else
					{
					consumptionKet.Value.gameObject.SetActive(false);
					}
				}
			}
		}

	#region List items 
	void AddHeader ()
		{
		((ConsumptionStatusItem)GetListItem ()).LoadHeader ();
		}

	void AddItem (SatisfactionCategory category)
		{
		var item = (ConsumptionStatusItem)GetListItem ();
		item.ConfigureCategory (category);
		satisfactionCategories[category.requestedGoodsCategory] = item;
		}
	#endregion

	#endregion

	#region Modality

	public override MenuClassification IsModal ()
		{
		return MenuClassification.ModalOverlay;
		}

	#endregion
	}
