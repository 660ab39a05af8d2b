/*
 * Wraps an inner calculatedBehavior and forwards targeting, state-change, update, removal and
 * validation calls to it, copying its invalid reason back onto the wrapper. Saving nests the inner
 * behavior's data as subBehavior, and loading rebuilds it from that data. The forwarding methods
 * tolerate a null inner behavior by doing nothing or returning false or null.
 */
using UnityEngine;

public class CompoundBehavior : Behavior
{
	public Behavior calculatedBehavior;

	public override BehaviorData GetData()
	{
		BehaviorData d = base.GetData();
		if (null != calculatedBehavior)
		{
			d.subBehavior = calculatedBehavior.GetData();
		}
		return d;
	}

	protected override void LoadFromData(BehaviorData data, ItemAgent agent)
	{
		base.LoadFromData(data, agent);
		if (data.subBehavior != null)
		{
			calculatedBehavior = data.subBehavior.NewComponentFromData(agent);
		}
	}

	/// <summary>
	/// The inner behavior is finalized first. When it stays valid, its target node, search
	/// condition and adjacency flag become the wrapper's own before the agent recalculates its
	/// path, so pathing follows the inner result.
	/// </summary>
	public override void FinalizeTarget()
	{
		if (null == calculatedBehavior)
        {
			Debug.LogWarning("null calculated behavior on " + itemAgent);
			return;
        }
		calculatedBehavior.FinalizeTarget();
		if (calculatedBehavior.isInvalid)
		{
			Invalidate(calculatedBehavior.invalidReason);
			return;
		}
		// The wrapper's invalid state is cleared once the inner behavior has been finalized with a valid target.
		invalidReason = InvalidBehaviorReason.None;
		targetNode = calculatedBehavior.targetNode;
		navSearchCondition = calculatedBehavior.navSearchCondition;
		isTargetReachedWhenAdjacent = calculatedBehavior.isTargetReachedWhenAdjacent;
		itemAgent.QueuePathRecalc();
		itemAgent.RecalculateTargetTransforms();
	}

	public override TargetData CurrentTarget()
    {
		if (null == calculatedBehavior)
        {
			Debug.LogWarning("! null calculated behavior! on "+itemAgent);
			return null;
        }
		return calculatedBehavior.CurrentTarget();
    }

	public override void OnTargetStateChanged(BehaviorTarget changedTarget)
    {
        if (null != calculatedBehavior)
        {
			calculatedBehavior.OnTargetStateChanged(changedTarget);
        }
    }

	public override void UpdateWhileAtTarget()
    {
		if (null != calculatedBehavior)
		{
			calculatedBehavior.UpdateWhileAtTarget();
			// An invalid state after an update propagates to the wrapper, which requeues the agent
			// when the wrapper is its current behavior.
			if (calculatedBehavior.isInvalid)
            {
				Invalidate(calculatedBehavior.invalidReason);
            }
		}
	}

	public override void OnTargetRemoved(WorldEntity target)
	{
		if (null != calculatedBehavior)
		{
			calculatedBehavior.OnTargetRemoved(target);
		}
	}

	public override void ValidateCurrentTarget()
	{
		if (null != calculatedBehavior)
		{
			calculatedBehavior.ValidateCurrentTarget();
		}
	}

	public override bool IsTargeting(WorldEntity testTarget)
    {
        if (null != calculatedBehavior)
        {
			return calculatedBehavior.IsTargeting(testTarget);
        }
		return false;
    }

	public override bool IsTargetingNode(NavData testTarget)
	{
		if (null != calculatedBehavior)
		{
			return calculatedBehavior.IsTargetingNode(testTarget);
		}
		return false;
	}

	/// <summary>
	/// The inner behavior is destroyed and cleared before the base removal, which may destroy the
	/// wrapper itself.
	/// </summary>
	public override void RemoveFromAgent()
    {
		if (null != calculatedBehavior)
        {
			Behavior.BehaviorDestroy(calculatedBehavior);
			calculatedBehavior = null;
        }
        base.RemoveFromAgent();
    }
}
