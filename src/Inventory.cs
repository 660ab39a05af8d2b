using System.Collections.Generic;

public enum SlotFilter
{
	/// <summary>
	/// Zero means slots are not filtered.
	/// </summary>
	None = 0,
	ExcludeOutput,
	ExcludeInput,
	OutputOnly,
	InputOnly
}
public enum SlotType
{
	/// <summary>
	/// Zero means no slot type.
	/// </summary>
	None = 0,
	Storage,
	Input,
	Output,
	Resource,
	Utility,
	WorkerTransport,
	Construction,
	WorkerTransportDedicated
}

/// <summary>
/// Slot-based inventory of a building, agent, cart or item source. Counts and queries read the
/// slots; the owner is told of changes through onChangedDelegate, which fires whenever the
/// metadata is recalculated.
/// </summary>
public abstract class Inventory
{
	public delegate void OnChanged(Inventory inventory);
	public delegate void OnAdded(ItemCount added);

	/// <summary>
	/// What transfers between inventories report. MoveItem reads it as InventoryTransferResult.
	/// </summary>
	public class TransferResultData : InventoryTransferResult
	{
		public TransferResultData(int numTransfers, int numItemsTransferred, ItemTransferResult resultCode)
			: base(numTransfers, numItemsTransferred, resultCode)
		{
		}
	}

	public bool isStorage;
	public bool forceSlotUniqueness;
	public bool isDeletionPrevented;
	public bool isExpandableHouse;
	public bool usesSharedInventory;
	public bool drawAsGrid;
	/// <summary>
	/// Items are only taken out: deposits and transfers into this inventory move nothing. Direct
	/// AddItem calls (regrowth, filling) still work.
	/// </summary>
	public bool isOutputOnly;

	public OnChanged onChangedDelegate;
	/// <summary>
	/// Invoked by a slot with the source type and the item count each time it takes items.
	/// </summary>
	public OnAdded onAddedDelegate;

	public abstract int totalItemCount { get; }

	protected abstract int SlotCount { get; }
	protected abstract ItemSlot SlotAt(int index);

	/// <summary>
	/// Adds to the slots without recalculating the metadata; returns the number added.
	/// </summary>
	protected abstract int AddToSlots(ItemType type, int count, SlotFilter slotFilter);
	protected abstract int RemoveFromSlots(ItemType type, int count);

	public abstract int Count(ItemType type);
	public abstract bool HasSpaceForSingleItem(ItemType type, SlotFilter slotFilter);
	public abstract int RemainingItemCapacity(ItemType type, SlotFilter slotFilter);
	public abstract void AddSlot(ItemSlot slot);
	/// <summary>
	/// Replaces the slots with copies of saved ones.
	/// </summary>
	public abstract void InitializeFromSlots(List<ItemSlot> slots);
	/// <summary>
	/// Back to the state of a new inventory (no stored items, no configured slots); the owner
	/// reloads its slots afterwards. Flags are kept.
	/// </summary>
	public abstract void ResetToDefault();

	public int Count()
	{
		return totalItemCount;
	}

	public bool HasSpaceForItem(ItemType type, int count, SlotFilter slotFilter)
	{
		return RemainingItemCapacity(type, slotFilter) >= count;
	}

	/// <summary>
	/// Returns the number added, which may be less than count when the slots run out of room.
	/// </summary>
	public int AddItem(ItemType type, int count, SlotFilter slotFilter = SlotFilter.None)
	{
		if (count <= 0)
		{
			return 0;
		}
		int added = AddToSlots(type, count, slotFilter);
		if (added > 0)
		{
			CalcItemListMetadata();
		}
		return added;
	}

	/// <summary>
	/// Removes only items filled with exactly this type; returns the number removed.
	/// </summary>
	public int RemoveItem(ItemType type, int count = 1)
	{
		if (count <= 0)
		{
			return 0;
		}
		int removed = RemoveFromSlots(type, count);
		if (removed > 0)
		{
			CalcItemListMetadata();
		}
		return removed;
	}

	/// <summary>
	/// Adds what fits of each entry; items that fit nowhere are dropped.
	/// </summary>
	public void TryAddList(ItemList list)
	{
		foreach (KeyValuePair<ItemType, int> pair in list.items)
		{
			if (pair.Value > 0)
			{
				AddToSlots(pair.Key, pair.Value, SlotFilter.None);
			}
		}
		CalcItemListMetadata();
	}

