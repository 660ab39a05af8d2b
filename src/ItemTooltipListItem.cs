/*
 * One tooltip row: a main icon and label, a secondary currency icon and text, a value text, and a
 * tertiary icon and text. Each Format or Load method sets only the columns it owns.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemTooltipListItem : MonoBehaviour
{
    public Image image;
    public Text label;
    public Image currencyImage;
    public Text currencyText;
    public Text valueText;
    public Image tertiaryImage;
    public Text tertiaryText;

    /// <summary>
    /// Fills the main column and blanks every other column, which resets a reused row.
    /// </summary>
    public void FormatBasic(Sprite sprite, string labelText)
    {
        image.sprite = sprite;
        label.text = labelText;
        currencyImage.enabled = false;
        currencyText.text = string.Empty;
        valueText.text = string.Empty;
        tertiaryImage.enabled = false;
        // The tertiary text is disabled rather than emptied, so it keeps its old content until
        // re-enabled.
        tertiaryText.enabled = false;
    }

    /// <summary>
    /// Touches only the currency column; the value and tertiary columns keep their earlier state.
    /// </summary>
    public void FormatSecondary(Sprite sprite, string text)
    {
        currencyImage.enabled = true;
        currencyImage.sprite = sprite;
        currencyText.text = text;
    }

    public void ClearSaleValue()
    {
        currencyImage.enabled = false;
        currencyText.text = string.Empty;
    }

    /// <summary>
    /// Shows the item's sprite and its count in compressed number form in the currency column, and
    /// blanks the value and tertiary columns.
    /// </summary>
    public void LoadSaleValue(ItemCount c)
    {
        currencyImage.enabled = true;
        currencyImage.sprite = IconManager.SpriteForItem(c.itemType);
        currencyText.text = TextDisplay.CompressedNumber(c.count);
        valueText.text = string.Empty;
        tertiaryImage.enabled = false;
        tertiaryText.enabled = false;
    }
}
