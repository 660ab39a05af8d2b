using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A world entity that agents' behaviours can target: it is registered in TargetManager under
/// targetID and holds an inventory that items are taken from and delivered to.
/// </summary>
public class BehaviorTarget : WorldEntity
{
	[System.NonSerialized] public uint targetID;
	[System.NonSerialized] public Inventory inventory;
	/// <summary>
	/// Whether an agent on a neighbouring node may transfer items with this target.
	/// </summary>
	[System.NonSerialized] public bool isAdjacentTransferAllowed;

	/// <summary>
	/// Adjacent transfer is on by default; subclasses turn it off after base Awake if they need to.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		isAdjacentTransferAllowed = true;
	}

	#region Inventory

	/// <summary>
	/// Called after the inventory's contents changed and its item list was recalculated.
	/// </summary>
	public void OnInventoryChanged(InventoryChangeMode changeMode) {
		ProcessInventoryChange(changeMode);
	}

	/// <summary>
	/// The base marks the save stale and refreshes the panels showing this target.
	/// </summary>
	public virtual void ProcessInventoryChange(InventoryChangeMode changeMode) {
		if (null != GameManager.Instance) {
			GameManager.Instance.isSaveFileStale = true;
		}
		if (null != Menu.Instance) {
			Menu.Instance.TestForStateDisplayChange(this);
		}
	}

	public virtual void CalcInventoryMetadata() {
		inventory.CalcItemListMetadata();
	}

	/// <summary>
	/// The slots of the inventory as a list, whatever kind of inventory it is.
	/// </summary>
	protected List<ItemSlot> InventorySlots() {
		if (inventory is SlotInventory slotInventory) {
			return slotInventory.itemSlotList.itemSlots;
		}
		List<ItemSlot> slots = new List<ItemSlot>(1);
		if (inventory is SingleItemInventory singleItemInventory) {
			slots.Add(singleItemInventory.singleItemSlot);
		}
		return slots;
	}

	/// <summary>
	/// A slot can take deliveries when it is active, not an output slot and not full; it takes the
	/// type it holds, else the type it is designated for (None when it takes anything).
	/// </summary>
	static ItemType DeliverableTypeForSlot(ItemSlot slot) {
		if (!slot.active || slot.baseSlotType == SlotType.Output || slot.isFull) {
			return ItemType.None;
		}
		return (slot.filledItemType != ItemType.None) ? slot.filledItemType : slot.designatedItemType;
	}

	/// <summary>
	/// The item types that slots with room are holding or designated for. An output-only inventory
	/// accepts nothing.
	/// </summary>
	public virtual HashSet<ItemType> ItemsAccepted() {
		HashSet<ItemType> accepted = new HashSet<ItemType>();
		if (null == inventory || inventory.isOutputOnly) {
			return accepted;
		}
		foreach (ItemSlot slot in InventorySlots()) {
			ItemType t = DeliverableTypeForSlot(slot);
			if (t != ItemType.None) {
				accepted.Add(t);
			}
		}
		return accepted;
	}

	/// <summary>
	/// The accepted item types, emptiest slot first, each listed once.
	/// </summary>
	public virtual List<ItemType> PriorityItemsRequested() {
		List<ItemType> requested = new List<ItemType>();
		if (null == inventory || inventory.isOutputOnly) {
			return requested;
		}
		List<ItemSlot> slots = new List<ItemSlot>();
		foreach (ItemSlot slot in InventorySlots()) {
			if (DeliverableTypeForSlot(slot) != ItemType.None) {
				slots.Add(slot);
			}
		}
		slots.Sort((a, b) => a.FillPercent().CompareTo(b.FillPercent()));
		foreach (ItemSlot slot in slots) {
			ItemType t = DeliverableTypeForSlot(slot);
			if (!requested.Contains(t)) {
				requested.Add(t);
			}
		}
		return requested;
	}

	/// <summary>
	/// Currency, population and happiness are the player's; any other item must be held here,
	/// counting every item that matches a filter.
	/// </summary>
	public virtual bool CanAfford(ItemType itemType, int count) {
		if (Item.IsCurrency(itemType) || itemType == ItemType.UtilityPopulationSize || itemType == ItemType.UtilityHappiness) {
			return GameManager.CanPlayerAfford(itemType, count);
		}
		return inventory.CountFilter(itemType) >= count;
	}

	/// <summary>
	/// Whether the natural resources this target draws on hold enough of an item. The base target
	/// links to no resources, so only what it holds itself counts; buildings count their linked
	/// resources.
	/// </summary>
	public virtual bool CanAffordNaturalResource(ItemType itemType, int count) {
		return inventory.CountFilter(itemType) >= count;
	}

	/// <summary>
	/// Trigger recipes are paid from this target's own inventory.
	/// </summary>
	public virtual void SpendTriggerItems(ItemList inputs) {
		foreach (KeyValuePair<ItemType, int> pair in inputs.items) {
			inventory.RemoveItem(pair.Key, pair.Value);
		}
		CalcInventoryMetadata();
		OnInventoryChanged(InventoryChangeMode.Remove);
	}

	#endregion

	#region Position

	/// <summary>
	/// The node agents walk to in order to reach this target: by default the node the target stands
	/// on.
	/// </summary>
	public virtual NavData TargetNavNode() {
		return NavManager.Instance.GetData(GridPos.RoundedPosFromWorldVector(transform.position));
	}

	/// <summary>
	/// Size of the highlight cube drawn around the target, in blocks.
	/// </summary>
	public virtual Vector3 CubeHighlightSize() {
		return Vector3.one;
	}

	/// <summary>
	/// The header panel sits on top of the highlight cube.
	/// </summary>
	public virtual Vector3 HighlightOffset() {
		return new Vector3(0f, CubeHighlightSize().y, 0f);
	}

	#endregion
}
