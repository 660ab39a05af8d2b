using UnityEngine;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// Base class for an agent's goals: choosing a target, finding a path, and invalidating itself.
/// </summary>
[System.Serializable]
public class Behavior : ScriptableObject
{
	public BehaviorType type;

	public BehaviorCategory category;

	[System.NonSerialized]
	public ItemAgent itemAgent;

	public InvalidBehaviorReason invalidReason;

	public string title;

	public string status;

	public bool isOneShot;

	public bool requireUnobstructedPath;

	public NavData targetNode;

	public NavSearchCondition navSearchCondition;

	public bool isTargetReachedWhenAdjacent;

	public bool debug;

	public List<BehaviorRequirement> requirements;

	protected void OnCreated()
	{
		
	}

    public virtual Sprite Icon()
    {
		return null;
    }

	public virtual bool IsIconFullAlpha(int index)
    {
		return true;
    }

	// ***************

	public bool isInvalid
	{
		get
		{
			return invalidReason != InvalidBehaviorReason.None;
		}
	}
	/// <summary>
	/// Invalidating the current behavior starts a recalculation after 0.1 s and moves the command
	/// index on.
	/// </summary>
	protected void Invalidate(InvalidBehaviorReason reason)
	{
		invalidReason = reason;

		if (this == itemAgent.currentBehavior)
		{
			itemAgent.QueueBehaviorRecalc(0.1f);
			itemAgent.commandBehaviorIndex++;
		}
	}

	public void AddRequirement(BehaviorRequirement req)
	{
		if (requirements == null)
        {
			requirements = new List<BehaviorRequirement>();
        }

		requirements.Add(req);

		req.parentBehavior = this;
	}

	public virtual void AssessTarget()
	{
		FinalizeTarget(); // don't need to assess by default, derived behaviors can override this though
	}

	public virtual void UpdateWhileAtTarget()
	{
	}

	public virtual void OnReachedTarget()
	{
	}

	public virtual Vector3 TargetWorldVector()
	{
		return Vector3.zero;
	}

	public virtual TargetData CurrentTarget()
    {
		return null
			;
	}

	protected NavData TargetNavNode()
	{
		TargetData t = CurrentTarget();

		if (TargetData.IsAssigned(t))
		{
			NavData node = t.TargetNavNode();
			
			// A null node makes the behavior invalid, and null is returned.
			if (node == null) // It should be at least assigned the center node if there is no target
			{
				Invalidate(InvalidBehaviorReason.InvalidTargetNode);
				return null;
			}

			// Both branches return the same node.
			if (itemAgent.useSubPaths)
			{
				NavData[] subNodes = node.subNodes;
				return node;
			}
			else
			{
				return node;
			}
		}

		Debug.LogError("No current target. Utilizing default target position on " + this);

		return null;
	}

	public virtual void PerformAdditionalLoadConfiguration()
	{
	}

	public virtual void OnTargetRemoved(WorldEntity target)
	{
		if (IsTargeting(target))
		{
			// If we are passing right by the target maybe we should do something to check that we still passed it,
			// or stop moving temporarily
			ClearInvalidTarget(target);
		}
	}

	/// <summary>
	/// A specified target drops only the matching references. An unspecified target is cleared
	/// entirely. In both cases the behavior is invalidated and the agent is queued for
	/// reassessment.
	/// </summary>
	public void ClearInvalidTarget(WorldEntity newlyInvalidTarget)
	{
		TargetData t = CurrentTarget();

		if (t == null)
		{
			return;
		}

		if (t.isSpecified)
        {
			// Remove the invalid target from our specified target set
			if (t.structure == newlyInvalidTarget)
			{
				if (t.structure is Chute)
				{
					// Records the chute's position so the chute can be handled later.
					BlockManager.Instance.newlyInvalidChutes.Add(t.nodeTarget.position);
				}
				t.structure = null;
			}

			if (t.behaviorTarget == newlyInvalidTarget)
			{
				t.behaviorTarget = null;
			}

			Invalidate(InvalidBehaviorReason.MissingTarget);
		}
		else
		{
			Invalidate(InvalidBehaviorReason.MissingTarget);

			t.Clear();
		}

		BlockManager.Instance.agentReassessQueue.Add(itemAgent);
	}

	public virtual void ValidateCurrentTarget()
	{
	}

	/// <summary>
	/// False when there is no agent or when any requirement is not met.
	/// </summary>
	public virtual bool ShouldBeCurrent()
	{
		if (null == itemAgent)
        {
			return false;
        }

		if (requirements != null)
        {
			for (int i = 0; i < requirements.Count; i++)
            {
				if (!requirements[i].IsMet())
				{
					return false;
				}
            }
        }

		return true;
	}

	public virtual bool IsTemporarilyInvalid()
    {
		return false;
    }

	/// <summary>
	/// The order matters: the target node must be set before the search condition that reads it,
	/// and both before the path is recalculated.
	/// </summary>
	public virtual void FinalizeTarget()
    {
		targetNode = TargetNavNode();
		navSearchCondition = PathSearchCondition();
		itemAgent.QueuePathRecalc();
		itemAgent.RecalculateTargetTransforms(); // Just in case we need to refine our target position (can be overriden if a derived behavior doesn't want this to happen)
	}

	public virtual void OnTargetStateChanged(BehaviorTarget changedTarget) // this is called anytime anything changes on the target. For instance on inventory change, a nodes like being unobstructed.
	{

	}

	public virtual bool IsTargeting(WorldEntity testTarget)
    {
		return TargetData.IsTargeting(CurrentTarget(), testTarget);
    }

