/*
 * Panel that lists one or more inventory slots as ItemSlotDetailItem rows. It either reuses
 * existing rows or rebuilds them, and refreshes every row when a slot's filter changes in the item
 * filter panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemSlotDetailPanel : MenuPanel
{
    public LayoutGroup layoutGroup;
    public GameObject listItemPrefab;

    protected List<InteractiveMenuElement> listItems;
    /// <summary>
    /// Remembers the list last shown by ShowSlots, so the same list can refresh its rows instead of
    /// rebuilding them. ShowSlot and Hide reset it to null.
    /// </summary>
    List<ItemSlot> displayedSlotList;

    public void ShowSlot(ItemSlot s)
    {
        displayedSlotList = null;
        ClearListItems();
        ItemSlotDetailItem dlistItem = (ItemSlotDetailItem)GetListItem(listItemPrefab);
        dlistItem.ShowSlot(s);
        base.Show();
    }

    public void ShowSlots(List<ItemSlot> slots)
    {
        // This is reference equality: passing the same list instance only refreshes the existing
        // rows, so slots added to or removed from it are not reflected.
        if(slots == displayedSlotList)
        {
            UpdateDisplay();
        }
        else
        {
            ClearListItems();
            displayedSlotList = slots;
            foreach (ItemSlot s in slots)
            {
                ItemSlotDetailItem dlistItem = (ItemSlotDetailItem)GetListItem(listItemPrefab);
                dlistItem.ShowSlot(s);
            }
        }
        base.Show();
    }

    public void UpdateDisplay()
    {
        if(listItems != null)
        {
            foreach (InteractiveMenuElement element in listItems)
            {
                ItemSlotDetailItem detailItem = (ItemSlotDetailItem)element;
                detailItem.UpdateDisplay();
            }
        }
    }

    public InteractiveMenuElement GetListItem(GameObject prefab)
    {
        // The list is created lazily on the first row. Each row is a new prefab instance parented
        // to the layout group.
        if (listItems == null)
        {
            listItems = new List<InteractiveMenuElement>();
        }
        GameObject newItem = GameObject.Instantiate(prefab, layoutGroup.transform);
        InteractiveMenuElement listElement = newItem.GetComponent<InteractiveMenuElement>();
        listItems.Add(listElement);

        return listElement;
    }

    public void OnSlotFilterPressed(ItemSlot slot)
    {
        Menu.Instance.itemFilterPanel.ShowFromSlot(slot);
        // The handler is added after ShowFromSlot, because that call replaces the delegate. Added
        // earlier, it would be dropped.
        Menu.Instance.itemFilterPanel.onSelectedEntity += OnFilterChanged;
    }

    void OnFilterChanged(EntityId entityId)
    {
        // The chosen entity is ignored; every row is redrawn so that all of them show the new
        // filter.
        UpdateDisplay();
    }

    protected void ClearListItems()
    {
        Menu.ClearGrid(layoutGroup);
        if (listItems != null)
        {
            listItems.Clear();
        }
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalOverlay;
    }

    public void OnClosePressed()
    {
        Hide();
    }

    public override void Hide()
    {
        // Forgetting the list means that showing the same list again after closing rebuilds the
        // rows.
        displayedSlotList = null;
        base.Hide();
    }
}
