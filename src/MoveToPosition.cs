/*
 * A one-shot command that walks the agent to a chosen navigation node and then sets it idle.
 * CreateMoveToPosition builds the instance, AssignTarget loads the node into moveTarget, and
 * GetData and LoadFromData save and restore that node as a grid position along with requireItem.
 * ShouldBeCurrent lets the behavior run only while a target is assigned and, when requireItem is
 * set, only while the inventory holds at least one item.
 */
using UnityEngine;

public class MoveToPosition : Behavior
{
    public bool requireItem;
    public TargetData moveTarget;

    public static MoveToPosition CreateMoveToPosition()
    {
        MoveToPosition newBehavior = ScriptableObject.CreateInstance<MoveToPosition>() as MoveToPosition;
        newBehavior.moveTarget = new TargetData();
        newBehavior.type = BehaviorType.MoveToPosition;
        newBehavior.category = BehaviorCategory.Command;
        newBehavior.isOneShot = true;
        newBehavior.title = "Move";
        newBehavior.OnCreated();
        return newBehavior;
    }

    public override BehaviorData GetData()
    {
        BehaviorData data = base.GetData();
        // With no node target, no position is written.
        if(moveTarget.nodeTarget != null)
        {
            data.AddProperty("targetNode", PositionData.Write(moveTarget.nodeTarget.position));
        }

        data.AddBool("requireItem", requireItem);
        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        
        NavData n = data.NodeForProperty("targetNode");
        AssignTarget(n);
        requireItem = data.BoolProperty("requireItem");
    }

    public override Sprite Icon()
    {
        return IconManager.Instance.move;
    }

    public override Vector3 TargetWorldVector()
    {
        // The navigation node set for pathing takes precedence over the base behavior's answer.
        if(targetNode != null)
        {
            return targetNode.position.WorldVector;
        }
        return base.TargetWorldVector();
    }

    public override TargetData CurrentTarget()
    {
        return moveTarget;
    }

    public void AssignTarget(NavData t)
    {
        moveTarget.LoadTarget(t);
    }

    public override bool ShouldBeCurrent()
    {
        if(!base.ShouldBeCurrent())
        {
            return false;
        }
        if(requireItem && itemAgent.inventory.totalItemCount == 0)
        {
            return false;
        }
        return TargetData.IsAssigned(moveTarget);
    }

    public override void OnRemovedFromCurrent()
    {
        base.OnRemovedFromCurrent();
        // Clearing the navigation fields here and on arrival leaves no node for pathing to keep
        // using.
        targetNode = null;
        navSearchCondition = null;
    }

    public override void OnReachedTarget()
    {
        targetNode = null;
        navSearchCondition = null;
        itemAgent.SetAsIdle();
        OnCompleted();
    }
}
