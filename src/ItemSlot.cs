/*
 * Models one slot of an Inventory: its base slot type, designated (filter) item type, filled item
 * type, count and capacities. Callers check CanCurrentlyAccept, HasAnyCapacity or
 * RemainingItemCapacity, then call TryAddItem, and take items out with RemoveItems or Empty.
 * Filter-conversion slots hold their count in converted units, so each added item occupies
 * ConvertedFilterValue units and the slot fills as its designated type. parentInventory must be
 * set before IsDeleteable, the assignability checks or a TryAddItem that adds items. Empty only
 * logs when parentInventory is missing.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

[Serializable]
public class ItemSlot
{
	public ItemType filledItemType { get; private set; }

	/// <summary>
	/// filledItemType has a private setter, so this string property gives serializers a public
	/// read/write form of it; the setter changes only the type, not the count or capacities.
	/// </summary>
	public string filledItemTypeSerialized
	{
		get => Item.Serialized(filledItemType);
		set => filledItemType = Item.Deserialized(value);	
	}

	[XmlAttribute("t")]
	public SlotType baseSlotType;

	[XmlAttribute("d")]
	public ItemType designatedItemType;

	public int itemCount { get; set; }
	/// <summary>
	/// rawCapacity is the physical unit limit; itemCapacity is the limit isFull tests; both start
	/// equal, and SetFillTypeAndCapacity resets itemCapacity from rawCapacity.
	/// </summary>
	public int rawCapacity;
	public int itemCapacity;
	public bool active;

	[NonSerialized]
	public bool isFilterConversion;

	[NonSerialized]
	[XmlIgnore]
	public OnChanged onChangedDelegate;
	
	[NonSerialized]
	[XmlIgnore]
	public Inventory parentInventory;

	public ItemSlot() {}

	/// <summary>
	/// Copies data fields only; onChangedDelegate and parentInventory stay unset, so the copy is
	/// detached from any inventory.
	/// </summary>
	public ItemSlot GetCopy()
	{
		var copy = new ItemSlot();
		copy.baseSlotType = baseSlotType;
		copy.designatedItemType = designatedItemType;
		copy.filledItemType = filledItemType;
		copy.itemCount = itemCount;
		copy.rawCapacity = rawCapacity;
		copy.itemCapacity = itemCapacity;
		copy.active = active;
		copy.isFilterConversion = isFilterConversion;
		

		return copy;
	}
	
	public ItemSlot(SlotType slotType, ItemType itemType, int rawCapacity)
	{
		baseSlotType = slotType;
		designatedItemType = itemType;
		this.rawCapacity = rawCapacity;
		itemCapacity = rawCapacity;
		active = true;
		// Only this constructor sets isFilterConversion; the parameterless constructor leaves it
		// false.
		isFilterConversion = (slotType == SlotType.Input && Item.IsConversionFilter(itemType));
	}

	public bool IsDeleteable()
	{
		return !parentInventory.isDeletionPrevented;
	}

	public bool IsFilterAssignable()
	{
		return parentInventory.isStorage || (baseSlotType == SlotType.Storage) || (baseSlotType == SlotType.WorkerTransport);
	
	}

	public bool IsSlotTypeAssignable()
	{
		return parentInventory.isStorage;
	}
	
	public bool acceptsPackages => ((designatedItemType == ItemType.FilterPackage) || (baseSlotType == SlotType.Storage ||
	                                                                                   baseSlotType ==
	                                                                                   SlotType.WorkerTransport));
	/// <summary>
	/// Compares against itemCapacity, so a slot pushed past capacity by filter overflow still
	/// reports full.
	/// </summary>
	public bool isFull => (itemCount >= itemCapacity);

	public bool CanCurrentlyTransferOut()
	{
		if (!active || (filledItemType == ItemType.None))
		{
			return false;
		}
		return MatchesSlotFilter(SlotFilter.ExcludeInput);
	}

	/// <summary>
	/// A filled slot provides a match unless it is an Input slot; an empty slot provides only
	/// through its designation, with Output slots always qualifying and Storage slots only when
	/// itemCount is above zero.
	/// </summary>
	public bool CanCurrentlyProvide(ItemType searchType)
	{
		if (!active)
		{
			return false;
		}
		if (filledItemType != ItemType.None)
		{
			return (Item.MatchesFilterCache(filledItemType, searchType) && (baseSlotType != SlotType.Input));
		}
		else if ((designatedItemType != ItemType.None) && Item.MatchesFilterCache(designatedItemType, searchType))
		{
			if (baseSlotType == SlotType.Output)
			{
				return true;
			}
			else if (baseSlotType == SlotType.Storage)
			{
				return (itemCount > 0);
			}
		}
		return false;
	}

	public bool IsPotentialTransferSource()
	{
		return (active && (filledItemType != ItemType.None) && MatchesSlotFilter(SlotFilter.ExcludeInput));
	}

	/// <summary>
	/// A package also matches when its unpacked item is in the set.
	/// </summary>
	public bool MatchesTransferFilter(HashSet<ItemType> itemsAccepted)
	{
		var fillType = filledItemType;
		if ((itemsAccepted != null) && (itemsAccepted.Count > 0))
		{
			return (Item.MatchesFilterSet(fillType, itemsAccepted)
			        || (Item.IsPackage(fillType) && Item.MatchesFilterSet(Item.UnpackedItem(fillType), itemsAccepted)));
		}
		return true; // empty filter accepts all items
	}

	/// <summary>
	/// Example for a conversion slot: rawCapacity 100, itemCount 40, conversion value 25 gives 60 /
	/// 25 = 2 whole items.
	/// </summary>
	public int RemainingCapacity(ItemType potentialInput)
	{
		var physicalRemainder = (rawCapacity - itemCount);
		if (isFilterConversion)
		{
			var conversionValue = Item.ConvertedFilterValue(potentialInput, designatedItemType);
			return physicalRemainder / conversionValue;
		}
		else
		{
			return physicalRemainder;
		}
	}

	/// <summary>
	/// Each filter rejects only the listed slot type case; any other filter value passes every
	/// slot.
	/// </summary>
	public bool MatchesSlotFilter(SlotFilter testFilter)
	{
		if ((testFilter == SlotFilter.ExcludeOutput) && (baseSlotType == SlotType.Output))
		{
			return false;
		}
		if ((testFilter == SlotFilter.InputOnly) && (baseSlotType != SlotType.Input))
		{
			return false;
		}
		if ((testFilter == SlotFilter.OutputOnly) && (baseSlotType != SlotType.Output))
		{
			return false;
		}
		if ((testFilter == SlotFilter.ExcludeInput) && (baseSlotType == SlotType.Input))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Checks run in order: slot filter, active, full. Filter items go only into slots designated
	/// for them or undesignated. Conversion slots need a nonzero value that fits within
	/// itemCapacity unless overflow is allowed, e.g. itemCount 90 plus value 25 exceeds 100 and is
	/// refused. Filled slots take only their own type; empty slots refuse packages unless
	/// acceptsPackages.
	/// </summary>
	public bool CanCurrentlyAccept(ItemType testItemType, SlotFilter slotFilter)
	{

		if (!MatchesSlotFilter(slotFilter))
		{
			return false;
		}
		
		if (!active)
		{
			return false;
		}

		if (isFull)
		{
			return false;
		}

		if (Item.IsFilter(testItemType))
		{
			return (designatedItemType == testItemType || designatedItemType == ItemType.None);
		}
		
		if (isFilterConversion)
		{
			var conversionValue = Item.ConvertedFilterValue(testItemType, designatedItemType);
			if (conversionValue == 0)
			{
				return false;
			}
			if (GameManager.allowFilterOverflow)
			{
				return true;
			}
			return (itemCount + conversionValue <= itemCapacity);
		}

		if (filledItemType != ItemType.None)
		{
			return (testItemType == filledItemType);
		}
		
		if (Item.IsPackage(testItemType) && !acceptsPackages)
		{
			return false;
		}

		return (Item.MatchesPackageFilter(testItemType, designatedItemType));
	}

	public override string ToString()
	{
		return ("Slot " + baseSlotType + " " + designatedItemType + "/" + filledItemType);	
	}


	public delegate void OnChanged();


	/// <summary>
	/// Measured against rawCapacity, so it turns negative once overflow has pushed itemCount beyond
	/// it.
	/// </summary>
	public int remainingCapacity => rawCapacity - itemCount;
	

	/// <summary>
	/// The item is ignored; every type gets rawCapacity.
	/// </summary>
	public int MaxCapacityForItem(ItemType item)
	{
		return rawCapacity;
	}

	/// <summary>
	/// With rawCapacity 0 the fill type is still set but itemCapacity keeps its old value.
	/// </summary>
	public void SetFillTypeAndCapacity(ItemType item)
	{
		filledItemType = item;
		if (rawCapacity == 0)
		{
			Debug.LogError("Raw capacity not specified: " + item);
			return;
		}
		itemCapacity = MaxCapacityForItem(item);
	}

	/// <summary>
	/// Float division, so an itemCapacity of 0 yields Infinity or NaN instead of throwing.
	/// </summary>
	public float FillPercent()
	{
		return (float) itemCount / (float) itemCapacity;
	}

	public void ActivateChangeDelegates()
	{
		if (onChangedDelegate != null)
		{
			onChangedDelegate();
		}
	}

	/// <summary>
	/// Clears contents, notifies listeners, then has the parent recompute its item metadata.
	/// </summary>
	public void Empty()
	{
		SetAsEmpty();
		ActivateChangeDelegates();
		if (parentInventory != null)
		{
			parentInventory.CalcItemListMetadata();
		}
		else
		{
			Debug.Log("Null parent inventory on slot");
		}
	}

	/// <summary>
	/// Returns how many items of type were taken. Example: conversion slot, remainingCapacity 60,
	/// value 25, five offered gives itemSpace 2, adds 2 and raises itemCount by 50. The added event
	/// reports the incoming type, while the slot fills as designatedItemType. Unlike Empty, no
	/// change delegate is fired here.
	/// </summary>
	public int TryAddItem(ItemType type, int itemsToTransfer)
	{
		var def = type;
		var itemsPerAdded = 1;
		if (isFull)
		{
			return 0;
		}

		if (isFilterConversion)
		{
			itemsPerAdded = Item.ConvertedFilterValue(type, designatedItemType);
			def = designatedItemType;
			if (itemsPerAdded == 0)
			{
				Debug.LogError("! Unexpected 0 fuel value for item " + type);
				itemsPerAdded = 1;
			}
		}
		var itemSpace = (remainingCapacity) / itemsPerAdded;
		// With overflow allowed, a filter-designated slot with less than one item of room still
		// takes one item.
		if ((itemSpace == 0) && GameManager.allowFilterOverflow && Item.IsFilter(designatedItemType))
		{
			itemSpace = 1;
		}
		var itemsAdded = Math.Min(itemsToTransfer, itemSpace);
		itemCount += itemsAdded * itemsPerAdded;
		// Setting the fill type also resets itemCapacity through SetFillTypeAndCapacity.
		if (filledItemType != def)
		{
			SetFillTypeAndCapacity(def);
		}
		if (itemsAdded > 0)
		{
			parentInventory.onAddedDelegate?.Invoke(new ItemCount(type, itemsAdded));
		}
		
		return itemsAdded;
	}

	/// <summary>
	/// Ids that are not items leave the designation unchanged and fire no delegate.
	/// </summary>
	public void AssignDesignatedType(EntityId entityId)
	{
		ItemType anItem;
		if (entityId.TryAsItem(out anItem))
		{
				designatedItemType = anItem;
				ActivateChangeDelegates();
		}
	}


	public void SetAsEmpty()
	{
		itemCount = 0;
		filledItemType = ItemType.None;
	}


	/// <summary>
	/// A count of zero or less leaves the slot untouched.
	/// </summary>
	public void InitializeContents(ItemType t, int count)
	{
		if (count > 0)
		{
			itemCount = count;
			filledItemType = t;
		}
	}

	/// <summary>
	/// Changes only the type; count and capacities stay as they are.
	/// </summary>
	public void SwapFilledItemType(ItemType nextItem)
	{
		filledItemType = nextItem;
	}

	/// <summary>
	/// Taking out the last items clears the fill type, and with nonzero rawCapacity resets
	/// itemCapacity.
	/// </summary>
	public void RemoveItems(int count)
	{
		itemCount -= count;
		if (itemCount <= 0)
		{
			SetFillTypeAndCapacity(ItemType.None);
		}
	}
	
	/// <summary>
	/// Resource is the only type reported false; unlisted types default to true.
	/// </summary>
	public static bool IsSlotFilterInspectable(SlotType type)
	{
		switch (type)
		{
			case SlotType.Storage:
			case SlotType.Input:
			case SlotType.Output:
			case SlotType.Utility:
			case SlotType.WorkerTransport:
			case SlotType.Construction:
			case SlotType.WorkerTransportDedicated:
				return true;
			case SlotType.Resource:
				return false;
		}

		return true;
	}

	/// <summary>
	/// Storage and WorkerTransport are the freely assignable types; unlisted types default to
	/// false.
	/// </summary>
	public static bool IsSlotFilterFixed(SlotType type)
	{
		switch (type)
		{
			case SlotType.Input:
			case SlotType.Output:
			case SlotType.Resource:
			case SlotType.Utility:
			case SlotType.Construction:
			case SlotType.WorkerTransportDedicated:
				return true;
			case SlotType.Storage:
			case SlotType.WorkerTransport:
				return false;
		}

		return false;
	}

	public bool HasAnyCapacity(ItemType type, SlotFilter slotFilter)
	{
		if (CanCurrentlyAccept(type, slotFilter))
		{
			if (isFilterConversion)
			{
				var conversionValue = Item.ConvertedFilterValue(type, designatedItemType);
				var rawRemainder = (rawCapacity - itemCount);
				// A remainder equal to one conversion value still counts as capacity, matching
				// RemainingItemCapacity, which returns 1 in that case.
				if ((conversionValue > 0) && (rawRemainder >= conversionValue))
				{
					return true;
				}
			}
			else if (remainingCapacity > 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Returns 0 when the item is not accepted; conversion slots count whole items, e.g.
	/// rawRemainder 60 with value 25 gives 2.
	/// </summary>
	public int RemainingItemCapacity(ItemType type, SlotFilter slotFilter)
	{
		int totalCapacity = 0;
		if (CanCurrentlyAccept(type, slotFilter))
		{
			if (isFilterConversion)
			{
				
				var conversionValue = Item.ConvertedFilterValue(type, designatedItemType);
				var rawRemainder = (rawCapacity - itemCount);
				if (conversionValue > 0)
				{
					totalCapacity += rawRemainder / conversionValue;
				}
				else
				{
					Debug.LogError("Tried to test capacity on filter slot for non-filter item " + type);
				}
				
			}
			else
			{
				totalCapacity += remainingCapacity;
			}
		}
		return totalCapacity;
	}

	/// <summary>
	/// Requires an exact filled-type match, a positive count and a matching slot filter.
	/// </summary>
	public bool IsValidRemovalTarget(ItemType testType, SlotFilter testSlotFilter)
	{
		return ((filledItemType == testType) && (itemCount > 0) && MatchesSlotFilter(testSlotFilter));
	}

}
