/*
 * Requirements gate Behavior.ShouldBeCurrent, and the base requirement is never met and saves
 * empty data. The plantable requirement treats its parent as a MoveItem and is met as soon as any
 * valid item type has a plant target near the agent's occupied node.
 */
using System.Collections.Generic;
using UnityEngine;

public class BehaviorRequirement
{
    public Behavior parentBehavior;
    public BehaviorReqType type;
    public virtual bool IsMet()
    {
        return false;
    }

    public virtual RequirementData GetData()
    {
        return new RequirementData();
    }

    protected virtual void LoadFromData(RequirementData data)
    {

    }
}

public class BehaviorRequirementPlantable : BehaviorRequirement
{
    public BehaviorRequirementPlantable(HashSet<ItemType> seedTypes)
    {
        type = BehaviorReqType.PlantableTile;
    }

    public override bool IsMet()
    {
		// This cast throws if the parent behavior is not a MoveItem.
		MoveItem move = (MoveItem)parentBehavior;

        foreach (ItemType t in move.validItemTypes)
        {
			TargetData closestTarget = BuildingManager.ClosestPlantTargetNode(parentBehavior.itemAgent, t, parentBehavior.itemAgent.occupiedNode, 20, false);
			if (closestTarget != null)
			{
				return true;
			}
        }

        // No target was found for any valid item type.
        return false;
    }
}
