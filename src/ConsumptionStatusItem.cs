/*
 * Drives one row of a consumption and happiness table. ConfigureCategory fills the row's item
 * icons for a satisfaction category. LoadProgressValue then binds a ProgressValueHappiness, and
 * UpdateDisplay copies that value's lock state, consumed item, happiness number and two slider
 * values onto the widgets. LoadHeader instead turns the row into a static header with a single
 * consumption-time icon. ConfigureCategory and Clear set isStale, which makes the next
 * UpdateDisplay redraw the item selection and the number; after that, these are redrawn only when
 * the cached displayedItemType or displayedHappinessAmount differs from the bound value.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ConsumptionStatusItem : ListButton
{
    public CostGrid inputItemGrid;
    public Image backgroundImage;
    public InteractiveMenuElement happinessIcon;
    public Slider consumptionSlider;
    public Slider happinessSlider;

    public SatisfactionCategory category;
    public GameObject consumptionIconPrefab;

    public InteractiveMenuElement lockedIcon;
    public Image lockedTierImage;

    /// <summary>
    /// Bound value read by UpdateDisplay; while it is null, UpdateDisplay does nothing.
    /// </summary>
    private ProgressValueHappiness currentHappinessValue;

    /// <summary>
    /// Cache of what is on screen, compared with the bound value so an unchanged row skips its icon
    /// and text rebuilds.
    /// </summary>
    ItemType displayedItemType;
    int displayedHappinessAmount;
    List<ConsumptionItemIcon> consumptionItemIcons;
    bool isStale;

    public void LoadHeader()
    {
        // Clear reads this list, so LoadHeader or ConfigureCategory must run before Clear or
        // LoadProgressValue(null); otherwise Clear dereferences a null list.
        consumptionItemIcons = new List<ConsumptionItemIcon>();

        happinessIcon.gameObject.SetActive(true);
        buttonText.enabled = false;
        Menu.AddItemIcon(inputItemGrid.grid.transform).LoadItem(ItemType.UtilityConsumptionTime);
        happinessSlider.value = 0;
        consumptionSlider.value = 0;
        backgroundImage.color = new Color(0.22f, 0.22f, 0.23f, 1);
        happinessIcon.defaultHoverText = TextDisplay.Text("Happiness");
        lockedIcon.gameObject.SetActive(false);
    }

    public void LoadProgressValue(ProgressValueHappiness p)
    {
        currentHappinessValue = p;
        if (p == null)
        {
            // With no value the row is emptied, and UpdateDisplay below returns early on the null.
            Clear();
        }
        else
        {
            happinessIcon.gameObject.SetActive(false);
        }
        UpdateDisplay();
    }

    public void ConfigureCategory(SatisfactionCategory categoryToAssign)
    {
        isStale = true;
        consumptionItemIcons = new List<ConsumptionItemIcon>();

        Clear();

        category = categoryToAssign;

        // The level shown is one above minHouseUpgrades, so a category needing 0 upgrades reads as
        // level 1.
        this.lockedIcon.defaultHoverText = TextDisplay.FormattedString("HouseLevelRequired", (categoryToAssign.minHouseUpgrades + 1).ToString());

        // Placeholder number until UpdateDisplay writes the bound value's own amount.
        buttonText.text = TextDisplay.SignedInt(Data.ValueForSatisfyingCategory(category.requestedGoodsCategory));
        ConsumptionItemIcon.AddCategoryComponents(category, inputItemGrid.grid.transform, consumptionItemIcons);
    }

    public void Clear()
    {
        happinessSlider.value = 0;
        consumptionSlider.value = 0;
        buttonText.text = string.Empty;
        inputItemGrid.Clear();
        consumptionItemIcons.Clear();
        displayedItemType = ItemType.None;
        displayedHappinessAmount = 0;
        isStale = true;
    }

    void LoadConsumedItem(ItemType t)
    {
        // Recorded before the early return, so UpdateDisplay stops reloading while the type stays
        // the same, even when nothing ends up selected.
        displayedItemType = currentHappinessValue.consumedItemType;

        // With no consumed item, or a current value of 0 or less, every icon is deselected and its
        // tint is reset to white.
        if (t == ItemType.None || currentHappinessValue.currentValue <= 0)
        {
            foreach (ConsumptionItemIcon icon in consumptionItemIcons)
            {
                icon.SetSelectionState(false);
                icon.itemIcon.color = Color.white;
            }
            return;
        }
        foreach (ConsumptionItemIcon icon in consumptionItemIcons)
        {
            // Only icons whose item matches the consumed type are selected; all others are
            // deselected.
            icon.SetSelectionState(icon.loadedItem == displayedItemType);
        }
    }

    void LoadHappinessAmount(int amount)
    {
        displayedHappinessAmount = amount;
        // Zero goes through LocalizedNumber instead of the signed format used for every other
        // amount.
        if (amount == 0)
        {
            buttonText.text = TextDisplay.LocalizedNumber(0);
            return;
        }
        buttonText.text = TextDisplay.SignedInt(amount);
    }

    public void UpdateDisplay()
    {
        if (currentHappinessValue is null)
        {
            return;
        }
        // A locked row hides the item grid, shows the lock icon with the tier sprite for
        // minHouseUpgrades + 1, and uses a darker background than an unlocked row.
        if (currentHappinessValue.isLocked)
        {
            inputItemGrid.gameObject.SetActive(false);
            lockedIcon.gameObject.SetActive(true);
            this.lockedTierImage.sprite = IconManager.SpriteForItemTier(currentHappinessValue.satisfactionCategory.minHouseUpgrades + 1, true);
            this.backgroundImage.color = ColorManager.ColorFromRGBA(3,41,48,255);
        }
        else
        {
            this.backgroundImage.color = ColorManager.ColorFromRGBA(35, 92, 103, 255);
            inputItemGrid.gameObject.SetActive(true);
            lockedIcon.gameObject.SetActive(false);
        }

        if (isStale || displayedItemType != currentHappinessValue.consumedItemType)
        {
            LoadConsumedItem(currentHappinessValue.consumedItemType);
        }

        // The text is grey whenever the happinessValue field is 0 or below, whatever number
        // HappinessValue() produces below.
        buttonText.color = currentHappinessValue.happinessValue > 0 ? Color.white : Color.grey;
        if (isStale || displayedHappinessAmount != currentHappinessValue.HappinessValue())
        {
            LoadHappinessAmount(currentHappinessValue.HappinessValue());
        }

        consumptionSlider.value = currentHappinessValue.currentValue;
        happinessSlider.value = currentHappinessValue.happinessValue;

        // Cleared last so that both redraw checks above saw the forced refresh.
        isStale = false;
    }
}
