using System.Collections.Generic;

/// <summary>
/// Inventory of exactly one slot, holding one item type (item sources, single items on paths).
/// </summary>
public class SingleItemInventory : Inventory
{
	public ItemSlot singleItemSlot { get; private set; }

	public SingleItemInventory()
	{
		singleItemSlot = BlankSlot();
	}

	/// <summary>
	/// The held type, or the designated type while the slot is empty.
	/// </summary>
	public ItemType singleItemType => (singleItemSlot.filledItemType != ItemType.None) ? singleItemSlot.filledItemType : singleItemSlot.designatedItemType;

	public override int totalItemCount => IsHolding(singleItemSlot) ? singleItemSlot.itemCount : 0;

	protected override int SlotCount => 1;

	protected override ItemSlot SlotAt(int index)
	{
		return singleItemSlot;
	}

	private ItemSlot BlankSlot()
	{
		ItemSlot slot = new ItemSlot();
		slot.parentInventory = this;
		return slot;
	}

	public ItemType UniqueDesignatedOrAvailableType()
	{
		return singleItemType;
	}

	public override int Count(ItemType type)
	{
		return (singleItemSlot.filledItemType == type) ? totalItemCount : 0;
	}

	protected override int AddToSlots(ItemType type, int count, SlotFilter slotFilter)
	{
		if (!singleItemSlot.CanCurrentlyAccept(type, slotFilter))
		{
			return 0;
		}
		return singleItemSlot.TryAddItem(type, count);
	}

	protected override int RemoveFromSlots(ItemType type, int count)
	{
		if (!singleItemSlot.IsValidRemovalTarget(type, SlotFilter.None))
		{
			return 0;
		}
		int removed = System.Math.Min(count, singleItemSlot.itemCount);
		singleItemSlot.RemoveItems(removed);
		return removed;
	}

	public override bool HasSpaceForSingleItem(ItemType type, SlotFilter slotFilter)
	{
		return singleItemSlot.HasAnyCapacity(type, slotFilter);
	}

	public override int RemainingItemCapacity(ItemType type, SlotFilter slotFilter)
	{
		return singleItemSlot.RemainingItemCapacity(type, slotFilter);
	}

	/// <summary>
	/// The one slot is replaced by the given one.
	/// </summary>
	public override void AddSlot(ItemSlot slot)
	{
		slot.parentInventory = this;
		singleItemSlot = slot;
		CalcItemListMetadata();
	}

	/// <summary>
	/// Takes a copy of the first saved slot; an empty list leaves a blank slot.
	/// </summary>
	public override void InitializeFromSlots(List<ItemSlot> slots)
	{
		if ((slots == null) || (slots.Count == 0))
		{
			singleItemSlot = BlankSlot();
		}
		else
		{
			ItemSlot slot = slots[0].GetCopy();
			slot.parentInventory = this;
			slot.isFilterConversion = (slot.baseSlotType == SlotType.Input) && Item.IsConversionFilter(slot.designatedItemType);
			singleItemSlot = slot;
		}
		CalcItemListMetadata();
	}

	public override void ResetToDefault()
	{
		singleItemSlot = BlankSlot();
		CalcItemListMetadata();
	}
}