	/// <summary>
	/// Empties every slot and keeps the slots.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < SlotCount; i++)
		{
			SlotAt(i).SetAsEmpty();
		}
		CalcItemListMetadata();
	}

	public virtual void CalcItemListMetadata()
	{
		onChangedDelegate?.Invoke(this);
	}

	public ItemList ToItemList()
	{
		ItemList list = new ItemList();
		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if (IsHolding(slot))
			{
				list.AddItem(slot.filledItemType, slot.itemCount);
			}
		}
		return list;
	}

	/// <summary>
	/// Fills each designated slot to its raw capacity with its filled type, or else its designated
	/// type. A slot designated with a filter that is not a conversion slot names no single item,
	/// so it is left as it is unless already filled.
	/// </summary>
	public void FillDesignatedSlotsToCapacity()
	{
		for (int i = 0; i < SlotCount; i++)
		{
			FillSlotToCapacity(SlotAt(i));
		}
		CalcItemListMetadata();
	}

	protected static void FillSlotToCapacity(ItemSlot slot)
	{
		if (slot.designatedItemType == ItemType.None)
		{
			return;
		}
		ItemType fillType = slot.filledItemType;
		if (fillType == ItemType.None)
		{
			if (Item.IsFilter(slot.designatedItemType) && !slot.isFilterConversion)
			{
				return;
			}
			fillType = slot.designatedItemType;
		}
		slot.InitializeContents(fillType, slot.rawCapacity);
	}

	protected static bool IsHolding(ItemSlot slot)
	{
		return (slot.itemCount > 0) && (slot.filledItemType != ItemType.None);
	}

	public int SlotsOfType(SlotType type)
	{
		int count = 0;
		for (int i = 0; i < SlotCount; i++)
		{
			if (SlotAt(i).baseSlotType == type)
			{
				count++;
			}
		}
		return count;
	}

	public bool HasAnyRemainingCapacity()
	{
		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if (slot.active && (slot.remainingCapacity > 0))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when some slot could hold this type, full or not: an active slot already filled with
	/// it, or a slot that accepts it now.
	/// </summary>
	public bool IsCompatibleType(ItemType type)
	{
		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if ((slot.active && (slot.filledItemType == type)) || slot.CanCurrentlyAccept(type, SlotFilter.None))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The first held type, in slot order, or None.
	/// </summary>
	public ItemType AnyItem()
	{
		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if (IsHolding(slot))
			{
				return slot.filledItemType;
			}
		}
		return ItemType.None;
	}

	/// <summary>
	/// The first held type that matches the filter, in slot order, or None.
	/// </summary>
	public ItemType AnyItem(ItemType filter)
	{
		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if (IsHolding(slot) && Item.MatchesFilterCache(slot.filledItemType, filter))
			{
				return slot.filledItemType;
			}
		}
		return ItemType.None;
	}

	/// <summary>
	/// Entries are tried in list order, each as a filter; a null or empty list gives None.
	/// </summary>
	public ItemType AnyItemInList(List<ItemType> list)
	{
		if (list == null)
		{
			return ItemType.None;
		}
		foreach (ItemType filter in list)
		{
			ItemType held = AnyItem(filter);
			if (held != ItemType.None)
			{
				return held;
			}
		}
		return ItemType.None;
	}

	public bool HasItemInList(List<ItemType> list)
	{
		return AnyItemInList(list) != ItemType.None;
	}

	public bool HasItemWithFilter(ItemType filter)
	{
		return AnyItem(filter) != ItemType.None;
	}

	/// <summary>
	/// Sums the held items that match the filter.
	/// </summary>
	public int CountFilter(ItemType filter)
	{
		int count = 0;
		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if (IsHolding(slot) && Item.MatchesFilterCache(slot.filledItemType, filter))
			{
				count += slot.itemCount;
			}
		}
		return count;
	}

	/// <summary>
	/// Sums the held items that match any entry of the list; each item is counted once.
	/// </summary>
	public int CountList(List<ItemType> list)
	{
		if (list == null)
		{
			return 0;
		}
		int count = 0;
		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if (!IsHolding(slot))
			{
				continue;
			}
			foreach (ItemType filter in list)
			{
				if (Item.MatchesFilterCache(slot.filledItemType, filter))
				{
					count += slot.itemCount;
					break;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Clears the set, then adds every held type.
	/// </summary>
	public void CalcUniqueOwnedItems(HashSet<ItemType> uniqueOwnedItems)
	{
		uniqueOwnedItems.Clear();
		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if (IsHolding(slot))
			{
				uniqueOwnedItems.Add(slot.filledItemType);
			}
		}
	}

	/// <summary>
	/// A slot holding this exact type that may give items out (never an Input slot). Output slots
	/// come first, then the others in slot order. Null when there is none.
	/// </summary>
	public ItemSlot PreferredSlotToTransferFrom(ItemType type)
	{
		ItemSlot fallback = null;
		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if ((slot.filledItemType == type) && (slot.itemCount > 0) && slot.CanCurrentlyTransferOut())
			{
				if (slot.baseSlotType == SlotType.Output)
				{
					return slot;
				}
				if (fallback == null)
				{
					fallback = slot;
				}
			}
		}
		return fallback;
	}

	/// <summary>
	/// Deposits up to count items, as many as there is room for, into the slots that take them,
	/// Output slots excluded, and returns how many went in. The metadata is left for the caller to
	/// recalculate once.
	/// </summary>
	public int TryDepositIntoPreferredSlot(ItemType type, int count)
	{
		if (isOutputOnly || (count <= 0))
		{
			return 0;
		}
		return AddToSlots(type, System.Math.Min(count, RemainingItemCapacity(type, SlotFilter.ExcludeOutput)), SlotFilter.ExcludeOutput);
	}

	/// <summary>
	/// Moves everything it can from the slots that may give items out into the destination,
	/// keeping to itemsAccepted (null or empty accepts everything, see
	/// ItemSlot.MatchesTransferFilter). Both metadata are recalculated when anything moved; the
	/// owners are not notified.
	/// </summary>
	public TransferResultData TransferAllPossible(Inventory destination, HashSet<ItemType> itemsAccepted)
	{
		bool anyItemHeld = false;
		bool anyOutputSlot = false;
		bool anyTypeCompatible = false;
		int numItemsOffered = 0;
		int numTransfers = 0;
		int numItemsTransferred = 0;

		for (int i = 0; i < SlotCount; i++)
		{
			ItemSlot slot = SlotAt(i);
			if (!IsHolding(slot))
			{
				continue;
			}
			anyItemHeld = true;
			if (!slot.IsPotentialTransferSource())
			{
				continue;
			}
			anyOutputSlot = true;
			if (!slot.MatchesTransferFilter(itemsAccepted))
			{
				continue;
			}
			ItemType type = slot.filledItemType;
			numItemsOffered += slot.itemCount;
			if (!destination.isOutputOnly && destination.IsCompatibleType(type))
			{
				anyTypeCompatible = true;
			}

			int moved = destination.TryDepositIntoPreferredSlot(type, slot.itemCount);
			if (moved > 0)
			{
				slot.RemoveItems(moved);
				numTransfers++;
				numItemsTransferred += moved;
			}
		}

		if (numItemsTransferred > 0)
		{
			CalcItemListMetadata();
			destination.CalcItemListMetadata();
		}

		ItemTransferResult resultCode;
		if (!anyItemHeld)
		{
			resultCode = ItemTransferResult.InsufficientSourceItem;
		}
		else if (!anyOutputSlot)
		{
			resultCode = ItemTransferResult.NoValidOutputSlots;
		}
		else if (numItemsOffered == 0)
		{
			resultCode = ItemTransferResult.IncompatibleType;
		}
		else if (numItemsTransferred >= numItemsOffered)
		{
			resultCode = ItemTransferResult.Success;
		}
		else if (numItemsTransferred > 0)
		{
			resultCode = ItemTransferResult.Partial;
		}
		else if (!anyTypeCompatible)
		{
			resultCode = ItemTransferResult.IncompatibleType;
		}
		else
		{
			resultCode = ItemTransferResult.NotEnoughSpace;
		}
		return new TransferResultData(numTransfers, numItemsTransferred, resultCode);
	}

	/// <summary>
	/// Ends a transfer made slot by slot: recalculates both inventories' metadata, then tells the
	/// source of a removal and the destination of an addition.
	/// </summary>
	public static void FinalizeTransferMetadata(BehaviorTarget from, BehaviorTarget to)
	{
		from.inventory.CalcItemListMetadata();
		to.inventory.CalcItemListMetadata();
		from.OnInventoryChanged(InventoryChangeMode.Remove);
		to.OnInventoryChanged(InventoryChangeMode.Add);
	}
}
