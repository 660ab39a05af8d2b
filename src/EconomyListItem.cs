/*
 * Fills one row of the economy list from a HouseSellData: the item's icon and label, its sell
 * category icon with a satisfaction tooltip, and its value with a currency icon and currency
 * color.
 */
using UnityEngine;
using UnityEngine.UI;

public class EconomyListItem : ListButton
{
    public Image categoryImage;
    public Text categoryFulfillmentText;
    public Image valueImage;
    public Text valueText;

    public ItemIcon mainItemIcon;
    public ItemIcon categoryItemIcon;
    public ItemIcon valueItemIcon;

    public void LoadData(HouseSellData saleData)
    {
        iconImage.sprite = IconManager.SpriteForItem(saleData.itemType);
        // Hides the image when no sprite exists for the item, instead of drawing an empty image.
        iconImage.enabled = (null != iconImage.sprite);
        buttonText.text = TextDisplay.GetLabel(saleData.itemType);
        categoryItemIcon.LoadItem(saleData.sellCategory);
        categoryItemIcon.itemIcon.sprite = IconManager.SpriteForSellCategory(saleData.sellCategory);
        categoryFulfillmentText.text = string.Empty;
        categoryItemIcon.defaultHoverText = TextDisplay.LabelForItem(saleData.sellCategory);
        categoryItemIcon.tooltipType = TooltipType.SatisfactionCategory;
        // A positive value with no coin type gets a question mark, so goldValue 50 with coinType
        // None shows it, while goldValue 0 with None takes the else branch.
        if ((saleData.coinType == ItemType.None) && (saleData.goldValue > 0))
        {
            valueImage.sprite = IconManager.Instance.menuQuestionMark;
            valueImage.enabled = true;
        }
        else 
        { 
            valueImage.sprite = IconManager.SpriteForItem(saleData.coinType);
            valueImage.enabled = (null != valueImage.sprite);
        }
        valueText.text = TextDisplay.CompressedNumber(saleData.goldValue);
        valueText.color = ColorManager.TextColorForCurrency(saleData.coinType);
        mainItemIcon.LoadItem(saleData.itemType);
        valueItemIcon.LoadItem(saleData.coinType);
    }
}
