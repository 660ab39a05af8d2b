/*
 * Grid item that shows a status with an icon and a fill image; the fill follows a progress value,
 * and each status type maps to its own tint.
 */
using UnityEngine;
using UnityEngine.UI;
public class StatusBarItem : GridItem
{
    public Image icon;
    public Image fillSprite;
    void SetFill(float progress)
    {
        fillSprite.fillAmount = progress;
    }
    Color ColorForStatus(StatusType type)
    {
        switch (type)
        {
            case StatusType.Health:
                return Color.red;
            case StatusType.Stamina:
                return Color.yellow;
            case StatusType.Hunger:
                return new Color(1f,.3f,0f,1f);
            case StatusType.Thirst:
                return Color.blue;
        }
        // Any status type without a case above falls back to white.
        return Color.white;
    }
}
