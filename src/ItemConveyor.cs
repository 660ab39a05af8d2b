using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of everything that carries items across the nav grid: workers and vehicles (ItemAgent) and
/// the automatic movers on paths (AutoMover, and RailCart through it). It holds the movement state
/// and steps from node to node: a step runs from lastPathNode to nextPathNode, the mover claims
/// (occupies) nextPathNode when the step starts, and progressToNextNodePosition runs from 0 to 1
/// along it. Standing still, lastPathNode, nextPathNode and occupiedNode are the same node.
/// </summary>
public class ItemConveyor : BehaviorTarget
{
	[System.NonSerialized] public ItemType type;

	[System.NonSerialized] public NavData occupiedNode;
	[System.NonSerialized] public NavData nextPathNode;
	[System.NonSerialized] public NavData lastPathNode;
	[System.NonSerialized] public NavData queuedPathNode;
	/// <summary>
	/// The node whose ground the mover is on: the start of the step before its halfway point, the
	/// end after it.
	/// </summary>
	[System.NonSerialized] public NavData terrainNode;

	[System.NonSerialized] public MoveState moveState;
	[System.NonSerialized] public MoveDir moveDir = MoveDir.None;
	[System.NonSerialized] public MoveDir queuedMoveDir = MoveDir.None;
	/// <summary>
	/// The direction of the previous step, kept when a new step starts.
	/// </summary>
	[System.NonSerialized] public MoveDir lastMoveDir = MoveDir.None;
	[System.NonSerialized] public PathfindState pathState;
	[System.NonSerialized] public int pathIndex;
	/// <summary>
	/// Blocks per game second.
	/// </summary>
	[System.NonSerialized] public float currentMoveSpeed;
	[System.NonSerialized] public float progressToNextNodePosition;
	[System.NonSerialized] public float recalcCooldown;

	/// <summary>
	/// Linked movers form a train: a child does not move by itself but follows its parent one node
	/// behind, at the same progress and speed.
	/// </summary>
	[System.NonSerialized] public ItemConveyor parentMover;
	[System.NonSerialized] public ItemConveyor childMover;

	public PropertyItem<ItemType> itemFilter;
	/// <summary>
	/// The goods this conveyor takes in: its item filter, or empty (everything) without one.
	/// </summary>
	[System.NonSerialized] public HashSet<ItemType> acceptedGoodsCache;

	[System.NonSerialized] public bool useSubPaths = false;
	/// <summary>
	/// Pooled movers are deactivated on removal, which hands them back to their pool.
	/// </summary>
	[System.NonSerialized] public bool isPooled = false;
	[System.NonSerialized] public bool isBeingRemoved = false;
	[System.NonSerialized] public bool didMovementTriggerMetadataCalc = false;

	public Rigidbody rb;
	public DataLog dataLog;
	/// <summary>
	/// Shows the carried goods on the model.
	/// </summary>
	public PhysicalInventoryRegion inventoryRegion;

	private List<PreviewLine> previewLines;

	private bool hasLoadedParentLink;
	private uint loadedParentID;

	protected override void Awake()
	{
		base.Awake();
		if (inventory == null)
		{
			inventory = new SlotInventory();
		}
		acceptedGoodsCache = new HashSet<ItemType>();
		previewLines = new List<PreviewLine>();
	}

	#region Trains
	/// <summary>
	/// Rail carts can be hitched behind another rail mover.
	/// </summary>
	public static bool CanBeAttachedAsChildMover(ItemType t)
	{
		return t == ItemType.RailCart;
	}

	/// <summary>
	/// Hitches child behind parent, unhooking whatever either was linked to on that side before.
	/// </summary>
	public static void SetLinkState(ItemConveyor parent, ItemConveyor child)
	{
		// A mover cannot be hitched behind one that already follows it.
		for (ItemConveyor c = child; null != c; c = c.childMover)
		{
			if (c == parent)
			{
				return;
			}
		}
		if (null != parent.childMover && parent.childMover != child)
		{
			parent.childMover.parentMover = null;
		}
		if (null != child.parentMover && child.parentMover != parent)
		{
			child.parentMover.childMover = null;
		}
		parent.childMover = child;
		child.parentMover = parent;
	}

	public void UnlinkMovers()
	{
		if (null != parentMover)
		{
			if (parentMover.childMover == this)
			{
				parentMover.childMover = null;
			}
			parentMover = null;
		}
		if (null != childMover)
		{
			if (childMover.parentMover == this)
			{
				childMover.parentMover = null;
			}
			childMover = null;
		}
	}

