/*
 * Icon button for one ItemType: LoadItem records the type and its sprite, and hovering shows or
 * hides the shared item tooltip panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemIcon : InteractiveMenuElement
{

    public Image itemIcon;
    public ItemType loadedItem;
    public TooltipType tooltipType = TooltipType.Default;

    public virtual void LoadItem(ItemType itemType)
    {
        loadedItem = itemType;
        itemIcon.sprite = IconManager.SpriteForItem(itemType);
    }

    public override void OnHover()
    {
        base.OnHover();
        // Only the Default (item) tooltip type shows anything; other values show no tooltip.
        switch(tooltipType)
        {
            case TooltipType.Default:
                Menu.Instance.itemTooltipPanel.ShowItem(loadedItem);
                break;
        }
    }

    public override void OnHoverOut()
    {
        base.OnHoverOut();
        // The tooltip is hidden on hover-out for every tooltip type, including the ones that never
        // showed it.
        Menu.Instance.itemTooltipPanel.Hide();
    }
}
