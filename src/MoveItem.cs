using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for behaviours that move items between an agent and a target; subclasses decide direction
/// by overriding OnTransferTimerComplete.
/// </summary>
public class MoveItem : Behavior
{
    public List<ItemType> validItemTypes;

    public TargetData moveItemTarget;

    // Optional target to exclude (used for pickup behavior)
    public BehaviorTarget excludeTarget;

    // Timer for holding hand up starting progress
    [SerializeField]
    private float transferTimeElapsed;
    protected float transferTimeTarget;

    // valid item types, count is how many we need
    private List<ItemCount> itemTypesToTransfer;

    /// <summary>
    /// Only non-default state is written, so loading must treat each missing property as empty or
    /// zero.
    /// </summary>
    public override BehaviorData GetData()
    {
        BehaviorData data = base.GetData();
        if (validItemTypes != null && validItemTypes.Count > 0)
        {
            data.AddItemList("validItems", new List<ItemType>(validItemTypes));
        }

        if (TargetData.IsAssigned(moveItemTarget))
        {
            data.targetData = moveItemTarget.SerializedValue();
        }

        if (excludeTarget != null)
        {
            data.AddProperty("excludeTarget", excludeTarget.targetID.ToString());
        }
        // A zero elapsed time is skipped, so on load the timer restarts from zero in that case.
        if (transferTimeElapsed > 0)
        {
            data.AddProperty("transferTimeElapsed", transferTimeElapsed.ToString());
        }

        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);

        validItemTypes = data.ItemListForProperty("validItems");
        // The target is restored before the transfer duration is recomputed, and the duration
        // itself is never saved.
        moveItemTarget.LoadTarget(data.targetData);
        excludeTarget = data.BehaviorTargetForProperty("excludeTarget");

        transferTimeElapsed = data.FloatProperty("transferTimeElapsed");

