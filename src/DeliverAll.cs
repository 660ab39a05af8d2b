using UnityEngine;

public class DeliverAll : MoveItem
{
	public static DeliverAll CreateDeliverAll()
	{
		DeliverAll p = ScriptableObject.CreateInstance<DeliverAll>();
		p.moveItemTarget = new TargetData();
		p.type = BehaviorType.DeliverAll;
		p.category = BehaviorCategory.Command;
		p.isOneShot = true; // can be true or false.  others could rely on false, because this can be running while the agent is idle.

		p.OnCreated();
		return p;
	}

	/// <summary>
	/// Only useful while the agent carries at least one item.
	/// </summary>
	public override bool ShouldBeCurrent()
	{
		if (!base.ShouldBeCurrent())
		{
			return false;
		}
		return itemAgent.inventory.Count() > 0;
	}

	public void AssignTarget(TargetData deliveryTarget)
	{
		moveItemTarget.CopyFrom(deliveryTarget);
		PerformAdditionalLoadConfiguration(); // this sets entityID
	}

	protected override void OnTransferTimerComplete() // OnDropOffComplete should always fire in DeliverAll
	{
		TryDropOffToCalculatedTarget();
	}
}
