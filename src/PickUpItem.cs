/*
 * Collects items into the agent's inventory as a MoveItem. A target is either loaded through
 * LoadFromTarget or, when none is specified, found by CalcTarget as the closest building providing
 * a desired type. When the inherited transfer timer completes, TryPickUpFromCalculatedTarget runs,
 * and ShouldTransferItem narrows the transferred types to those the target offers. The behavior is
 * current only while the agent has room for at least one valid type, and a state change on the
 * drop-off target reassesses the pickup.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickUpItem : MoveItem
{
    public GridPos startPosition;
    public BehaviorTarget dropOffTarget;
    // Set true for Start times when we know in advance we want to fully collect
    public bool completeWhenFull;

    public static PickUpItem CreatePickUpItem()
    {
        PickUpItem newItem = ScriptableObject.CreateInstance<PickUpItem>() as PickUpItem;
        newItem.moveItemTarget = new TargetData();
        newItem.type = BehaviorType.PickUpItem;
        newItem.category = BehaviorCategory.Command;
        newItem.title = "Pick Up";
        newItem.OnCreated();

        return newItem;
    }

    public override BehaviorData GetData()
    {
        BehaviorData data = base.GetData();
        // The start position is always saved because CalcTarget uses it as the origin of its
        // search.
        data.AddProperty("startPosition", PositionData.Write(startPosition));
        if(null != dropOffTarget)
        {
            data.AddProperty("dropOffTarget", dropOffTarget.targetID.ToString());
        }
        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);

        startPosition = data.PosForProperty("startPosition");
        dropOffTarget = data.BehaviorTargetForProperty("dropOffTarget");
    }

    public void AssignDropoff(TargetData dropOffObject)
    {
        // Only the behaviorTarget is kept, so a target that is just a node or structure leaves
        // dropOffTarget null.
        dropOffTarget = dropOffObject.behaviorTarget;
    }

     public void LoadFromTarget(TargetData cursorTarget, ItemType validItem)
    {
        moveItemTarget.Load(cursorTarget);

        validItemTypes = new List<ItemType>();
        validItemTypes.Add(validItem);
        PerformAdditionalLoadConfiguration();
    }

    public void LoadFromTarget(TargetData cursorTarget, HashSet<ItemType> validItems)
    {
        moveItemTarget.Load(cursorTarget);

        validItemTypes = new List<ItemType>();
        validItemTypes.AddRange(validItems);
        PerformAdditionalLoadConfiguration();
    }

    public override bool ShouldBeCurrent()
    {
        if(!base.ShouldBeCurrent())
        {
            return false;
        }

        // When validItemTypes is empty, any remaining capacity in the inventory is enough.
        return HasSpaceForAnyValidItem();
    }

    private bool HasAnyValidItem()
    {
        if(validItemTypes == null || validItemTypes.Count == 0)
        {
            return itemAgent.inventory.totalItemCount > 0;
        }

        for (int i = 0; i < validItemTypes.Count; i++)
        {
            if(itemAgent.inventory.Count(validItemTypes[i]) > 0)
            {
                return true;
            }
        }
        return false;
    }

    protected bool HasSpaceForAnyValidItem()
    {
        if(validItemTypes == null || validItemTypes.Count == 0)
        {
            return itemAgent.inventory.HasAnyRemainingCapacity();
        }
        
        for (int i = 0; i < validItemTypes.Count; i++)
        {
            if(itemAgent.inventory.HasSpaceForSingleItem(validItemTypes[i], SlotFilter.None))
            {
                return true;
            }
        }
        return false;
    }

    protected override TargetData CalcTarget()
    {
        // If we've already set a pickup target, use it.
        if(null != moveItemTarget && moveItemTarget.isSpecified)
        {
            return moveItemTarget;
        }

        // Otherwise, select the closest pickup target.
        HashSet<ItemType> desiredItems = new HashSet<ItemType>();

        // List of item types we want to move is determined by target 
        if(null != dropOffTarget)
        {
            // With a drop-off target, the desired set is built from validItemTypes together with
            // the items that target accepts.
            Item.LoadMergedIntoList(validItemTypes, dropOffTarget.ItemsAccepted(), desiredItems);
        }
        else
        {
            desiredItems.UnionWith(validItemTypes);
        }

        // HashSet iteration order is not defined, so the result is the closest provider of
        // whichever desired type first yields one, not necessarily the closest overall.
        foreach(ItemType item in desiredItems)
        {
            TargetData closest = BuildingManager.ClosestTargetProviding(item, itemAgent, startPosition, dropOffTarget, false, false, Item.MaxResourceSearchDistance(item));
            if(null != closest)
            {
                return closest;
            }
        }

        // A null result leaves moveItemTarget unassigned, and AssessTarget then invalidates the
        // behavior as missing its target.
        return null;   
    }

    protected virtual bool IsItemTypeValid(ItemType testItem)
    {
        return dropOffTarget.inventory.RemainingItemCapacity(testItem, SlotFilter.ExcludeOutput) > 0;
    }

    public override bool IsTemporarilyInvalid()
    {
        return false;
    }

    protected override void OnTransferTimerComplete()
    {
        TryPickUpFromCalculatedTarget();
    }

    public override void OnTargetStateChanged(BehaviorTarget changedTarget)
    {
        if(dropOffTarget == changedTarget)
        {
            // A change on the drop-off target can alter what it accepts, so the pickup target is
            // recalculated.
            AssessTarget();
            return;
        }
        base.OnTargetStateChanged(changedTarget);
    }

    protected override bool ShouldTransferItem(ItemType testItem)
    {
        if(!base.ShouldTransferItem(testItem))
        {
            return false;
        }

        // For example, if the target offers only wood, stone is rejected even when validItemTypes
        // includes it.
        HashSet<ItemType> itemsToPickUp = moveItemTarget.ItemsAvailableForPickup();

        // if item list not specified, do anything
        if(null == itemsToPickUp || itemsToPickUp.Count <= 0)
        {
            // An empty or null offer set allows every type that passed the base filter.
            return true;
        }

        return Item.MatchesFilterSet(testItem, itemsToPickUp);
    }
}