        // The transfer duration is not saved, so it has to be rebuilt here or the timer would
        // compare against zero and fire at once.
        CalculateTransferDuration();
    }

    /// <summary>
    /// The base duration is half a second of game time, or a tenth of a second with fast workers;
    /// subclasses can override it.
    /// </summary>
    protected virtual void CalculateTransferDuration()
    {
        transferTimeTarget = 0.5f;
        if(DebugCommands.debugFastWorkers)
        {
            transferTimeTarget = 0.1f;
        }
    }

    public virtual bool HasTargetItem()
    {
        // Check current inventory for any of the valid item types.
        return itemAgent.inventory.HasItemInList(validItemTypes);
    }

    public override Sprite Icon()
    {
        if(validItemTypes == null)
        {
            return null;
        }

        // The first item type with a sprite supplies the icon.
        foreach(ItemType itemType in validItemTypes)
        {
            Sprite sprite = IconManager.SpriteForItem(itemType);
            if(sprite != null)
            {
                return sprite;
            }
        }

        return null;
    }

    /// <summary>
    /// An index past the list, or an absent list, counts as not held.
    /// </summary>
    public override bool IsIconFullAlpha(int index)
    {
        if(validItemTypes == null || validItemTypes.Count <= index)
        {
            return false;
        }

        return itemAgent.inventory.CountFilter(validItemTypes[index]) > 0;
    }

    /// <summary>
    /// This is called every frame at the target and fires the transfer once elapsed time reaches
    /// the target duration.
    /// </summary>
    private void AssessTransferTimer()
    {
        if(isInvalid)
        {
            return;
        }

        // no target no point in tracking floating hand cooldown
        if(!TargetData.IsAssigned(moveItemTarget))
        {
            // The timer resets so a later target starts a fresh wait.
            Invalidate(InvalidBehaviorReason.MissingTarget);
            transferTimeElapsed = 0;
            return;
        }

        if(transferTimeElapsed >= transferTimeTarget)
        {
            OnTransferTimerComplete();
        }
    }

    public override void ValidateCurrentTarget() {}

    public override void AssessTarget()
    {
        moveItemTarget.Load(CalcTarget());
        if(!TargetData.IsAssigned(moveItemTarget))
        {
            // An exhausted harvest reason is kept rather than overwritten, so the permanent
            // failure is not downgraded to a missing target.
            if(invalidReason != InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget)
            {
                Invalidate(InvalidBehaviorReason.MissingTarget);
            }
            return;
        }
        FinalizeTarget();
    }

    public override void FinalizeTarget()
    {
        // Ensure we have a valid target before assigning navigation properties
        if(!TargetData.IsAssigned(moveItemTarget))
        {
            Invalidate(InvalidBehaviorReason.MissingTarget);
            return;
        }

        // Navigation node, search condition, duration and adjacency are set before the move state,
        // because the path recalc and transforms read them.
        targetNode = TargetNavNode();
        navSearchCondition = PathSearchCondition();
        CalculateTransferDuration();
        CalcAdjacentTargeting();
        // Clearing the reason here marks the behaviour as valid again once a target is finalized.
        invalidReason = InvalidBehaviorReason.None;

        // If already at target
        if(itemAgent.occupiedNode == targetNode)
        {
            // Already standing on the node, so pathing is skipped and the at-target updates start
            // directly.
            itemAgent.pathState = PathfindState.Valid;
            itemAgent.moveState = MoveState.ReachedTarget;
        }
        else
        {
            itemAgent.QueuePathRecalc();
        }
        itemAgent.RecalculateTargetTransforms();
    }

    /// <summary>
    /// Decides whether reaching a neighbouring node counts as arrival; in the last branch it is set
    /// only for an unwalkable bare node, and otherwise left as it was.
    /// </summary>
    protected void CalcAdjacentTargeting()
    {
        // Special case for building as target (e.g. backpack)
        // If the target node itemSource is a spawn node on a building, then target it directly
        if(null != moveItemTarget.behaviorTarget && moveItemTarget.TargetNavNode() != null && moveItemTarget.TargetNavNode().GetObstructingBuilding() == moveItemTarget.behaviorTarget)
        {
            isTargetReachedWhenAdjacent = true;
        }
        // Target is a character or other physical item (e.g. backpack)
        else if(null != moveItemTarget.behaviorTarget)
        {
            isTargetReachedWhenAdjacent = moveItemTarget.behaviorTarget.isAdjacentTransferAllowed;
        }
        // Structures
        else if(null != moveItemTarget.structure)
        {
            // If structure is farm tile, pick up
            if(moveItemTarget.structure.type == StructureType.FarmTile)
            {
                // Farm tiles must be stood on, not reached from the side.
                isTargetReachedWhenAdjacent = false;
            }
            // Default case for structures is adjacent targeting
            else
            {
                isTargetReachedWhenAdjacent = true;
            }
        }
        // Just a node target (nowhere to drop off item, will just dump it on the ground)
        else if(moveItemTarget.nodeTarget != null && !moveItemTarget.nodeTarget.IsPotentiallyWalkable(itemAgent.type))
        {
            isTargetReachedWhenAdjacent = true;
        }
    }

    protected virtual TargetData CalcTarget()
    {
        return moveItemTarget;
    }

    public override TargetData CurrentTarget()
    {
        return moveItemTarget;
    }

    public override void OnTargetStateChanged(BehaviorTarget changedTarget)
    {
        // If the current name target, assess target. Otherwise check in parent if the name is for a building
        // that the pickup or dropoff target has changed state
        if(moveItemTarget != null && moveItemTarget.behaviorTarget == changedTarget)
        {
            AssessTarget();
        }
    }

    /// <summary>
    /// The item set is copied into a new list, so later changes to the caller's set are not seen.
    /// </summary>
    public void AssignTarget(TargetData genericTarget, BehaviorTarget excludeTarget, HashSet<ItemType> items)
    {
        this.excludeTarget = excludeTarget;
        moveItemTarget.Load(genericTarget);

        validItemTypes = new List<ItemType>();
        validItemTypes.AddRange(items);
    }

    public override void UpdateWhileAtTarget()
    {
        // Cooldown before picking up / dropping off / talking
        transferTimeElapsed += TimeManager.deltaGameTime;
        AssessTransferTimer();
    }

    public override void OnReachedTarget() {}

    protected virtual void OnTransferTimerComplete()
    {
    }

    /// <summary>
    /// Pick-up path order: path structures first, then water nodes, then inventories; anything else
    /// is a permanent inventory error.
    /// </summary>
    protected void TryPickUpFromCalculatedTarget()
    {
        // Move operations are often Move-X-To-Y. X is the class target, Y is the moveItemTarget.

        // If the move target is a structure...
        // 1. Determine its behavior target (inventory). Try to transfer. Do any items specified up to the max count.
        // 2. Change today's pickup structure. Clear the class structure movedTarget
        if(null != moveItemTarget.structure)
        {
            if(Structure.IsPhysicalItemPathStructure(moveItemTarget.structure.type))
            {
                PhysicalItemMover testItem = moveItemTarget.structure.PhysicalItemToCollect();
                if(null != testItem)
                {
                    ItemCount testCount = testItem.GetItemCount();
                    // Collection is all or nothing: the whole stack must fit in the agent,
                    // otherwise nothing happens and the timer keeps running.
                    if(itemAgent.inventory.IsCompatibleType(testCount.itemType) && itemAgent.inventory.HasSpaceForItem(testCount.itemType, testCount.count, SlotFilter.None))
                    {
                        TransferAllPossible(testItem, itemAgent);
                        return;
                    }
                }
            }
        }
        else
        {
            if(moveItemTarget.nodeTarget != null && moveItemTarget.nodeTarget.resourceItem == ItemType.Water)
            {
                // Water nodes give one unit per completed pick-up.
                itemAgent.inventory.AddItem(ItemType.Water, 1, SlotFilter.None);
                itemAgent.OnInventoryChanged(InventoryChangeMode.Add);
                OnCompleted();
                return;
            }
            if(null != moveItemTarget.behaviorTarget)
            {
                TryTransfer(moveItemTarget.behaviorTarget, itemAgent);
                return;
            }

            // An auto-chosen target is cleared so the next assessment can search again; a
            // player-specified one is kept.
            if(!moveItemTarget.isSpecified)
            {
                moveItemTarget.Clear();
            }

            Invalidate(InvalidBehaviorReason.PermanentInventoryError);
        }
    }

    protected void TryDropOffToCalculatedTarget()
    {
        // If the move target is a structure...
        // 1. Determine its behavior target (inventory). Try to transfer. Do any items specified up to the max count.
        // 2. Change today's pickup structure. Clear the class structure movedTarget
        if(null != moveItemTarget.structure)
        {
            if(Structure.IsPhysicalItemPathStructure(moveItemTarget.structure.type))
            {
                // An occupied path node blocks the drop; the method returns without invalidating,
                // so it retries on later frames while the timer stays past its target.
                if(moveItemTarget.nodeTarget.isOccupied)
                {
                    return;
                }
                Structure s = moveItemTarget.structure;
                ItemType dropItem = ItemType.None;
                if(s.type == StructureType.Chute)
                {
                    // Chutes only take items passing their path filter, so the choice may be None
                    // even when the agent holds items.
                    dropItem = itemAgent.inventory.AnyItem(s.PathFilter());
                }
                else if(s.type == StructureType.ConveyorBelt || s.type == StructureType.ConveyorBeltCloth || s.type == StructureType.ConveyorBeltMagic)
                {
                    // Conveyors are not filtered to enforce input-output by limiting distinct items.
                    dropItem = itemAgent.inventory.AnyItem();
                }
                if(ItemType.None == dropItem)
                {
                    Invalidate(InvalidBehaviorReason.ItemTransferFailed);
                    return;
                }

                // Spawning the moving item is what empties the agent, so completion follows right
                // after.
                PhysicalItemMover.SpawnFromTarget(itemAgent, itemAgent.occupiedNode, moveItemTarget.nodeTarget, dropItem);
                OnCompleted();
                return;
            }
            else
            {
                Debug.LogError("TRIED TRANSFERRING TO INVALID STRUCTURE");
                return;
            }
        }
        else
        {
            if(null != moveItemTarget.behaviorTarget)
            {
                TryTransfer(itemAgent, moveItemTarget.behaviorTarget);
                return;
            }
        }

        Invalidate(InvalidBehaviorReason.MissingTarget);
    }

    protected void TransferAllPossible(BehaviorTarget fromTarget, BehaviorTarget toTarget)
    {
        InventoryTransferResult transferResults = fromTarget.inventory.TransferAllPossible(toTarget.inventory, toTarget.ItemsAccepted());
        if(transferResults.resultCode == ItemTransferResult.Success)
        {
            fromTarget.OnInventoryChanged(InventoryChangeMode.Remove);
            toTarget.OnInventoryChanged(InventoryChangeMode.Add);
            OnCompleted();
            return;
        }
        OnTransferFailed(transferResults);
    }

    /// <summary>
    /// Order matters: a missing source is checked before building rules, and building targets are
    /// decided by whether they could ever accept the agent's items rather than by the result code.
    /// </summary>
    protected virtual void OnTransferFailed(InventoryTransferResult result)
    {
        if(result.resultCode == ItemTransferResult.InsufficientSourceItem)
        {
            Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
        }
        else if(moveItemTarget.behaviorTarget is Building b)
        {
            if(!b.PotentiallyAcceptsAnyItemFromInventory(itemAgent.inventory))
            {
                // The agent can never deliver here, so it is asked to discard items the building
                // doesn't accept before failing permanently.
                itemAgent.TestInsertDiscard(b.ItemsAccepted());
                Invalidate(InvalidBehaviorReason.PermanentInventoryError);
            }
            else
            {
                Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
            }
        }
        else if(result.resultCode == ItemTransferResult.NotEnoughSpace)
        {
            Invalidate(InvalidBehaviorReason.WaitForInventoryChange);
        } else if(result.resultCode == ItemTransferResult.IncompatibleType || result.resultCode == ItemTransferResult.NoItemSpecified)
        {
            Invalidate(InvalidBehaviorReason.PermanentInventoryError);
        } else if(result.resultCode == ItemTransferResult.Partial)
        {
            // A partial result leaves the behaviour valid and incomplete, so no invalidation
            // happens.
            Debug.Log("Partial");
        } else
        {
            Invalidate(InvalidBehaviorReason.ItemTransferFailed);
        }
    }

    public override void OnCompleted()
    {
        transferTimeElapsed = 0;
        base.OnCompleted();
    }

    /// <summary>
    /// An empty or absent list means every item type qualifies.
    /// </summary>
    protected virtual bool ShouldTransferItem(ItemType testItem)
    {
        if(validItemTypes != null && validItemTypes.Count > 0)
        {
            foreach(ItemType moveType in validItemTypes)
            {
                if(Item.MatchesFilterCache(testItem, moveType))
                {
                    return true;
                }
            }
            return false;
        }
        return true;
    }

    // Move items of the specified type from one inventory to another.
    protected void TryTransfer(BehaviorTarget fromTarget, BehaviorTarget toTarget)
    {
        if(itemTypesToTransfer == null)
        {
            itemTypesToTransfer = new List<ItemCount>();
        }
        else
        {
            itemTypesToTransfer.Clear();
        }
        // If the source inventory is organized by capacity slots, start by finding the unique item types
        if(fromTarget.inventory is SlotInventory slotInventory)
        {
            foreach(ItemType itemType in slotInventory.UniqueDesignatedOrAvailableTypes())
            {
                if(ShouldTransferItem(itemType))
                {
                    // This records the amount already in the destination; the loop below moves
                    // whole slot counts rather than using it.
                    int quantity = toTarget.inventory.Count(itemType);
                    itemTypesToTransfer.Add(new ItemCount(itemType, quantity));
                }
            }
        } else if(fromTarget.inventory is SingleItemInventory singleItemInventory)
        {
            ItemType singleItem = singleItemInventory.UniqueDesignatedOrAvailableType();
            if(ShouldTransferItem(singleItem))
            {
                int quantity = toTarget.inventory.Count(singleItem);
                itemTypesToTransfer.Add(new ItemCount(singleItem, quantity));
            }
        }

        if(itemTypesToTransfer.Count == 0)
        {
            OnTransferFailed(new InventoryTransferResult(0, 0, ItemTransferResult.InsufficientSourceItem));
            return;
        }

        // Sorting relies on ItemCount's own ordering, so the transfer order follows whatever
        // comparison that type defines.
        itemTypesToTransfer.Sort();

        // Now that we have type and quantity of each needed item, we can transfer.
        bool itemFoundToTransfer;
        int totalNumberOfItemTypesTransferAttempted = 0;
        int transferredItemCount = 0;
        // Go through all the needed items per type, and attempt to transfer any that we find
        do
        {
            itemFoundToTransfer = false;
            foreach(ItemCount needed in itemTypesToTransfer)
            {
                // Find slot that needed item is in and transfer as much as remains needed
                ItemSlot slot = fromTarget.inventory.PreferredSlotToTransferFrom(needed.itemType);
                if(slot != null)
                {
                    totalNumberOfItemTypesTransferAttempted++;
                    // The full slot count is offered and the destination reports how many it took.
                    int actualTransferred = toTarget.inventory.TryDepositIntoPreferredSlot(needed.itemType, slot.itemCount);
                    if(actualTransferred > 0)
                    {
                        // Actual quantity may differ from requested if the dest doesn't have room.
                        // Now that we've added it to the new inventory, we can remove it.
                        slot.RemoveItems(actualTransferred);
                        itemFoundToTransfer = true;
                        transferredItemCount += actualTransferred;
                    }
                }
            }
        } while(itemFoundToTransfer);

        if(transferredItemCount > 0)
        {
            // Metadata is rebuilt once after all moves rather than per slot.
            fromTarget.inventory.CalcItemListMetadata();
            toTarget.inventory.CalcItemListMetadata();
            fromTarget.OnInventoryChanged(InventoryChangeMode.Remove);
            toTarget.OnInventoryChanged(InventoryChangeMode.Add);
            OnCompleted();
        } else
        {
            // Transfer failed. We could not transfer any item. Specify reason.
            if(totalNumberOfItemTypesTransferAttempted > 0)
            {
                OnTransferFailed(new InventoryTransferResult(totalNumberOfItemTypesTransferAttempted, transferredItemCount, ItemTransferResult.NotEnoughSpace));
            } else
            {
                OnTransferFailed(new InventoryTransferResult(totalNumberOfItemTypesTransferAttempted, transferredItemCount, ItemTransferResult.InsufficientSourceItem));
            }
        }
    }

    /// <summary>
    /// Only a node-based target matching the old node is redirected; the structure is replaced only
    /// when the new node carries one.
    /// </summary>
    public override void ReplaceTargetNode(NavData oldNode, NavData newNode)
    {
        if(oldNode != null && newNode != null && moveItemTarget != null && moveItemTarget.nodeTarget == oldNode)
        {
            moveItemTarget.nodeTarget = newNode;
            
            // If the newNode has a path structure, update the structure to it
            if(newNode.cachedPathStructure != null)
            {
                moveItemTarget.structure = newNode.cachedPathStructure;
            }
            
            // Only the active behaviour refinalizes, since that rewrites the agent's pathing.
            if(this == itemAgent.currentBehavior)
            {
                FinalizeTarget();
            }
        }
    }

    public override string DebugText()
    {
        return Item.PrintedItemList(validItemTypes);
    }
}