	public virtual bool IsTargetingNode(NavData testTarget)
	{
		if (testTarget != null)
		{
			return CurrentTarget()?.nodeTarget == testTarget;
		}
		return false;
    }

	/// <summary>
	/// Command behaviors are destroyed here; default behaviors stay alive.
	/// </summary>
	public virtual void RemoveFromAgent()
	{
		itemAgent.commandBehaviors.Remove(this);
		if (this == itemAgent.currentBehavior) // eh, I don't think this code should be possible to trigger, because we reset currentBehavior back to null on new behavior activation.
		{
			itemAgent.currentBehavior.OnRemovedFromCurrent();
			itemAgent.currentBehavior = null; // removing from agent and command must set to null here
		}

		if (this.category == BehaviorCategory.Command)
		{
			BehaviorDestroy(this);
		}
		itemAgent.isOverviewCached = false;
	}

	public virtual void OnRemovedFromCurrent() // all we have to do is remove the current behavior (and set back to null in CurrentBehavior).  don't double null the current behavior though. or else we can get nullreferences inside of Destroy, because the check for 'currentBehavior not being null' is lost.
	{
	}

	/// <summary>
	/// Advancing the command index moves the agent on to the next command.
	/// </summary>
	public virtual void OnCompleted() // Should call this at the end of OnArrive if everything went right. Shouldn't call this unless we reach the center node.
	{
		if (isOneShot)
		{
			RemoveFromAgent();
		}
		itemAgent.moveState = MoveState.RecalculatingBehavior;
		itemAgent.commandBehaviorIndex++;
	}

	/// <summary>
	/// A null CurrentTarget (the base behavior's) leaves the condition without a building to seek.
	/// </summary>
	public virtual NavSearchCondition PathSearchCondition()
	{
		NavSearchCondition t = new NavSearchCondition();
		t.targetNode = targetNode;
		t.agentWalkabilityFilter = itemAgent.type;
		t.excludeOccupied = requireUnobstructedPath;
		TargetData current = CurrentTarget();
		if (null != current && null != current.behaviorTarget && current.behaviorTarget is Building)
		{
			Building b = (Building)current.behaviorTarget;
			t.seekBuilding = b;
		}

		return t;
	}

	public virtual BehaviorData GetData()
	{
		BehaviorData d = new BehaviorData();

		d.type = type;
		d.category = category;
		if (itemAgent.currentBehavior == this)
        {
			d.isCurrent = "1";
        }

		return d;
	}
	/// <summary>
	/// Reasons not listed in the switch count as temporary.
	/// </summary>
	public bool IsPermanentlyInvalid()
    {
		switch(invalidReason)
        {
			// Permanent
			case InvalidBehaviorReason.IncompatibleItemType:
			case InvalidBehaviorReason.ShouldNotBeCurrent:
			case InvalidBehaviorReason.PermanentInventoryError:
			case InvalidBehaviorReason.PermanentFailure:
			case InvalidBehaviorReason.PermanentlyRanOutOfHarvestTarget:
				return true;
			// Temporary
			case InvalidBehaviorReason.None:
			case InvalidBehaviorReason.MissingTarget:
			case InvalidBehaviorReason.WaitForInventoryChange:
			case InvalidBehaviorReason.InventoryFullAndWontChange:
			case InvalidBehaviorReason.TemporarilyCanNotHarvestItem:
				return false;
        }
		return false;
    }

	public void PerformLoadFromData(BehaviorData d, ItemAgent agent) // do not make virtual, call this to assign agent from loader
	{
		itemAgent = agent;
		LoadFromData(d, agent);
	}

	/// <summary>
	/// The category decides which list on the agent receives the behavior.
	/// </summary>
	protected virtual void LoadFromData(BehaviorData d, ItemAgent agent)
	{
		category = d.category;

		if (d.category == BehaviorCategory.Command)
		{
			agent.commandBehaviors.Add(this);
		}
		else if (d.category == BehaviorCategory.Default)
		{
			agent.defaultBehaviors.Add(this);
		}
	}

	public override string ToString()
    {
		if (isInvalid)
        {
			return type + " (" + invalidReason + ")";
        }
		else
        {
			return type.ToString();
        }
    }

	public virtual void TryAlternateTarget()
    {
		OnAlternateTargetFailed();
    }


	// Intended to be used when we try an alternate target instead of FinalizeTarget, and we have found ourselves a new target and are happy with that decision
    protected void OnFoundAlternateTarget()
    {
		FinalizeTarget();
		requireUnobstructedPath = true; // since we are forced to be stopped by unobstructed path obstruction
	}

	// We try an alternate target, but we didn't find one, ergo we should stop waiting for a target...
	protected void OnAlternateTargetFailed()
    {
		if (itemAgent.nextPathNode != null && !itemAgent.nextPathNode.IsPotentiallyWalkable(itemAgent.type))
		{
			Debug.LogWarning(itemAgent + " PERMANENTLY unable to advance to "+itemAgent.nextPathNode);
			// Completely impossible due to a permanent neighboring node obstruction
			itemAgent.SetAsIdle();
		}
		else
		{
			// Temporarily obstructed so wait for it to clear
			itemAgent.moveState = MoveState.WaitingForOccupiedNodeToClear; // This will stop the agent until the obstruction is cleared so that they can advance
			itemAgent.recalcCooldown = 0.2f;
		}
    }
	public virtual void ReplaceTargetNode(NavData oldNode, NavData newNode)
    {
    }
    public static void BehaviorDestroy(Behavior b)
    {
		Destroy(b);
    }
	public virtual string DebugText()
    {
		return null;
    }
}
