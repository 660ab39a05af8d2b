using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drop-off that plants seeds on farm tiles, continuing from where it last planted.
/// </summary>
public class PlantItem : DropOffItem
{
    // location of last successful plant, used as starting position to find next plant location
    Vector3 lastPlantPosition;
    
    public static PlantItem CreatePlantItem()
    {
        PlantItem newPlant = ScriptableObject.CreateInstance<PlantItem>() as PlantItem;
        newPlant.type = BehaviorType.PlantItem;
        newPlant.category = BehaviorCategory.Command;
        newPlant.title = "PlantItem";
        newPlant.OnCreated();

        return newPlant;
    }

    public override BehaviorData GetData()
    {
        BehaviorData data = base.GetData();
        data.AddProperty("lastPlantPosition", PositionData.Write(lastPlantPosition));
        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        lastPlantPosition = data.VectorForProperty("lastPlantPosition");
    }

    public void ConfigurePlant(HashSet<ItemType> seedTypes, Vector3 initialPlantPosition)
    {
        validItemTypes = new List<ItemType>();
        validItemTypes.AddRange(seedTypes);
        lastPlantPosition = initialPlantPosition;
        // The title uses the behaviour type, not the seed type.
        title = "Plant " + type;
    }

    private ItemType ItemToPlant()
    {
        if(validItemTypes.Count < 1)
        {
            Debug.LogError("Plant behavior but no seed specified");
            return ItemType.None;
        }
        // This returns any listed seed the agent holds, so the planted type can vary between
        // calls.
        return itemAgent.inventory.AnyItemInList(validItemTypes);
    }

    private bool IsTargetAssignedAndValid(TargetData d)
    {
        // If already specified, don't bother finding another
        if(!TargetData.IsAssigned(d))
        {
            return false;
        }

        if(d.nodeTarget == null)
        {
            Debug.LogError("No node target for plant item");
            return false;
        }

        // A tile whose block already has an item source counts as planted, so it is no longer a
        // valid target.
        Block b = d.nodeTarget.parentBlock;
        return b == null || null == b.itemSource;
    }

    protected override TargetData CalcTarget()
    {
        // In theory, we are tending to the farm as we plant, so start our search from we last planted
        // rather than from our current position.
        startPosition = lastPlantPosition;

        if(IsTargetAssignedAndValid(moveItemTarget))
        {
            return moveItemTarget;
        }

        // Select the best target for this particular agent
        TargetData bestFarmTile = BuildingManager.ClosestPlantTargetNode(itemAgent, ItemToPlant(), itemAgent.occupiedNode, 20, false);
        return bestFarmTile;
    }

    public override void TryAlternateTarget()
    {
        moveItemTarget.Clear();
        moveItemTarget.Load(BuildingManager.ClosestPlantTargetNode(itemAgent, ItemToPlant(), itemAgent.occupiedNode, 20, true));
        // Load was given the search result, so this check tests whether a tile was found.
        if(TargetData.IsAssigned(moveItemTarget))
        {
            OnFoundAlternateTarget();
        }
        else
        {
            OnAlternateTargetFailed();
        }
    }

    public override void OnReachedTarget()
    {
        // Just to be safe
        if(moveItemTarget.nodeTarget == null)
        {
            Debug.LogWarning("!!! null node target on " + itemAgent);
            return;
        }

        Block b = moveItemTarget.nodeTarget.parentBlock;
        // Another worker may have planted here first; the behaviour invalidates and asks the agent
        // to reassess.
        if(b != null && null != b.itemSource)
        {
            Invalidate(InvalidBehaviorReason.ItemTransferFailed);
            itemAgent.moveState = MoveState.PendingAssess;
        }
    }

    public override void OnCompleted()
    {
        // A one-shot plant idles the worker and skips base completion and the position update.
        if(isOneShot)
        {
            Debug.Log("Idling worker after one-shot plant");
            itemAgent.SetAsIdle();
            return;
        }
        // The current position is recorded as the search origin for the next planting.
        lastPlantPosition = itemAgent.transform.position;
        base.OnCompleted();
    }
}
