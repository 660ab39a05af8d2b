using UnityEngine;

/// <summary>
/// Walks to a building and goes in; the behaviour is done on arrival next to it.
/// </summary>
public class EnterBuilding : Behavior
{
	public TargetData targetBuilding;

	public static EnterBuilding CreateEnterBuilding()
	{
		EnterBuilding e = ScriptableObject.CreateInstance<EnterBuilding>();
		e.type = BehaviorType.EnterBuilding;
		e.category = BehaviorCategory.Command;
		e.title = "Enter Building";
		e.OnCreated();
		return e;
	}

	// Subclasses' Create methods make no target either.
	void Awake()
	{
		if (targetBuilding == null)
		{
			targetBuilding = new TargetData();
		}
		// Buildings stand on nodes nobody walks on, so they are entered from a neighbour.
		isTargetReachedWhenAdjacent = true;
	}

	public override TargetData CurrentTarget()
	{
		return targetBuilding;
	}

	public override void AssessTarget()
	{
		if (!TargetData.IsAssigned(targetBuilding))
		{
			Invalidate(InvalidBehaviorReason.MissingTarget);
			return;
		}
		FinalizeTarget();
	}

	public override void OnReachedTarget()
	{
		OnCompleted();
	}

	public override BehaviorData GetData()
	{
		BehaviorData data = base.GetData();
		if (TargetData.IsAssigned(targetBuilding))
		{
			data.targetData = targetBuilding.SerializedValue();
		}
		return data;
	}

	protected override void LoadFromData(BehaviorData data, ItemAgent agent)
	{
		base.LoadFromData(data, agent);
		targetBuilding.LoadTarget(data.targetData);
	}
}
