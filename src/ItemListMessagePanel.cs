/*
 * Panel that lists every item and filter directly in the rollable filter, alongside a description
 * message.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemListMessagePanel : MenuListPanel
{
    public Text messageLabel;

    protected void Awake()
    {
        // Set in Awake, so the world cursor is blocked from the moment the panel exists.
        blocksWorldCursor = true;
    }

    public void ShowChuteItemList()
    {
        messageLabel.text = TextDisplay.Text("MessageChuteItemListDescription");
        ClearListItems();
        // Uses the non-recursive ItemsAndFiltersInFilter, so nested filters appear as entries and
        // are not expanded.
        foreach (ItemType type in Crafting.ItemsAndFiltersInFilter(ItemType.FilterRollable))
        {
            AddItemIcon(type);
        }
        Show();
    }

    public void AddItemIcon(ItemType t)
    {
        ListItem itemIcon = (ListItem)GetListItem();
        itemIcon.LoadItem(t);
        itemIcon.defaultHoverText = TextDisplay.GetLabel(t);
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }
}
