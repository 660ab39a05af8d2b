/*
 * Sends a person to fetch one item type while their food is zero or less, using an already set
 * target that still stocks the item or else the nearest provider within that item's search
 * distance. When the transfer timer ends it removes one matching item from the target, notifies
 * the target's behavior owner and completes; if nothing matching is left it invalidates and waits
 * for an inventory change.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeekItem : MoveItem
{
    public Person person;

    public static SeekItem CreateSeekItem()
    {
        SeekItem item = ScriptableObject.CreateInstance<SeekItem>();
        item.type = BehaviorType.SeekItem;
        item.category = BehaviorCategory.None;
        item.title = "Seek Item";
        item.OnCreated();
        return item;
    }

    /// <summary>
    /// Must run before CalcTarget, which reads validItemTypes[0]; only this single type is kept.
    /// </summary>
    public void InitializeDefaults(Person person, ItemType itemType)
    {
        this.person = person;
        validItemTypes = new List<ItemType>() { itemType };
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        // The cast requires the agent being loaded to be a Person.
        person = (Person)agent;
    }

    public override bool ShouldBeCurrent()
    {
        if (!base.ShouldBeCurrent()) { return false; }
        if (person.food > 0)
        {
            return false;
        }
        return true;
    }

    protected override TargetData CalcTarget()
    {
        if (TargetData.IsAssigned(moveItemTarget))
        {
            // A target that no longer holds any valid type is cleared, and a fresh search follows.
            if (moveItemTarget.inventory.CountList(validItemTypes) == 0)
            {
                Debug.LogWarning("!!!! CALCULATED SEEKITEM TARGET HAS NONE OF SPECIFIED ITEM - CLEARING!");
                moveItemTarget.Clear();
            }
            else
            {
                return moveItemTarget;
            }
        }

        ItemType t1 = validItemTypes[0];
        return BuildingManager.ClosestTargetProviding(t1, itemAgent, itemAgent.occupiedNode.position, null, true, true, Item.MaxResourceSearchDistance(t1));
    }

    protected override void OnTransferTimerComplete()
    {
        ItemType t = moveItemTarget.inventory.AnyItemInList(validItemTypes);
        Debug.Log("On seek completeTransfer chose: " + t);
        if (t == ItemType.None)
        {
            Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
            itemAgent.moveState = MoveState.RecalculatingBehavior;
            // The owner is notified only once the target's inventory is completely empty.
            if (moveItemTarget.inventory.totalItemCount == 0)
            {
                if (null != moveItemTarget.behaviorTarget)
                {
                    moveItemTarget.behaviorTarget.OnInventoryChanged(InventoryChangeMode.Remove);
                }
            }
            return;
        }
        moveItemTarget.inventory.RemoveItem(t);
        if (null != moveItemTarget.behaviorTarget)
        {
            moveItemTarget.behaviorTarget.OnInventoryChanged(InventoryChangeMode.Remove);
        }
        OnCompleted();
        moveItemTarget.Clear();
    }
}
