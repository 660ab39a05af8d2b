/*
 * Keeps a target supplied: AssessTarget picks the item types to bring (a specified item, otherwise
 * the target's priority requests), searches for the closest source of each type in turn, and
 * configures one sub-behavior for the first type that has a source. A source with an item source
 * or node target is harvested, while any other source is picked up from. The existing sub-behavior
 * is reused when its kind matches and destroyed otherwise, and when no type has a source the
 * behavior is invalidated with MissingTarget. The target is saved and loaded through
 * BehaviorData.targetData.
 */
using UnityEngine;
using System.Collections.Generic;

public class SupplyItem : CompoundBehavior
{
    public TargetData supplyTarget;

    /// <summary>
    /// Cleared and refilled on each AssessTarget; being a set, it drops duplicate requested types.
    /// </summary>
    private HashSet<ItemType> tempAssessItemSet;

    public static SupplyItem CreateSupplyItem()
    {
        SupplyItem item = ScriptableObject.CreateInstance<SupplyItem>();
        item.supplyTarget = new TargetData();
        item.type = BehaviorType.SupplyItem;
        item.category = BehaviorCategory.Command;
        item.title = "Supply";
        item.tempAssessItemSet = new HashSet<ItemType>();
        item.OnCreated();
        return item;
    }

    public override BehaviorData GetData()
    {
        BehaviorData data = base.GetData();
        if (TargetData.IsAssigned(supplyTarget))
        {
            data.targetData = supplyTarget.SerializedValue();
        }
        return data;
    }

    protected override void LoadFromData(BehaviorData data, ItemAgent agent)
    {
        base.LoadFromData(data, agent);
        supplyTarget.LoadTarget(data.targetData);
    }

    public override bool ShouldBeCurrent()
    {
        if (!base.ShouldBeCurrent()) { return false; }
        // A single-slot agent that already holds something stands down.
        if (itemAgent.slotInventory.itemSlotList.itemSlots.Count == 1 && itemAgent.inventory.Count() > 0)
        {
            return false;
        }
        return true;
    }

    public void ConfigureSupply(TargetData inTarget)
    {
        supplyTarget = TargetData.GetCopy(inTarget);
        Debug.Log($"Configuring supply of {supplyTarget}");
    }

    public override void AssessTarget()
    {
        if (null == supplyTarget)
        {
            Debug.LogWarning("null supply target on " + itemAgent);
            return;
        }

        tempAssessItemSet.Clear();

        if (supplyTarget.specifiedItem != ItemType.None)
        {
            tempAssessItemSet.Add(supplyTarget.specifiedItem);
        }
        else if (null == supplyTarget.behaviorTarget)
        {
            // With neither a specified item nor a behavior target the set stays empty, so the loop
            // is skipped and the behavior is invalidated.
            Debug.LogWarning("Null bheavior target on supplyTarget " + itemAgent.gameObject.name + ", can't calc itemsToAssess " + supplyTarget.ToString());
        }
        else
        {
            foreach (ItemType t in supplyTarget.behaviorTarget.PriorityItemsRequested())
            {
                tempAssessItemSet.Add(t);
            }
        }

        // HashSet enumeration order is not defined, so when several types have sources, which one
        // is chosen is not fixed.
        foreach (ItemType t in tempAssessItemSet)
        {
            NavData targetNavData = supplyTarget.TargetNavNode();
            if (targetNavData == null)
            {
                Debug.LogError("NULL TARGET NODE ON " + supplyTarget.behaviorTarget);
                continue;
            }
            GridPos originPos = targetNavData.position;
            // The search starts from the supply target's node, not from the agent.
            TargetData sourceTargetData = BuildingManager.ClosestTargetProviding(t, itemAgent, originPos, supplyTarget.behaviorTarget, true, false, Item.MaxResourceSearchDistance(t));
            if (sourceTargetData != null)
            {
                if (null != sourceTargetData.GetItemSource() || null != sourceTargetData.nodeTarget)
                {
                    if ((null != calculatedBehavior)
                        && (calculatedBehavior.type != BehaviorType.HarvestItem))
                    {
                        BehaviorDestroy(calculatedBehavior);
                        calculatedBehavior = null;
                    }
                    if (calculatedBehavior == null)
                    {
                        calculatedBehavior = HarvestItem.CreateHarvestItem();
                        calculatedBehavior.itemAgent = itemAgent;
                    }
                    HarvestItem harvestItem = (HarvestItem)calculatedBehavior;
                    harvestItem.ConfigureHarvest(t, sourceTargetData.TargetNavNode());
                    harvestItem.dropOffTarget = supplyTarget.behaviorTarget;
                }
                else
                {
                    if ((null != calculatedBehavior)
                        && (calculatedBehavior.type != BehaviorType.PickUpItem))
                    {
                        BehaviorDestroy(calculatedBehavior);
                        calculatedBehavior = null;
                    }

                    if (calculatedBehavior == null)
                    {
                        calculatedBehavior = PickUpItem.CreatePickUpItem();
                        calculatedBehavior.itemAgent = itemAgent;
                    }
                    PickUpItem pickUpItem = (PickUpItem)calculatedBehavior;
                    // Agents with several slots may load every assessed type at the source;
                    // single-slot agents load only t.
                    if (itemAgent.slotInventory.itemSlotList.itemSlots.Count > 1)
                    {
                        pickUpItem.LoadFromTarget(sourceTargetData, tempAssessItemSet);
                    }
                    else
                    {
                        pickUpItem.LoadFromTarget(sourceTargetData, t);
                    }
                    pickUpItem.dropOffTarget = supplyTarget.behaviorTarget;
                    NavData supplyNav = supplyTarget.TargetNavNode();
                    if (null != supplyNav)
                    {
                        pickUpItem.startPosition = supplyNav.position;
                    }
                }
                // The sub-behavior is assessed before FinalizeTarget, and the return ends the
                // search after the first type that has a source.
                calculatedBehavior.category = BehaviorCategory.SubBehavior;
                calculatedBehavior.AssessTarget();
                FinalizeTarget();
                return;
            }
        }

        // Reached only when no assessed type had a source; the sub-behavior is destroyed as well.
        Invalidate(InvalidBehaviorReason.MissingTarget);
        if (null != calculatedBehavior)
        {
            BehaviorDestroy(calculatedBehavior);
            calculatedBehavior = null;
        }
    }
}
