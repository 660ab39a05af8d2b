using UnityEngine;

/// <summary>
/// A MoveItem that takes items out of the agent: into the chosen target, or, without one, into the
/// closest target accepting them, searched from startPosition. A planting structure takes seeds by
/// having them planted.
/// </summary>
public class DropOffItem : MoveItem
{
	/// <summary>
	/// Where the search for a drop-off starts (the harvest site, so drop-offs near it are
	/// preferred); zero means the agent's own node.
	/// </summary>
	public Vector3 startPosition;

	/// <summary>
	/// A house drop-off with no fixed position: the target is searched again on each assessment.
	/// </summary>
	public bool isFlexibleHouseDropoff;

	public static DropOffItem CreateDropOffItem()
	{
		DropOffItem d = ScriptableObject.CreateInstance<DropOffItem>();
		d.type = BehaviorType.DropOffItem;
		d.category = BehaviorCategory.Command;
		d.title = "Drop Off";
		d.OnCreated();
		return d;
	}

	// Every drop-off has a target to fill, including the subclasses whose Create methods don't make one.
	void Awake()
	{
		if (moveItemTarget == null)
		{
			moveItemTarget = new TargetData();
		}
	}

	public override BehaviorData GetData()
	{
		BehaviorData data = base.GetData();
		data.AddProperty("startPosition", PositionData.Write(startPosition));
		if (isFlexibleHouseDropoff)
		{
			data.AddBool("isFlexibleHouseDropoff", true);
		}
		return data;
	}

	protected override void LoadFromData(BehaviorData data, ItemAgent agent)
	{
		base.LoadFromData(data, agent);
		startPosition = data.VectorForProperty("startPosition");
		isFlexibleHouseDropoff = data.BoolProperty("isFlexibleHouseDropoff");
	}

	/// <summary>
	/// Only current while the agent carries something to drop off.
	/// </summary>
	public override bool ShouldBeCurrent()
	{
		if (!base.ShouldBeCurrent())
		{
			return false;
		}
		return ItemToDropOff() != ItemType.None;
	}

	/// <summary>
	/// A held item of the valid types (any held item when none are listed), or None.
	/// </summary>
	protected ItemType ItemToDropOff()
	{
		if (validItemTypes == null || validItemTypes.Count == 0)
		{
			return itemAgent.inventory.AnyItem();
		}
		return itemAgent.inventory.AnyItemInList(validItemTypes);
	}

	protected override TargetData CalcTarget()
	{
		if (TargetData.IsAssigned(moveItemTarget) && !isFlexibleHouseDropoff)
		{
			return moveItemTarget;
		}

		ItemType item = ItemToDropOff();
		if (item == ItemType.None)
		{
			return null;
		}

		NavData origin = null;
		if (startPosition != Vector3.zero)
		{
			origin = NavManager.Instance.GetDataNearby(startPosition);
		}
		if (origin == null)
		{
			origin = itemAgent.occupiedNode;
		}
		return BuildingManager.ClosestTargetAccepting(item, origin, itemAgent.type, excludeTarget, true);
	}

	protected override void OnTransferTimerComplete()
	{
		ItemType seed = SeedForPlantTarget();
		if (seed != ItemType.None)
		{
			TryPlantAtTarget(seed);
			return;
		}
		TryDropOffToCalculatedTarget();
	}

	/// <summary>
	/// The held seed that the target's structure grows (the specified item first); None when the
	/// target is no planting structure.
	/// </summary>
	ItemType SeedForPlantTarget()
	{
		Structure s = moveItemTarget.structure;
		if (null == s || null != moveItemTarget.behaviorTarget || Structure.IsPhysicalItemPathStructure(s.type))
		{
			return ItemType.None;
		}
		ItemType specified = moveItemTarget.specifiedItem;
		if (specified != ItemType.None && itemAgent.inventory.Count(specified) > 0 && Structure.SeedAcceptingStructure(specified) == s.type)
		{
			return specified;
		}
		if (validItemTypes != null)
		{
			foreach (ItemType t in validItemTypes)
			{
				ItemType held = itemAgent.inventory.AnyItem(t);
				if (held != ItemType.None && Structure.SeedAcceptingStructure(held) == s.type)
				{
					return held;
				}
			}
		}
		return ItemType.None;
	}

	/// <summary>
	/// One seed leaves the agent and its crop starts growing on the target tile, as the farming
	/// tool plants it. A tile that was planted meanwhile fails the transfer.
	/// </summary>
	void TryPlantAtTarget(ItemType seed)
	{
		NavData node = moveItemTarget.nodeTarget;
		ItemType planted = Item.ItemHarvestedFromSeed(seed);
		if (node == null || planted == ItemType.None)
		{
			Invalidate(InvalidBehaviorReason.PermanentInventoryError);
			return;
		}
		Block b = node.parentBlock;
		if (b != null && null != b.itemSource)
		{
			Invalidate(InvalidBehaviorReason.ItemTransferFailed);
			return;
		}

		itemAgent.inventory.RemoveItem(seed);
		itemAgent.OnInventoryChanged(InventoryChangeMode.Remove);

		GridPos p = node.position;
		BlockManager.Instance.CreateUngrownItemSource(planted, p);
		BlockManager.Instance.TryQueueMetadata(p);
		BuildingManager.Instance.AddLinkableBuildingsToMetadataQueue(planted, p);
		BlockManager.Instance.ProcessMetadataQueue();
		OnCompleted();
	}
}
