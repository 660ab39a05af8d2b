/*
 * A list row showing one SatisfactionCategory. LoadCategory fills in the goods icon and label, the
 * required house level, the display category icon and the items that supply the category, and sets
 * the hover texts for the tier, category and slider elements.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoodsSupplyItem : ListButton
{
	public Slider happinessSlider;

	public Slider consumptionSlider;

	public ItemType displayedGoodsCategory;

	public CostGrid inputItemGrid;

	public Text fulfillmentValue;

	public GameObject consumptionIconPrefab;

	public ItemIcon categoryIcon;

	public SatisfactionCategory satisfactionCategory;

	public Image tierIcon;

	public InteractiveMenuElement tierElement;

	public Image displayCategoryIcon;

	public InteractiveMenuElement displayCategoryElement;

	public InteractiveMenuElement consumptionSliderElement;

	public InteractiveMenuElement happinessSliderElement;

	public void LoadCategory(SatisfactionCategory category)
	{
		satisfactionCategory = category;
		displayedGoodsCategory = category.requestedGoodsCategory;
		categoryIcon.LoadItem(category.requestedGoodsCategory);
		categoryIcon.tooltipType = TooltipType.SatisfactionCategory;
		buttonText.text = TextDisplay.LabelForItem(category.requestedGoodsCategory);
		// The tier is minHouseUpgrades + 1. For example, 0 upgrades shows the level-1 icon and "1"
		// in the tooltip below.
		tierIcon.sprite = IconManager.SpriteForItemTier(category.minHouseUpgrades + 1, false);
		displayCategoryIcon.sprite = IconManager.SpriteForSellCategory(category.displayCategory);
		displayCategoryElement.defaultHoverText = TextDisplay.LabelForItem(category.displayCategory);
		// The input icons are added by the shared helper under inputItemGrid.transform.
		ConsumptionItemIcon.AddCategoryComponents(category, inputItemGrid.transform, null);
		tierElement.defaultHoverText = TextDisplay.FormattedString("HouseLevelRequired", (category.minHouseUpgrades + 1).ToString());
		consumptionSliderElement.defaultHoverText = TextDisplay.Text("TooltipPctConsumingHouses");
		happinessSliderElement.defaultHoverText = TextDisplay.Text("TooltipPctHappyHouses");
	}

	private void AddFulfillmentIcon(ItemType t)
	{
		// Unlike LoadCategory, this places the icon under the grid's own grid transform.
		GameObject iconObject = Object.Instantiate<GameObject>(consumptionIconPrefab, inputItemGrid.grid.transform);
		// The scale is reset to one after parenting the new icon.
		iconObject.transform.localScale = Vector3.one;
		iconObject.GetComponent<ConsumptionItemIcon>().LoadItem(t);
	}
}
