/*
 * Shows a row of item icons, each labelled with the shared inventory's count of that item. The two
 * ShowItemList overloads fill displayedItems from an ItemList or from a plain list, and hide the
 * panel when the input is null or empty. The parameterless overload maps that list onto a pool of
 * CostIcons that grows as needed and is never shrunk. UpdateDisplay refreshes the count labels and
 * clears isStale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContextInventoryPanel : MenuPanel
{
    public CostGrid costGrid;

    /// <summary>
    /// Cleared by UpdateDisplay; nothing in this class sets it.
    /// </summary>
    public bool isStale;
    List<ItemType> displayedItems;
    List<CostIcon> displayedIcons;

    public void ShowItemList(ItemList nextList)
    {
        if (nextList == null || nextList.items.Count == 0)
        {
            Hide();
            return;
        }
        if (displayedItems is null)
        {
            displayedItems = new List<ItemType>();
        }
        else
        {
            displayedItems.Clear();
        }
        foreach(KeyValuePair<ItemType,int> i in nextList.items)
        {
            // Utility entries are skipped; if every entry is a utility, the panel still shows,
            // with all its icons hidden.
            if (Item.IsUtility(i.Key))
            {
                continue;
            }
            // Inserting at index 0 reverses the ItemList's enumeration order, so entries A, B, C
            // display as C, B, A.
            displayedItems.Insert(0, i.Key);
        }
        ShowItemList();
    }

    public void ShowItemList(List<ItemType> nextList)
    {
        if (nextList == null || nextList.Count == 0)
        {
            Hide();
            return;
        }
        if (displayedItems is null)
        {
            displayedItems = new List<ItemType>();
        }
        else
        {
            displayedItems.Clear();
        }
        displayedItems.AddRange(nextList);
        ShowItemList();
    }

    public void ShowItemList()
    {
        if (displayedIcons is null)
        {
            displayedIcons = new List<CostIcon>();
        }
        for(int i = 0; i < displayedItems.Count; i++)
        {
            ItemType t = displayedItems[i];
            // Icons are reused by index; only positions beyond the current pool create a new icon.
            if (i >= displayedIcons.Count)
            {
                CostIcon newIcon = Menu.Instance.AddCostIcon(costGrid.transform);
                newIcon.LoadItem(t);
                displayedIcons.Add(newIcon);
                newIcon.gameObject.SetActive(true);
            }
            else
            {
                CostIcon icon = displayedIcons[i];
                icon.gameObject.SetActive(true);
                icon.LoadItem(t);
            }
        }
        // Surplus icons left from a longer earlier list are hidden, not destroyed.
        for (int i = displayedItems.Count; i < displayedIcons.Count; i++)
        {
            displayedIcons[i].gameObject.SetActive(false);
        }
        UpdateDisplay();
        Show();
    }

    public void UpdateDisplay()
    {
        if (displayedIcons is null)
        {
            return;
        }
        // Every pooled icon is updated, including hidden ones.
        foreach (CostIcon icon in displayedIcons)
        {
            int count = GameManager.Instance.sharedInventory.Count(icon.loadedItem);
            icon.textLabel.text = TextDisplay.CompressedNumber(count);
        }
        isStale = false;
    }
}
