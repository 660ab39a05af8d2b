/*
 * A one-shot command that paths the agent toward a water source and completes as soon as it
 * arrives.
 */
using UnityEngine;

public class MoveToWaterSource : Behavior
{
    public static MoveToWaterSource CreateMoveToWaterSource()
    {
        MoveToWaterSource newWater = ScriptableObject.CreateInstance<MoveToWaterSource>() as MoveToWaterSource;
        newWater.type = BehaviorType.MoveToWaterSource;
        newWater.category = BehaviorCategory.Command;
        newWater.isOneShot = true;
        newWater.title = "Move to Water";
        newWater.isTargetReachedWhenAdjacent = true;
        newWater.OnCreated();
        return newWater;
    }

    public override Sprite Icon()
    {
        return IconManager.Instance.water;
    }

    public void AssignTarget(NavData t)
    {
        Debug.Log("Assign water move target " + t);
        targetNode = t;
        // The search condition from PathSearchCondition seeks water as a resource and applies this
        // agent's harvest and walkability filters.
        navSearchCondition = PathSearchCondition();
    }

    public override NavSearchCondition PathSearchCondition()
    {
        NavSearchCondition nsc = base.PathSearchCondition();
        nsc.seekResourceType = ItemType.Water;
        nsc.agentHarvestFilter = itemAgent.harvestableFilter;
        nsc.agentWalkabilityFilter = itemAgent.type;
        return nsc;
    }

    public override void OnReachedTarget()
    {
        // Nothing is collected here; arrival alone completes the command.
        OnCompleted();
    }
}
