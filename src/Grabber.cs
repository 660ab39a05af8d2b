using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Overlay on the first belt or chute tile beside a building, facing away from it. While the tile
/// is free it takes one item the building can give out (matching its item filter and the path's
/// filter) and puts it on the path as a moving item, headed the way it faces.
/// </summary>
public class Grabber : Structure
{
	public PropertyItem<ItemType> itemFilter;

	/// <summary>
	/// The building behind the grabber, linked by ScanConnections.
	/// </summary>
	[System.NonSerialized] public Building sourceBuilding;

	private HashSet<ItemType> heldItemTypes;

	protected override void Awake() {
		base.Awake();
		itemFilter = new PropertyItem<ItemType>(OnPropertyChanged);
		heldItemTypes = new HashSet<ItemType>();
	}

	#region Properties
	public override void GetData(StructureData d) {
		base.GetData(d);
		d.AddItem("itemFilter", itemFilter.value);
	}

	protected override void LoadFromData(StructureData data) {
		itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		base.LoadFromData(data);
	}

	protected override void PasteData(StructureData data) {
		base.PasteData(data);
		itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
	}
	#endregion

	#region Connections
	public override void CalcNeighborMetadata() {
		base.CalcNeighborMetadata();
		ClearAllEntityLinks();
		ScanConnections();
	}

	public override void ScanConnections() {
		base.ScanConnections();
		Building building = GetBuildingAtDir(GridData.Inverse(facingDir));
		if (null == building) {
			return;
		}
		sourceBuilding = building;
		if (dynamicLinkedBuildings == null) {
			dynamicLinkedBuildings = new List<Building>();
		}
		// Loading scans overlay connections a second time, so the link is added only once.
		if (!dynamicLinkedBuildings.Contains(building)) {
			dynamicLinkedBuildings.Add(building);
		}
		building.linkedStructures.AddChild(this);
	}

	public override void ClearAllEntityLinks() {
		base.ClearAllEntityLinks();
		sourceBuilding = null;
	}

	protected override EntityAlertType GetCurrentEntityAlertState() {
		if (null == block.pathStructure || !IsPhysicalItemPathStructure(block.pathStructure.type)) {
			return EntityAlertType.NoPath;
		}
		if (null == sourceBuilding) {
			return EntityAlertType.NoBuilding;
		}
		return base.GetCurrentEntityAlertState();
	}
	#endregion

	#region Transfer
	protected void Update() {
		if (TimeManager.isPaused || null == sourceBuilding || null == cachedNavNode || cachedNavNode.isOccupied) {
			return;
		}
		AgentPath path = block.pathStructure;
		if (null == path || !IsPhysicalItemPathStructure(path.type)) {
			return;
		}
		ItemSlot slot = NextSlotToTake(path.pathFilter);
		if (null != slot) {
			PlaceOnPath(slot);
		}
	}

	/// <summary>
	/// A slot the building may give out from (never an input slot), output slots first, holding an
	/// item that passes both the grabber's filter (None takes anything) and the path's filter.
	/// </summary>
	private ItemSlot NextSlotToTake(ItemType pathFilter) {
		Inventory sourceInventory = sourceBuilding.inventory;
		sourceInventory.CalcUniqueOwnedItems(heldItemTypes);
		foreach (ItemType t in heldItemTypes) {
			if (!Item.MatchesPackageFilter(t, itemFilter.value)) {
				continue;
			}
			if (pathFilter != ItemType.None && !Item.MatchesFilterCache(t, pathFilter)) {
				continue;
			}
			ItemSlot slot = sourceInventory.PreferredSlotToTransferFrom(t);
			if (null != slot) {
				return slot;
			}
		}
		return null;
	}

	private void PlaceOnPath(ItemSlot slot) {
		ItemType t = slot.filledItemType;
		slot.RemoveItems(1);
		sourceBuilding.inventory.CalcItemListMetadata();
		sourceBuilding.OnInventoryChanged(InventoryChangeMode.Remove);

		ItemConveyor item = AgentManager.Instance.CreateConveyor(ItemType.PhysicalItemMover, cachedNavNode);
		item.inventory.AddItem(t, 1);
		item.OnInventoryChanged(InventoryChangeMode.Add);
		// CreateConveyor returns a PhysicalItemMover for that type.
		PhysicalItemMover mover = (PhysicalItemMover)item;
		mover.ConfigureForInventory();
		mover.isBeingSpawned = true;
		mover.moveDir = facingMoveDir;
		mover.RunAutomatically();
	}
	#endregion
}