	/// <summary>
	/// Starts the child's step into the node its parent just left; its own child then follows into
	/// the node it leaves.
	/// </summary>
	private void FollowParentInto(NavData parentLeftNode, ItemConveyor parent)
	{
		if (parentLeftNode == null || parentLeftNode == occupiedNode)
		{
			return;
		}
		if (parentLeftNode.isOccupied && parentLeftNode.occupyingAgent != this)
		{
			return;
		}
		NavData leftNode = occupiedNode;
		lastPathNode = (occupiedNode != null) ? occupiedNode : parentLeftNode;
		nextPathNode = parentLeftNode;
		lastMoveDir = moveDir;
		MoveDir stepDir = parentLeftNode.MovingDirFrom(lastPathNode);
		if (stepDir != MoveDir.None)
		{
			moveDir = stepDir;
		}
		TransitionToOccupiedNode(parentLeftNode);
		progressToNextNodePosition = parent.progressToNextNodePosition;
		currentMoveSpeed = parent.currentMoveSpeed;
		pathState = PathfindState.Valid;
		moveState = MoveState.Moving;
		if (null != childMover)
		{
			childMover.FollowParentInto(leftNode, this);
		}
	}

	/// <summary>
	/// Keeps the train's followers at the parent's progress, arriving together with it.
	/// </summary>
	private void FollowParentProgress(ItemConveyor parent, bool hasArrived)
	{
		float previousProgress = progressToNextNodePosition;
		progressToNextNodePosition = parent.progressToNextNodePosition;
		currentMoveSpeed = parent.currentMoveSpeed;
		if (previousProgress < 0.5f && progressToNextNodePosition >= 0.5f && nextPathNode != null)
		{
			SetTerrainNode(nextPathNode);
		}
		MoveToCurrentPositionAndRotation();
		if (hasArrived)
		{
			progressToNextNodePosition = 0;
			lastPathNode = occupiedNode;
			nextPathNode = occupiedNode;
		}
		if (null != childMover)
		{
			childMover.FollowParentProgress(this, hasArrived);
		}
	}
	#endregion

	#region Creation and data
	public void PerformCreateFromCursor(ItemType conveyorType)
	{
		OnCreatedFromCursor(conveyorType);
	}

	public void PerformLoadFromData(AgentData data)
	{
		LoadFromData(data);
	}

	public void PerformPasteData(AgentData data)
	{
		PasteData(data);
	}

	protected virtual void OnCreatedFromCursor(ItemType conveyorType)
	{
		LoadDef(Crafting.GetCachedItemConveyor(conveyorType));
	}

	/// <summary>
	/// Sets the type, the starting speed and the carrying slots from the definition.
	/// </summary>
	protected virtual void LoadDef(AgentDefinition def)
	{
		type = def.type;
		currentMoveSpeed = def.defaultSpeed;
		LoadItemSlots();
		if (null != itemFilter)
		{
			itemFilter.onChangedDelegate -= CalcAcceptedGoods;
			itemFilter.onChangedDelegate += CalcAcceptedGoods;
		}
		CalcAcceptedGoods();
	}

