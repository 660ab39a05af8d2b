/*
 * Manages an inventory's slots: it counts items, chooses which slot receives or gives up items,
 * and answers capacity questions. AddItem and RemoveItem loop, asking PrioritySlotToAddItem or
 * HighestPriorityRemoveSlot for one slot at a time until the amount is handled or no slot
 * qualifies, and return the amount actually moved. Two flags of the parent inventory change the
 * rules: forceSlotUniqueness keeps an item in the slot that already holds it, and
 * isExpandableHouse gives a fixed capacity per item type and adds new slots to the parent on
 * demand.
 */
using System.Collections.Generic;

[System.Serializable]
public class ItemSlotList
{
    public List<ItemSlot> itemSlots;
    /// <summary>
    /// Source of the forceSlotUniqueness and isExpandableHouse flags and the owner of slots created
    /// by PrioritySlotToAddItem; it must be non-null for the capacity and add methods.
    /// </summary>
    Inventory parentInventory;

    public ItemSlotList(Inventory parent)
    {
        itemSlots = new List<ItemSlot>();
        parentInventory = parent;
    }
    public int Count()
    {
        int total = 0;
        for(int i = 0; i < itemSlots.Count; i++)
        {
            total += itemSlots[i].itemCount;
        }
        return total;
    }


    public int Count(ItemType itemType)
    {
        int count = 0;
        for (int i = 0; i < itemSlots.Count; i++)
        {
            // Exact type match only; filter types are not expanded here, unlike in
            // UnspecifiedItemInInventory.
            if(itemSlots[i].filledItemType == itemType)
            count += itemSlots[i].itemCount;
        }
        return count;
    }

    public List<ItemSlot> GetCopy()
    {
        List<ItemSlot> slots = new List<ItemSlot>();
        foreach (var s in itemSlots)
        {
            slots.Add(s.GetCopy());
        }
        return slots;
    }

    public bool IsDefaultItemTarget(ItemType type)
    {
        for (int i = 0; i < itemSlots.Count; i++)
        {
            if (itemSlots[i].CanCurrentlyAccept(type, SlotFilter.ExcludeOutput)) return true;
        }
        return false;
    }

    public bool ShowInHighlightPanel()
    {
        return true;
    }

    public ItemType UnspecifiedItemInInventory(ItemType filter)
    {
        if(itemSlots == null)
        {
            return ItemType.None;
        }

        for (int i = 0; i < itemSlots.Count; i++)
        {
            ItemSlot itemSlot = itemSlots[i];
            // Returns the first non-empty slot whose item matches the filter, so when several
            // match, the earliest slot in the list wins.
            if (itemSlot.itemCount > 0 && Item.MatchesFilterCache(itemSlot.filledItemType, filter)) return itemSlot.filledItemType;
        }
        return ItemType.None;
    }

    public bool HasDesignatedSlot(ItemType type)
    {
        for (int i = 0; i < itemSlots.Count; i++)
        {
            if (itemSlots[i].designatedItemType == type) return true;
        }
        return false;
    }

    // adds up to item count in highest priority left over capacity slots
    // returns the number added, remainder is left to be handled by caller
    public int AddItem(ItemType type, int count, SlotFilter slotFilter)
    {
        int itemsAdded = 0;
        int itemsRemainingToAdd = count;

        while (itemsRemainingToAdd > 0)
        {
            ItemSlot slot = PrioritySlotToAddItem(type, slotFilter);
            if (slot == null)
            {
                break;
            }

            // TryAddItem returns how many items the slot took. For example, if the chosen slots
            // can take 20 and then 20, adding 30 places 20 and then 10 and returns 30. A result of
            // zero or less would repeat forever, so the loop logs it and stops.
            int adjusted = slot.TryAddItem(type, itemsRemainingToAdd);
            itemsRemainingToAdd -= adjusted;
            if (adjusted <= 0)
            {
                UnityEngine.Debug.LogError("Unexpected error transferring item " + type + " count " + count + " slot " + slot);
                UnityEngine.Debug.LogError("   itemsToTransfer: " + itemsRemainingToAdd + " remainingCap " + slot.remainingCapacity);
                break;
            }
            itemsAdded += adjusted;
        }
        return itemsAdded;
    }

    public int RemoveItem(ItemType type, int count, SlotFilter slotFilter)
    {
        int itemsRemoved = 0;
        int itemsRemainingToRemove = count;

        while (itemsRemainingToRemove > 0)
        {
            // Because HighestPriorityRemoveSlot returns the last valid slot, removal drains slots
            // from the end of the list first.
            ItemSlot slot = HighestPriorityRemoveSlot(type, slotFilter);
            if (slot == null)
            {
                break;
            }

            int maxRemove = System.Math.Min(itemsRemainingToRemove, slot.itemCount);
            slot.RemoveItems(maxRemove);
            itemsRemainingToRemove -= maxRemove;
            // A chosen slot holding nothing would be picked again forever, so the loop logs it and
            // stops.
            if (maxRemove <= 0)
            {
                UnityEngine.Debug.LogError("Unexpected error transferring item " + type);
                break;
            }
            itemsRemoved += maxRemove;
        }
        return itemsRemoved;
    }

