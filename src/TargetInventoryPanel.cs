/*
 * Floating panel above a selected building that lists, one row per action, the item actions the
 * selected workers can perform there. LoadTarget or ReloadDisplay rebuilds the rows: first a
 * drop-off row for items carried by selected agents, then rows chosen by the kind of building, and
 * last a column count shared by every row's item grid. The three sorted sets are reused across
 * rebuilds to merge item types from several sources and drop duplicates before they become icons.
 * Update keeps the panel anchored on screen to the building each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TargetInventoryPanel : MonoBehaviour
{
    public Building displayedTarget;
    public RectTransform rectTransform;
    public VerticalLayoutGroup verticalActionGrid;
    List<TargetPanelRow> targetRows;
    //cache for any moment where we need to compare lists of item types
    SortedSet<ItemType> inputCache;
    SortedSet<ItemType> outputCache;
    SortedSet<ItemType> storageCache;
    public void Update()
    {
        if(null == displayedTarget)
        {
            return;
        }
        // Places the panel at the screen position one world unit above the building.
        rectTransform.localPosition = Menu.GetScreenPosition(displayedTarget.transform.position + Vector3.up);
    }

    public void LoadTarget(Building b)
    {
        // The panel is shown even when the building is unchanged, but its rows are rebuilt only
        // for a new target; call ReloadDisplay to refresh the same one.
        gameObject.SetActive(true);
        if(b == displayedTarget)
        {
            return;
        }
        displayedTarget = b;
        ReloadDisplay();
    }
    public void Hide()
    {
        displayedTarget = null;
        gameObject.SetActive(false);
    }

    public void ReloadDisplay()
    {
        if(null == displayedTarget)
        {
            return;
        }
        // Old row objects are removed from the grid and the row list is emptied before rebuilding,
        // so the row count starts from zero.
        Menu.ClearGrid(verticalActionGrid);
        if (null == targetRows)
        {
            targetRows = new List<TargetPanelRow>();
        }
        else
        {
            targetRows.Clear();
        }
        if(null == inputCache)
        {
            inputCache = new SortedSet<ItemType>();
        }
        if(null == outputCache)
        {
            outputCache = new SortedSet<ItemType>();
        }
        if(null == storageCache)
        {
            storageCache = new SortedSet<ItemType>();
        }
        TargetPanelRow dropOffRow = null;
        // A single shared drop-off row is created on the first selected item agent that holds
        // anything, and the item types of all such agents are merged into it without duplicates.
        foreach(WorldEntity w in CustomCursor.Instance.selectedWorldEntities.worldEntities)
        {
            if(w is ItemAgent)
            {
                ItemAgent agent = (ItemAgent)w;
                if (agent.inventory.totalItemCount > 0)
                {
                    if(null == dropOffRow)
                    {
                        dropOffRow = AddRow();
                        dropOffRow.InitializeRow(TargetAction.DropOffHeldItems, displayedTarget);
                    }
                    foreach(KeyValuePair<ItemType,int> kvp in agent.slotInventory.itemList.items)
                    {
                        if (!dropOffRow.itemList.Contains(kvp.Key))
                        {
                            dropOffRow.AddItem(kvp.Key);
                        }
                    }
                }
            }
        }
        // A lodge gets a supply row of the items its House accepts, a market gets a single storage
        // row, and any other building gets up to three rows from its inputs, outputs and storage.
        if(displayedTarget.type == BuildingType.Lodge)
        {
            TargetPanelRow supplyRow = AddRow();
            supplyRow.InitializeRow(TargetAction.Supply, displayedTarget);
            foreach(ItemType i in ((House)displayedTarget).ItemsAccepted())
            {
                supplyRow.AddItem(i);
            }
        }
        else if (displayedTarget.isMarket)
        {
            ConfigureMarketRows();
        }
        else
        {
            TryAddInputs();
            TryAddOutputs();
            TryAddStorage();
        }
        // The largest item count of any row becomes the shared column count, clamped to 1..4: rows
        // with 2 and 6 items give 4, and rows that are all empty give 1.
        int maxCount = 1;
        foreach(TargetPanelRow r in targetRows)
        {
            if(r.itemList.Count > maxCount)
            {
                maxCount = r.itemList.Count;
            }
        }
        maxCount = Mathf.Clamp(maxCount, 1, 4);
        foreach(TargetPanelRow r in targetRows)
        {
            r.itemGrid.constraintCount = maxCount;
        }
    }
    private void TryAddInputs()
    {
        // Accepted items and the designated types of active input slots are merged here; the
        // sorted set drops duplicates.
        inputCache.Clear();
        foreach (ItemType t in displayedTarget.ItemsAccepted())
        {
            inputCache.Add(t);
        }
        foreach(ItemSlot slot in displayedTarget.slotInventory.itemSlotList.itemSlots)
        {
            if(slot.designatedItemType != ItemType.None && slot.active)
            {
                if(slot.baseSlotType == SlotType.Input)
                {
                    inputCache.Add(slot.designatedItemType);
                }
            }
        }
        AddItemsForRow(inputCache, TargetAction.Supply);
    }
    private void TryAddOutputs()
    {
        // Recipe outputs and active output slots are merged the same way.
        outputCache.Clear();
        foreach (ItemType t in displayedTarget.combinedRecipeOutputs)
        {
            outputCache.Add(t);
        }
        foreach (ItemSlot slot in displayedTarget.slotInventory.itemSlotList.itemSlots)
        {
            if (slot.designatedItemType != ItemType.None && slot.active)
            {
                if (slot.baseSlotType == SlotType.Output)
                {
                    outputCache.Add(slot.designatedItemType);
                }
            }
        }
        AddItemsForRow(outputCache, TargetAction.PickUpOutputs);
    }
    private void ConfigureMarketRows()
    {
        TargetPanelRow storageRow = AddStorage();
        foreach (ItemType item in displayedTarget.ItemsInStorage())
        {
            storageRow.AddItem(item);
        }
    }
    private void TryAddStorage()
    {
        storageCache.Clear();
        // The filter's item, the items currently stored and the designations of active storage
        // slots are merged.
        ItemType expectedItem = ItemType.None;
        if(displayedTarget.itemFilter != null && displayedTarget.itemFilter.value != ItemType.None)
        {
            expectedItem = displayedTarget.itemFilter.value;
            storageCache.Add(expectedItem);
        }
        foreach(ItemType t in displayedTarget.ItemsInStorage())
        {
            storageCache.Add(t);
        }
        foreach (ItemSlot slot in displayedTarget.slotInventory.itemSlotList.itemSlots)
        {
            if (slot.designatedItemType != ItemType.None && slot.active)
            {
                if (slot.baseSlotType == SlotType.Storage)
                {
                    storageCache.Add(slot.designatedItemType);
                }
            }
        }
        // A storage building with nothing to list still gets an empty pick-up row; in any other
        // case an empty set adds no row at all.
        if(storageCache.Count == 0 && displayedTarget.inventory.isStorage)
        {
            AddStorage();
        }
        else
        {
            AddItemsForRow(storageCache, TargetAction.PickUpStorage);
        }
    }
    private void AddItemsForRow(SortedSet<ItemType> items, TargetAction actionType)
    {
        // An empty set adds no row, and items are added in the set's sorted order.
        if(items.Count > 0)
        {
            TargetPanelRow row = AddRow();
            row.InitializeRow(actionType, displayedTarget);
            foreach (ItemType item in items)
            {
                row.AddItem(item);
            }
        }
    }
    private TargetPanelRow AddStorage()
    {
        TargetPanelRow storageRow = AddRow();
        storageRow.InitializeRow(TargetAction.PickUpStorage, displayedTarget);
        return storageRow;
    }
    public TargetPanelRow AddRow()
    {
        // targetRows must exist before this is called, which ReloadDisplay ensures.
        GameObject rowObject = Instantiate(Menu.Instance.targetPanelRowPrefab, verticalActionGrid.transform);
        TargetPanelRow row = rowObject.GetComponent<TargetPanelRow>();
        targetRows.Add(row);
        return row;
    }

    public void OnPressedItem(TargetItemIcon itemIcon)
    {
        
    }
}
