/*
 * Shows a sell value beside a drop target image, or blanks the text and halves the image's alpha
 * when selling is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropTargetPanel : MonoBehaviour
{
    public Image target;
    public Image highlight;
    public Text sellValue;

    public void SetSellValue(int value)
    {
        // Only exactly zero disables selling; any other value, negative included, is shown at full
        // alpha.
        if (0 == value)
        {
            DisableSell();
            return;
        }
        else
        {
            sellValue.text = TextDisplay.SellValueText(value);
            target.color = Color.white;
        }
    }

    public void DisableSell()
    {
        sellValue.text = string.Empty;
        target.color = new Color(1, 1, 1, 0.5f);

    }
}