    private ItemSlot HighestPriorityRemoveSlot(ItemType type, SlotFilter slotFilter)
    {
        ItemSlot highestPrioritySlot = null;
        for (int i = 0; i < itemSlots.Count; i++)
        {
            ItemSlot slot = itemSlots[i];
            if (slot.IsValidRemovalTarget(type, slotFilter))
            {
                // Later matches overwrite earlier ones, leaving the last valid slot in list order.
                highestPrioritySlot = slot;
            }
        }
        return highestPrioritySlot;
    }


    public void EmptySlots()
    {
        foreach(var slot in itemSlots)
        {
            slot.SetAsEmpty();
        }
    }

    public bool CanSupplyItem(ItemType itemType)
    {
        for (int i = 0; i < itemSlots.Count; i++)
        {
            if (itemSlots[i].CanCurrentlyProvide(itemType))
            {
                return true;
            }
        }
        return false;
    }

    public bool HasAnyCapacity(ItemType type, SlotFilter slotFilter)
    {
        // With forced uniqueness, the first slot designated for or filled with the type decides
        // the answer by itself, even if other slots could accept the item.
        if (parentInventory.forceSlotUniqueness)
        {
            foreach (var i in itemSlots)
            {
                if(i.designatedItemType == type || i.filledItemType==type)
                {
                    return (i.CanCurrentlyAccept(type, slotFilter) && i.remainingCapacity>0);
                }
            }
        }

        // Expandable houses report capacity for any sellable item, because PrioritySlotToAddItem
        // can add a new slot when none fits.
        if (parentInventory.isExpandableHouse) return Item.MatchesFilterCache(type, ItemType.FilterSellable);

        for (int i = 0; i < itemSlots.Count; i++)
        {
            if (itemSlots[i].HasAnyCapacity(type, slotFilter)) return true;
        }
        return false;
    }

    public int RemainingItemCapacity(ItemType type,SlotFilter slotFilter)
    {
        if (parentInventory.forceSlotUniqueness)
        {
            foreach (var i in itemSlots)
            {
                // A slot already holding a matching item reports its free room. If none holds the
                // item, the first slot that can accept it reports its full raw capacity, and
                // otherwise the result is 0.
                if (!i.filledItemType.Equals(ItemType.None) && Item.MatchesFilterCache(i.filledItemType,type))
                {
                    return i.rawCapacity - i.itemCount;
                }
            }
            // didn't have this item, find any unspecified slot that could be the item
            foreach (var i in itemSlots)
            {
                if (i.CanCurrentlyAccept(type,slotFilter))
                {
                    return i.rawCapacity;
                }
            }
            return 0;
        }
        

        // The per-type limit counts across the whole parent inventory; with HouseCapacityPerItem
        // 10 and 4 held, 6 remain.
        if (parentInventory.isExpandableHouse) return Data.HouseCapacityPerItem - parentInventory.Count(type);

        int totalCapacity = 0;
        // Without either flag, capacity is summed over all slots.
        foreach (var i in itemSlots)
        {
            totalCapacity += i.RemainingItemCapacity(type,slotFilter);
        }
        return totalCapacity;
    }

    public ItemSlot PrioritySlotToAddItem(ItemType type,SlotFilter slotFilter)
    {
        // Once the item is held under forced uniqueness, the first slot whose filled type matches
        // is reused, keeping the item in one slot.
        if (parentInventory.forceSlotUniqueness && Count(type)>0)
        {
            // only allowing slots to fill predefined designation
            foreach (var i in itemSlots)
            {
                if (!i.filledItemType.Equals(ItemType.None) && Item.MatchesFilterCache(i.filledItemType, type))
                {
                    return i;
                }
            }
        }

        ItemSlot preferredSlot = null;
        ItemSlot unspecifiedFallback = null;
        foreach (var i in itemSlots)
        {
            if(i.CanCurrentlyAccept(type,slotFilter))
            {
                if (i.itemCount > 0) return i; // already has item, return it
                // The first accepting empty slot with a designation becomes preferred, and the
                // first other accepting empty slot, designated or not, becomes the fallback.
                if (preferredSlot == null && !i.designatedItemType.Equals(ItemType.None)) preferredSlot = i;
                else if (unspecifiedFallback == null) unspecifiedFallback = i;
            }
        }
        if (preferredSlot != null)
            return preferredSlot;
        // create new slot
        if (parentInventory.isExpandableHouse && unspecifiedFallback == null)
        {
            // Expandable houses with no fallback get a new input slot sized HouseCapacityPerItem,
            // which is added to the parent inventory and returned.
            ItemSlot slotForOutputtedItems = new ItemSlot(SlotType.Input, ItemType.None, Data.HouseCapacityPerItem);
            parentInventory.AddSlot(slotForOutputtedItems);
            return slotForOutputtedItems;
        }

        // May be null, which ends AddItem's loop.
        return unspecifiedFallback;
    }
}
