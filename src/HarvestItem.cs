using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pick-up from natural resources: the chosen resource while it lasts, then the closest
/// harvestable one of the valid types around startPosition.
/// </summary>
public class HarvestItem : PickUpItem
{
	public static HarvestItem CreateHarvestItem()
	{
		HarvestItem h = ScriptableObject.CreateInstance<HarvestItem>();
		h.moveItemTarget = new TargetData();
		h.type = BehaviorType.HarvestItem;
		h.category = BehaviorCategory.Command;
		h.title = "Harvest";
		h.OnCreated();
		return h;
	}

	/// <summary>
	/// Harvests one item type, starting at the given resource node.
	/// </summary>
	public void ConfigureHarvest(ItemType itemType, NavData harvestNode)
	{
		validItemTypes = new List<ItemType>() { itemType };
		moveItemTarget.Load(TargetForNode(harvestNode));
		if (harvestNode != null)
		{
			startPosition = harvestNode.position;
		}
	}

	/// <summary>
	/// Harvests any of the types, choosing the resource when the behaviour runs.
	/// </summary>
	public void ConfigureHarvestFromUnspecified(HashSet<ItemType> itemTypes, GridPos searchOrigin)
	{
		validItemTypes = new List<ItemType>();
		validItemTypes.AddRange(itemTypes);
		moveItemTarget.Clear();
		startPosition = searchOrigin;
	}

	/// <summary>
	/// A resource held by an item source is targeted through the source, which has the inventory;
	/// a bare resource node (water) is targeted as a node.
	/// </summary>
	static TargetData TargetForNode(NavData node)
	{
		if (node == null)
		{
			return null;
		}
		if (node.parentBlock != null && null != node.parentBlock.itemSource)
		{
			return new TargetData((BehaviorTarget)node.parentBlock.itemSource);
		}
		return new TargetData(node);
	}

	/// <summary>
	/// The current target still holds a grown resource of a valid type.
	/// </summary>
	bool IsHarvestable(TargetData d)
	{
		if (!TargetData.IsAssigned(d))
		{
			return false;
		}
		NavData node = d.TargetNavNode();
		return node != null && node.resourceItem != ItemType.None && ShouldTransferItem(node.resourceItem);
	}

	/// <summary>
	/// With nothing harvestable in range the behaviour waits (a missing target) while some valid
	/// type can still come back, as water or as a crop on a planting structure, and gives up for
	/// good otherwise.
	/// </summary>
	protected override TargetData CalcTarget()
	{
		if (IsHarvestable(moveItemTarget))
		{
			return moveItemTarget;
		}

		NavData startNode = NavManager.Instance.GetData(startPosition);
		if (startNode == null)
		{
			startNode = itemAgent.occupiedNode;
		}

		if (startNode == null || validItemTypes == null)
		{
			return null;
		}

		bool canGrowBack = false;
		foreach (ItemType t in validItemTypes)
		{
			NavData resourceNode = BuildingManager.Instance.ClosestNaturalResource(itemAgent, t, startNode, Item.MaxResourceSearchDistance(t), false);
			if (resourceNode != null)
			{
				return TargetForNode(resourceNode);
			}
			if (t == ItemType.Water || Item.RequiredPlantStructure(t) != StructureType.None)
			{
				canGrowBack = true;
			}
		}

		if (!canGrowBack)
		{
			Invalidate(InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget);
		}
		return null;
	}
}