	/// <summary>
	/// Empties the inventory and gives it the slots of this conveyor type. Boats carry fish in a
	/// dedicated slot and train engines take water and fuel in input slots; every other conveyor
	/// has general transport slots.
	/// </summary>
	public void LoadItemSlots()
	{
		inventory.ResetToDefault();
		switch (type)
		{
			case ItemType.FishingBoat:
				inventory.AddSlot(new ItemSlot(SlotType.WorkerTransportDedicated, ItemType.Fish, 20));
				break;
			case ItemType.SteamTrainEngine:
				inventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.Water, 10));
				inventory.AddSlot(new ItemSlot(SlotType.Input, ItemType.FilterFuel, 10));
				break;
			default:
				int slotCount = TransportSlotCount(type);
				for (int i = 0; i < slotCount; i++)
				{
					inventory.AddSlot(new ItemSlot(SlotType.WorkerTransport, ItemType.None, TransportSlotCapacity(type)));
				}
				break;
		}
	}

	static int TransportSlotCount(ItemType t)
	{
		switch (t)
		{
			case ItemType.Wagon:
				return 2;
			case ItemType.Caravan:
			case ItemType.CargoBoat:
				return 3;
			default:
				return 1;
		}
	}

	static int TransportSlotCapacity(ItemType t)
	{
		switch (t)
		{
			case ItemType.Worker:
			case ItemType.PhysicalItemMover:
			case ItemType.ManaPipeItem:
				return 10;
			case ItemType.RailCart:
				return 40;
			default:
				return 20;
		}
	}

	/// <summary>
	/// A step in progress is saved as its start node ("ln") and progress ("pr"), and a train link
	/// as the parent's id ("pm").
	/// </summary>
	public virtual AgentData GetData()
	{
		AgentData d = new AgentData();
		d.targetID = targetID;
		d.agentType = type;
		d.occupiedNodeString = (null != occupiedNode) ? occupiedNode.SerializedValue() : null;
		d.recalcCooldown = recalcCooldown;
		d.moveState = moveState.ToString();
		d.moveDir = moveDir;
		d.inventory = new List<ItemSlot>();
		SlotInventory slotInventory = inventory as SlotInventory;
		if (null != slotInventory)
		{
			foreach (ItemSlot slot in slotInventory.itemSlotList.itemSlots)
			{
				d.inventory.Add(slot.GetCopy());
			}
		}
		if (null != lastPathNode && lastPathNode != occupiedNode && progressToNextNodePosition > 0)
		{
			d.SetNodeProperty("ln", lastPathNode);
			d.AddFloat("pr", progressToNextNodePosition);
		}
		if (null != itemFilter)
		{
			d.AddItem("itemFilter", itemFilter.value);
		}
		if (null != parentMover)
		{
			d.AddTarget("pm", parentMover);
		}
		return d;
	}

	/// <summary>
	/// Data restored from a save places the conveyor on its saved node, mid-step if it was, with its
	/// saved state and goods. Pasted data (restoredOccupiedNode set) goes onto a conveyor just
	/// created of that type: it keeps its node, state and (empty) inventory and takes the settings.
	/// </summary>
	protected virtual void LoadFromData(AgentData data)
	{
		if (type != data.agentType)
		{
			LoadDef(Crafting.GetCachedItemConveyor(data.agentType));
		}
		bool isRestoringSave = (null == data.restoredOccupiedNode);
		NavData node = isRestoringSave ? NavData.DeserializedNode(data.occupiedNodeString) : data.restoredOccupiedNode;

		if (isRestoringSave && null != data.inventory)
		{
			inventory.InitializeFromSlots(data.inventory);
		}
		if (null != itemFilter && data.HasProperty("itemFilter"))
		{
			itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
		}
		CalcAcceptedGoods();
		moveDir = data.moveDir;

		if (isRestoringSave)
		{
			recalcCooldown = data.recalcCooldown;
			PropertyList.TryLoadEnumFromString(data.moveState, ref moveState);
			hasLoadedParentLink = data.HasProperty("pm");
			if (hasLoadedParentLink)
			{
				data.TryGetTargetId("pm", ref loadedParentID);
			}
		}

		if (null == node)
		{
			Debug.LogError("No nav node to load " + data.agentType + " on: " + data.occupiedNodeString);
		}
		else
		{
			SetTerrainAndOccupied(node);
			NavData savedLastNode = isRestoringSave ? data.NodeForProperty("ln") : null;
			if (null != savedLastNode)
			{
				lastPathNode = savedLastNode;
				progressToNextNodePosition = data.FloatProperty("pr");
				SetTerrainNode(progressToNextNodePosition >= 0.5f ? nextPathNode : lastPathNode);
			}
			MoveToCurrentPositionAndRotation();
		}
		ConfigureForInventory();
	}

	protected virtual void PasteData(AgentData data)
	{
		if (null != itemFilter && data.HasProperty("itemFilter"))
		{
			itemFilter.ChangeValue(data.ItemForProperty("itemFilter"));
		}
	}

	/// <summary>
	/// Runs once every entity of a save exists: restores the train link.
	/// </summary>
	public virtual void FinalizeLoadFromData()
	{
		if (hasLoadedParentLink)
		{
			hasLoadedParentLink = false;
			ItemConveyor parent = TargetManager.Get(loadedParentID) as ItemConveyor;
			if (null != parent)
			{
				SetLinkState(parent, this);
			}
		}
		MoveToCurrentPositionAndRotation();
	}

	/// <summary>
	/// Back to a blank, unplaced mover, as when a pooled one is handed out again.
	/// </summary>
	public virtual void ResetState()
	{
		type = ItemType.None;
		isBeingRemoved = false;
		isBeingDestroyed = false;
		didMovementTriggerMetadataCalc = false;
		occupiedNode = null;
		nextPathNode = null;
		lastPathNode = null;
		queuedPathNode = null;
		terrainNode = null;
		moveState = MoveState.Idle;
		pathState = PathfindState.None;
		pathIndex = 0;
		moveDir = MoveDir.None;
		queuedMoveDir = MoveDir.None;
		lastMoveDir = MoveDir.None;
		progressToNextNodePosition = 0;
		currentMoveSpeed = 0;
		recalcCooldown = 0;
		parentMover = null;
		childMover = null;
		hasLoadedParentLink = false;
		inventory.Clear();
	}
	#endregion

	#region Inventory
	public override void ProcessInventoryChange(InventoryChangeMode changeMode)
	{
		base.ProcessInventoryChange(changeMode);
		ConfigureForInventory();
	}

	/// <summary>
	/// Shows the carried goods.
	/// </summary>
	public virtual void ConfigureForInventory()
	{
		if (null != inventoryRegion)
		{
			inventoryRegion.ConfigureVisibleItems(inventory);
		}
	}

	public override HashSet<ItemType> ItemsAccepted()
	{
		return acceptedGoodsCache;
	}

	private void CalcAcceptedGoods()
	{
		acceptedGoodsCache.Clear();
		if (null != itemFilter && itemFilter.value != ItemType.None)
		{
			acceptedGoodsCache.Add(itemFilter.value);
		}
	}

	/// <summary>
	/// True when the conveyor carries something matching the filter; no filter (None) matches
	/// everything.
	/// </summary>
	public bool MeetsAgentFilterReqirement(ItemType filter)
	{
		if (filter == ItemType.None)
		{
			return true;
		}
		return inventory.HasItemWithFilter(filter);
	}

	/// <summary>
	/// An empty tag filter passes everything; otherwise the train's signal tag (its front mover's)
	/// must equal it.
	/// </summary>
	public bool MatchesTagRequirement(PropertyItem<string> tagFilter)
	{
		if (null == tagFilter || string.IsNullOrEmpty(tagFilter.value))
		{
			return true;
		}
		ItemConveyor front = this;
		while (null != front.parentMover)
		{
			front = front.parentMover;
		}
		RailCart cart = front as RailCart;
		return null != cart && null != cart.signalTag && cart.signalTag.value == tagFilter.value;
	}

	static bool IsAcceptedGood(ItemType t, HashSet<ItemType> itemsAccepted)
	{
		if (null == itemsAccepted || itemsAccepted.Count == 0)
		{
			return true;
		}
		return Item.MatchesFilterSet(t, itemsAccepted) || (Item.IsPackage(t) && Item.MatchesFilterSet(Item.UnpackedItem(t), itemsAccepted));
	}

	/// <summary>
	/// Whether this mover or any mover hitched behind it holds goods it could hand out that match
	/// itemsAccepted (null or empty matches everything).
	/// </summary>
	public bool HasTransferItemsRecursive(HashSet<ItemType> itemsAccepted)
	{
		for (ItemConveyor c = this; null != c; c = c.childMover)
		{
			foreach (ItemType held in c.inventory.ToItemList().items.Keys)
			{
				if (IsAcceptedGood(held, itemsAccepted) && null != c.inventory.PreferredSlotToTransferFrom(held))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Whether this mover or any mover hitched behind it has room for the accepted goods (null or
	/// empty: for anything).
	/// </summary>
	public bool HasTransferCapacityRecursive(HashSet<ItemType> itemsAccepted)
	{
		for (ItemConveyor c = this; null != c; c = c.childMover)
		{
			if (null == itemsAccepted || itemsAccepted.Count == 0)
			{
				if (c.inventory.HasAnyRemainingCapacity())
				{
					return true;
				}
				continue;
			}
			foreach (ItemType t in itemsAccepted)
			{
				if (c.inventory.RemainingItemCapacity(t, SlotFilter.ExcludeOutput) > 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Loads up to maxCount accepted goods from source into this mover, then into the movers behind
	/// it. The caller finalizes the metadata of source and this mover; the movers behind are
	/// notified here.
	/// </summary>
	public Inventory.TransferResultData TransferSlotsInRecursive(Inventory source, HashSet<ItemType> itemsAccepted, int maxCount)
	{
		int numTransfers = 0;
		int numItems = 0;
		for (ItemConveyor c = this; null != c && numItems < maxCount; c = c.childMover)
		{
			int moved = TransferSlots(source, c.inventory, itemsAccepted, maxCount - numItems, ref numTransfers);
			numItems += moved;
			if (moved > 0 && c != this)
			{
				c.OnInventoryChanged(InventoryChangeMode.Add);
			}
		}
		return new Inventory.TransferResultData(numTransfers, numItems, numItems > 0 ? ItemTransferResult.Success : ItemTransferResult.NotEnoughSpace);
	}

	/// <summary>
	/// Unloads up to maxCount goods that destination accepts from this mover, then from the movers
	/// behind it. The caller finalizes the metadata of this mover and destination; the movers behind
	/// are notified here.
	/// </summary>
	public Inventory.TransferResultData TransferSlotsOutRecursive(Inventory destination, HashSet<ItemType> itemsAccepted, int maxCount)
	{
		int numTransfers = 0;
		int numItems = 0;
		for (ItemConveyor c = this; null != c && numItems < maxCount; c = c.childMover)
		{
			int moved = TransferSlots(c.inventory, destination, itemsAccepted, maxCount - numItems, ref numTransfers);
			numItems += moved;
			if (moved > 0 && c != this)
			{
				c.OnInventoryChanged(InventoryChangeMode.Remove);
			}
		}
		return new Inventory.TransferResultData(numTransfers, numItems, numItems > 0 ? ItemTransferResult.Success : ItemTransferResult.NotEnoughSpace);
	}

	/// <summary>
	/// Moves accepted goods slot by slot from the slots that may hand them out, outside the
	/// destination's output slots; returns the number of items moved.
	/// </summary>
	static int TransferSlots(Inventory from, Inventory to, HashSet<ItemType> itemsAccepted, int maxCount, ref int numTransfers)
	{
		int moved = 0;
		foreach (ItemType t in new List<ItemType>(from.ToItemList().items.Keys))
		{
			if (moved >= maxCount)
			{
				break;
			}
			if (!IsAcceptedGood(t, itemsAccepted))
			{
				continue;
			}
			while (moved < maxCount)
			{
				ItemSlot slot = from.PreferredSlotToTransferFrom(t);
				if (null == slot)
				{
					break;
				}
				int deposited = to.TryDepositIntoPreferredSlot(t, Mathf.Min(slot.itemCount, maxCount - moved));
				if (deposited <= 0)
				{
					break;
				}
				slot.RemoveItems(deposited);
				moved += deposited;
				numTransfers++;
			}
		}
		if (moved > 0)
		{
			from.CalcItemListMetadata();
			to.CalcItemListMetadata();
		}
		return moved;
	}
	#endregion

	#region Removal
	/// <summary>
	/// Refunds the conveyor's cost (except in creative mode) and removes it.
	/// </summary>
	public void RemoveAndRefund()
	{
		GameManager.Instance.refundItemList.Clear();
		if (!GameManager.Instance.creativeMode)
		{
			GameManager.Instance.refundItemList.AddList(Crafting.GetCachedItemConveyorCost(type));
			GameManager.Instance.AddToShared(GameManager.Instance.refundItemList);
			Menu.Instance.inventoryPanel.isStale = true;
		}
		RemoveFromGame(true);
	}

	/// <summary>
	/// Unhooks the train links and frees the node. Pooled movers go back to their pool, others are
	/// destroyed. Without updateMetadata (the whole game is being cleared) the node and target
	/// bookkeeping is left alone.
	/// </summary>
	public override void RemoveFromGame(bool updateMetadata)
	{
		isBeingRemoved = true;
		RemovePreviewLinesAbove(0);
		UnlinkMovers();
		if (updateMetadata)
		{
			TransitionToOccupiedNode(null);
			if (TargetManager.Get(targetID) == this)
			{
				TargetManager.Remove(targetID);
			}
			if (!isPooled)
			{
				AgentManager.RemoveTarget(this);
			}
		}
		occupiedNode = null;
		base.RemoveFromGame(updateMetadata);
		if (isPooled)
		{
			gameObject.SetActive(false);
		}
		else
		{
			Destroy(gameObject);
		}
	}
	#endregion

	#region Display
	public Vector3 SelectionOrigin()
	{
		return transform.position;
	}

	protected PreviewLine GetPreviewLine(int index)
	{
		while (previewLines.Count <= index)
		{
			GameObject lineObject = Instantiate(PrefabManager.Instance.previewLinePrefab);
			previewLines.Add(lineObject.GetComponent<PreviewLine>());
		}
		return previewLines[index];
	}

	/// <summary>
	/// Destroys the preview lines from index count on.
	/// </summary>
	protected void RemovePreviewLinesAbove(int count)
	{
		for (int i = previewLines.Count - 1; i >= count; i--)
		{
			if (null != previewLines[i])
			{
				Destroy(previewLines[i].gameObject);
			}
			previewLines.RemoveAt(i);
		}
	}
	#endregion

	#region Nodes
	public override NavData TargetNavNode()
	{
		return occupiedNode;
	}

	/// <summary>
	/// Moves the claim from the occupied node to node (null only releases it), telling both nodes.
	/// </summary>
	protected void TransitionToOccupiedNode(NavData node)
	{
		if (occupiedNode == node)
		{
			return;
		}
		NavData leftNode = occupiedNode;
		occupiedNode = node;
		if (null != leftNode && leftNode.occupyingAgent == this)
		{
			leftNode.isOccupied = false;
			leftNode.occupyingAgent = null;
			leftNode.OnAgentLeft(this);
			leftNode.OnBecameUnoccupied();
		}
		if (null != node)
		{
			node.isOccupied = true;
			node.occupyingAgent = this;
			node.OnAgentEntered(this);
		}
	}

	/// <summary>
	/// Places the conveyor standing on node.
	/// </summary>
	public void SetTerrainAndOccupied(NavData node)
	{
		TransitionToOccupiedNode(node);
		lastPathNode = node;
		nextPathNode = node;
		progressToNextNodePosition = 0;
		SetTerrainNode(node);
	}

	protected virtual void SetTerrainNode(NavData node)
	{
		terrainNode = node;
		if (null != node)
		{
			RecalcMoveSpeedForTerrain();
		}
	}

	/// <summary>
	/// Drops the conveyor onto node, standing; a conveyor under way finds a new path from there.
	/// </summary>
	public void RepositionToNode(NavData node)
	{
		SetTerrainAndOccupied(node);
		queuedPathNode = null;
		queuedMoveDir = MoveDir.None;
		MoveToCurrentPositionAndRotation();
		if (moveState != MoveState.Idle)
		{
			QueuePathRecalc();
		}
	}

	/// <summary>
	/// Drops the conveyor between previousNode and node, heading in dir at the given progress.
	/// </summary>
	public void RepositionToNodeProgress(NavData node, NavData previousNode, MoveDir dir, float progress)
	{
		TransitionToOccupiedNode(node);
		lastPathNode = previousNode;
		nextPathNode = node;
		moveDir = dir;
		progressToNextNodePosition = progress;
		SetTerrainNode(progress >= 0.5f ? node : previousNode);
		MoveToCurrentPositionAndRotation();
	}

	/// <summary>
	/// Terrain factor of moving over node: 10 on open ground, less (faster) on the paths this
	/// conveyor prefers. Walking speed is the base speed divided by a tenth of it, and path search
	/// costs are the same numbers.
	/// </summary>
	protected float SpeedFactorForNode(NavData node, MoveDir dir)
	{
		if (null == node)
		{
			return NavManager.nonPreferredTerrainCost;
		}
		NavData pathNode = node.isSubNode && null != node.parentNode ? node.parentNode : node;
		switch (pathNode.navPathType)
		{
			case NavPathType.FootPath:
			case NavPathType.Road:
				return Item.IsBoat(type) ? NavManager.nonPreferredTerrainCost : NavManager.preferredTerrainCost;
			default:
				return NavManager.nonPreferredTerrainCost;
		}
	}

	public int MovePenaltyForNode(NavData node, int dirInt)
	{
		return Mathf.RoundToInt(SpeedFactorForNode(node, (MoveDir)dirInt));
	}

	public int GuessPenaltyForNode(NavData node)
	{
		return Mathf.RoundToInt(SpeedFactorForNode(node, MoveDir.None));
	}
	#endregion

	#region Movement
	/// <summary>
	/// Marks the path for recalculation; the owner works it out on its next update.
	/// </summary>
	public void QueuePathRecalc()
	{
		bool wasIdle = moveState == MoveState.Idle;
		pathState = PathfindState.None;
		moveState = MoveState.PendingPath;
		if (wasIdle)
		{
			OnIdleStateChanged();
		}
	}

	public virtual void SetAsIdle()
	{
		bool wasIdle = moveState == MoveState.Idle;
		StopMovementAtEndOfPath();
		moveState = MoveState.Idle;
		pathState = PathfindState.None;
		pathIndex = 0;
		if (!wasIdle)
		{
			OnIdleStateChanged();
		}
	}

	/// <summary>
	/// Called when the conveyor becomes idle or stops being idle.
	/// </summary>
	protected virtual void OnIdleStateChanged()
	{
	}

	/// <summary>
	/// Called when the path links of a node next to this one changed.
	/// </summary>
	public virtual void OnNearbyNodeChanged()
	{
	}

	/// <summary>
	/// Called when the occupied node gained an alternate node.
	/// </summary>
	public virtual void TestRepositionToNewAltNode()
	{
	}

	/// <summary>
	/// Ends the movement standing on the occupied node.
	/// </summary>
	protected void StopMovementAtEndOfPath()
	{
		lastPathNode = occupiedNode;
		nextPathNode = occupiedNode;
		progressToNextNodePosition = 0;
		queuedPathNode = null;
		queuedMoveDir = MoveDir.None;
		if (null != occupiedNode)
		{
			SetTerrainNode(occupiedNode);
			MoveToCurrentPositionAndRotation();
		}
	}

	/// <summary>
	/// Holds still on the occupied node and looks at it again after half a second.
	/// </summary>
	protected void PauseAtOccupiedNode()
	{
		StopMovementAtEndOfPath();
		currentMoveSpeed = 0;
		recalcCooldown = 0.5f;
	}

	/// <summary>
	/// The step could not be taken: the conveyor stays on its node in failState. Except while
	/// waiting for the node to clear, the path is dropped so a new one is worked out.
	/// </summary>
	protected void OnAdvanceBlockFailed(MoveState failState)
	{
		progressToNextNodePosition = 0;
		lastPathNode = occupiedNode;
		moveState = failState;
		if (failState != MoveState.WaitingForOccupiedNodeToClear)
		{
			pathState = PathfindState.None;
		}
	}

	protected virtual void RecalcMoveSpeedForTerrain()
	{
	}

	/// <summary>
	/// Hook for movers whose speed reacts to the slope of a node they enter.
	/// </summary>
	protected virtual void ApplySlopeEffect(NavData slopeNode, float effectAmount)
	{
	}

	protected virtual void RecalcPathFromOccupied()
	{
		lastPathNode = occupiedNode;
		QueuePathRecalc();
	}

	/// <summary>
	/// Starts the step from the occupied node to nextPathNode, or ends the movement there.
	/// </summary>
	protected virtual void AdvancePathToNextSegment()
	{
		lastPathNode = occupiedNode;
		if (TestReachBehaviorTarget() || null == nextPathNode || nextPathNode == occupiedNode)
		{
			OnReachedTarget();
		}
		else
		{
			TryAdvancedOccupied(nextPathNode);
		}
	}

	protected virtual void TryAdvancedOccupied(NavData testNode)
	{
		if (testNode.isOccupied && testNode.occupyingAgent != this)
		{
			OnAdvanceBlockFailed(MoveState.WaitingForOccupiedNodeToClear);
			return;
		}
		if (!testNode.IsPotentiallyWalkable(type))
		{
			OnAdvanceBlockFailed(MoveState.TargetBlocked);
			return;
		}
		AdvanceOccupiedBlock(testNode);
	}

	/// <summary>
	/// Starts the step into testNode: claims it, turns to it and moves on; a hitched mover follows
	/// into the node left behind.
	/// </summary>
	protected virtual void AdvanceOccupiedBlock(NavData testNode)
	{
		NavData leftNode = occupiedNode;
		if (null == lastPathNode)
		{
			lastPathNode = occupiedNode;
		}
		nextPathNode = testNode;
		lastMoveDir = moveDir;
		if (null != lastPathNode)
		{
			MoveDir stepDir = testNode.MovingDirFrom(lastPathNode);
			if (stepDir != MoveDir.None)
			{
				moveDir = stepDir;
			}
		}
		queuedPathNode = null;
		queuedMoveDir = MoveDir.None;
		TransitionToOccupiedNode(testNode);
		progressToNextNodePosition = 0;
		moveState = MoveState.Moving;
		if (null != childMover && null != leftNode)
		{
			childMover.FollowParentInto(leftNode, this);
		}
	}

	/// <summary>
	/// Hook called on each step, before entering a node.
	/// </summary>
	protected virtual void CheckExploration(NavData testNode)
	{
	}

	protected virtual bool IsBehaviorTargetNode(NavData testNode)
	{
		return false;
	}

	protected virtual bool TestReachBehaviorTarget()
	{
		return false;
	}

	protected virtual void OnReachedTarget()
	{
		StopMovementAtEndOfPath();
		moveState = MoveState.ReachedTarget;
	}

	protected virtual void OnFullyArrivedAtOccupiedNode()
	{
		AdvancePathToNextSegment();
	}

	/// <summary>
	/// Advances the current step by the move speed; on arrival the conveyor stands on the node and
	/// decides what comes next (OnFullyArrivedAtOccupiedNode). A conveyor waiting for its next node
	/// to clear tries the step again; one waiting at a building looks again at its node.
	/// </summary>
	protected virtual void UpdateMove()
	{
		if (moveState == MoveState.WaitingForOccupiedNodeToClear)
		{
			if (null != nextPathNode && nextPathNode != occupiedNode)
			{
				TryAdvancedOccupied(nextPathNode);
			}
			return;
		}
		if (moveState == MoveState.WaitingForBuilding)
		{
			moveState = MoveState.Moving;
			OnFullyArrivedAtOccupiedNode();
			return;
		}
		if (moveState != MoveState.Moving || pathState != PathfindState.Valid || null == occupiedNode)
		{
			return;
		}
		if (null == lastPathNode || null == nextPathNode || lastPathNode == nextPathNode)
		{
			progressToNextNodePosition = 0;
			lastPathNode = occupiedNode;
			nextPathNode = occupiedNode;
			OnFullyArrivedAtOccupiedNode();
			return;
		}

		float stepLength = Mathf.Max(0.01f, (nextPathNode.worldVector - lastPathNode.worldVector).magnitude);
		float previousProgress = progressToNextNodePosition;
		progressToNextNodePosition += currentMoveSpeed * TimeManager.deltaGameTime / stepLength;
		if (previousProgress < 0.5f && progressToNextNodePosition >= 0.5f)
		{
			SetTerrainNode(nextPathNode);
		}
		bool hasArrived = progressToNextNodePosition >= 1f;
		if (hasArrived)
		{
			progressToNextNodePosition = 1f;
		}
		MoveToCurrentPositionAndRotation();
		if (null != childMover)
		{
			childMover.FollowParentProgress(this, hasArrived);
		}
		if (hasArrived)
		{
			progressToNextNodePosition = 0;
			lastPathNode = occupiedNode;
			nextPathNode = occupiedNode;
			OnFullyArrivedAtOccupiedNode();
		}
	}

	/// <summary>
	/// The point at the current progress between lastPathNode and nextPathNode, at the nav height
	/// of the step.
	/// </summary>
	protected virtual Vector3 PositionForCurrentProgress()
	{
		NavData from = (null != lastPathNode) ? lastPathNode : occupiedNode;
		NavData to = (null != nextPathNode) ? nextPathNode : occupiedNode;
		if (null == from || null == to)
		{
			return transform.position;
		}
		float progress = Mathf.Clamp01(progressToNextNodePosition);
		float x = Mathf.Lerp(from.worldVector.x, to.worldVector.x, progress);
		float z = Mathf.Lerp(from.worldVector.z, to.worldVector.z, progress);
		float y;
		bool isCompassStep = (int)moveDir >= 0 && (int)moveDir < 4;
		if (isCompassStep && !from.isSubNode && !to.isSubNode && !from.isAltNode && !to.isAltNode)
		{
			y = NavManager.NavHeightForProgress(from, to, progress, moveDir);
		}
		else
		{
			y = Mathf.Lerp(from.worldVector.y, to.worldVector.y, progress);
		}
		return new Vector3(x, y, z);
	}

	/// <summary>
	/// Faces the move direction; without a level one the rotation is kept.
	/// </summary>
	public virtual Quaternion RotationForCurrentProgress()
	{
		if ((int)moveDir >= 0 && (int)moveDir < 4)
		{
			return Quaternion.LookRotation(GridPos.VectorForBlockDir(moveDir));
		}
		return transform.rotation;
	}

	protected void MoveTo(Vector3 position, Quaternion rotation)
	{
		transform.position = position;
		transform.rotation = rotation;
	}

	public void MoveToCurrentPositionAndRotation()
	{
		MoveTo(PositionForCurrentProgress(), RotationForCurrentProgress());
	}
	#endregion
}
