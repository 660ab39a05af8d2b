/*
 * Button with an icon and a text label that LoadItem binds to one ItemType.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ItemLabelButton : InteractiveMenuElement
{
    public Image itemIcon;
    public Text label;
    /// <summary>
    /// Not serialized, so Unity keeps no stored value here; it is set at runtime by LoadItem.
    /// </summary>
    [NonSerialized]
    public ItemType loadedItem;

    public virtual void LoadItem(ItemType itemType)
    {
        loadedItem = itemType;
        itemIcon.sprite = IconManager.SpriteForItem(itemType);
    }
}
