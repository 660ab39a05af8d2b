using UnityEngine;

/// <summary>
/// An item travelling by itself along chutes and conveyor belts. It exists only to carry its
/// goods: once it is emptied it leaves the path.
/// </summary>
public class PhysicalItemMover : AutoMover
{
	/// <summary>
	/// Drops the source's goods of one type onto the path node targetNode as a new mover, entering
	/// it from sourceNode. The whole stack goes, as far as the mover holds it.
	/// </summary>
	public static PhysicalItemMover SpawnFromTarget(BehaviorTarget source, NavData sourceNode, NavData targetNode, ItemType item)
	{
		PhysicalItemMover mover = AgentManager.Instance.CreateConveyor(ItemType.PhysicalItemMover, targetNode) as PhysicalItemMover;
		if (null == mover)
		{
			return null;
		}
		Item.TryTransfer(item, 1, source.inventory.Count(item), source.inventory, mover.inventory);
		mover.InitializeFromOutput(sourceNode);
		source.OnInventoryChanged(InventoryChangeMode.Remove);
		mover.OnInventoryChanged(InventoryChangeMode.Add);
		return mover;
	}

	public ItemCount GetItemCount()
	{
		ItemType carried = inventory.AnyItem();
		return new ItemCount(carried, inventory.Count(carried));
	}

	/// <summary>
	/// On a conveyor belt the mover runs at the belt's speed.
	/// </summary>
	public override void RecalcSpeed()
	{
		Structure structure = (null != terrainNode) ? terrainNode.GetPathStructure() : null;
		if (null != structure && Structure.IsConveyorBelt(structure.type))
		{
			currentMoveSpeed = ((ConveyorBelt)structure).moveSpeed;
		}
	}

	/// <summary>
	/// Goods travel only along chutes and belts (or into a building, which TryAddNode handles first).
	/// </summary>
	public override bool IsCompatibleWithPotentialNextNode(NavData node)
	{
		return base.IsCompatibleWithPotentialNextNode(node) && NavData.IsNavigationCompatible(type, node.navPathType);
	}

	/// <summary>
	/// A waiting mover looks for its way on again (as RailCart does); belts and slopes set the
	/// speed before each level move.
	/// </summary>
	protected override void UpdateMove()
	{
		if (moveState == MoveState.PendingPath)
		{
			RecalcPathFromOccupied();
		}
		bool isLevelMove = (int)moveDir >= 0 && (int)moveDir < 4;
		if (moveState == MoveState.Moving && isLevelMove && null != terrainNode && null != nextPathNode)
		{
			UpdateSpeedFromSlope(TimeManager.deltaGameTime);
		}
		base.UpdateMove();
	}

	public override void ProcessInventoryChange(InventoryChangeMode changeMode)
	{
		base.ProcessInventoryChange(changeMode);
		if (!isBeingRemoved && inventory.totalItemCount == 0)
		{
			RemoveFromGame(true);
		}
	}
}
