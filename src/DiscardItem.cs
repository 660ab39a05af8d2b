/*
 * Command behavior created with a fresh TargetData. On completion it removes itself only once
 * ShouldBeCurrent fails, and it always asks the agent to recalculate.
 */
using UnityEngine;

public class DiscardItem : DropOffItem
{
	public static DiscardItem CreateDiscardItem()
	{
		DiscardItem d = ScriptableObject.CreateInstance<DiscardItem>();
		d.moveItemTarget = new TargetData();
		d.type = BehaviorType.DiscardItem;
		d.category = BehaviorCategory.Command;
		
		d.OnCreated();
		return d;
	}

	public override void OnCompleted()
	{
		if (!ShouldBeCurrent())
		{
			// inventory is empty
			RemoveFromAgent();
		}
		itemAgent.moveState = MoveState.RecalculatingBehavior;
	}
}
