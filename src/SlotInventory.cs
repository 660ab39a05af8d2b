using System.Collections.Generic;

/// <summary>
/// Inventory made of a list of slots, each with its own type, designation and capacity
/// (buildings, agents, carts). itemList holds the contents by type, rebuilt by
/// CalcItemListMetadata.
/// </summary>
public class SlotInventory : Inventory
{
	public ItemSlotList itemSlotList;
	public ItemList itemList;

	public SlotInventory()
	{
		itemSlotList = new ItemSlotList(this);
		itemList = new ItemList();
	}

	public override int totalItemCount => itemSlotList.Count();

	protected override int SlotCount => itemSlotList.itemSlots.Count;

	protected override ItemSlot SlotAt(int index)
	{
		return itemSlotList.itemSlots[index];
	}

	public override int Count(ItemType type)
	{
		return itemSlotList.Count(type);
	}

	protected override int AddToSlots(ItemType type, int count, SlotFilter slotFilter)
	{
		return itemSlotList.AddItem(type, count, slotFilter);
	}

	protected override int RemoveFromSlots(ItemType type, int count)
	{
		return itemSlotList.RemoveItem(type, count, SlotFilter.None);
	}

	public override bool HasSpaceForSingleItem(ItemType type, SlotFilter slotFilter)
	{
		return itemSlotList.HasAnyCapacity(type, slotFilter);
	}

	public override int RemainingItemCapacity(ItemType type, SlotFilter slotFilter)
	{
		return itemSlotList.RemainingItemCapacity(type, slotFilter);
	}

	public override void AddSlot(ItemSlot slot)
	{
		slot.parentInventory = this;
		itemSlotList.itemSlots.Add(slot);
		if (IsHolding(slot))
		{
			CalcItemListMetadata();
		}
	}

	/// <summary>
	/// The conversion flag is not saved, so it is set again from the slot type and designation.
	/// </summary>
	public override void InitializeFromSlots(List<ItemSlot> slots)
	{
		itemSlotList.itemSlots.Clear();
		if (slots != null)
		{
			foreach (ItemSlot saved in slots)
			{
				ItemSlot slot = saved.GetCopy();
				slot.parentInventory = this;
				slot.isFilterConversion = (slot.baseSlotType == SlotType.Input) && Item.IsConversionFilter(slot.designatedItemType);
				itemSlotList.itemSlots.Add(slot);
			}
		}
		CalcItemListMetadata();
	}

	public override void ResetToDefault()
	{
		itemSlotList.itemSlots.Clear();
		CalcItemListMetadata();
	}

	public override void CalcItemListMetadata()
	{
		itemList.Clear();
		foreach (ItemSlot slot in itemSlotList.itemSlots)
		{
			if (IsHolding(slot))
			{
				itemList.AddItem(slot.filledItemType, slot.itemCount);
			}
		}
		base.CalcItemListMetadata();
	}

	/// <summary>
	/// FillDesignatedSlotsToCapacity for the slots of one type only.
	/// </summary>
	public void FillDesignatedSlotsToCapacity(SlotType slotType)
	{
		foreach (ItemSlot slot in itemSlotList.itemSlots)
		{
			if (slot.baseSlotType == slotType)
			{
				FillSlotToCapacity(slot);
			}
		}
		CalcItemListMetadata();
	}

	/// <summary>
	/// One type per slot: the filled type of a slot holding items, else its designated type when
	/// it has one.
	/// </summary>
	public HashSet<ItemType> UniqueDesignatedOrAvailableTypes()
	{
		HashSet<ItemType> types = new HashSet<ItemType>();
		foreach (ItemSlot slot in itemSlotList.itemSlots)
		{
			if (IsHolding(slot))
			{
				types.Add(slot.filledItemType);
			}
			else if (slot.designatedItemType != ItemType.None)
			{
				types.Add(slot.designatedItemType);
			}
		}
		return types;
	}
}
