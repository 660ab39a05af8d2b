using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Saved representation of an item conveyor (worker, vehicle, cart or conveyed item). Extra state
/// goes in the property list.
/// </summary>
[Serializable]
public class AgentData : PropertyList
{
	public uint targetID;
	public ItemType agentType;
	public List<BehaviorData> behaviors;
	public string occupiedNodeString;
	public float recalcCooldown;
	/// <summary>
	/// The MoveState's name.
	/// </summary>
	public string moveState;
	public MoveDir moveDir;
	public List<ItemSlot> inventory;

	/// <summary>
	/// When set, loading places the conveyor here instead of on occupiedNodeString (pasting).
	/// </summary>
	[NonSerialized, XmlIgnore] public NavData restoredOccupiedNode;
	[NonSerialized, XmlIgnore] public ItemConveyor createdConveyor;

	/// <summary>
	/// Recreates the saved conveyor with its id on its saved node and loads this data into it.
	/// Behaviors are loaded separately, once every agent exists (LoadBehavior).
	/// </summary>
	public void CreateAgent()
	{
		NavData node = (null != restoredOccupiedNode) ? restoredOccupiedNode : NavData.DeserializedNode(occupiedNodeString);
		if (null == node)
		{
			Debug.LogError("Can't restore " + agentType + " " + targetID + ": no nav node at " + occupiedNodeString);
			return;
		}
		if (Item.IsItemAgent(agentType))
		{
			createdConveyor = AgentManager.Instance.CreateAgentWithID(agentType, node.position, targetID);
		}
		else
		{
			createdConveyor = AgentManager.Instance.CreateItemConveyorWithID(agentType, node.position, targetID);
		}
		if (null != createdConveyor)
		{
			createdConveyor.PerformLoadFromData(this);
		}
	}

	public void LoadBehavior()
	{
		ItemAgent agent = createdConveyor as ItemAgent;
		if (null != agent)
		{
			agent.LoadBehaviorFromData(behaviors);
		}
	}

	public void ConfigurePreview(GameObject previewObject, GridPos anchor)
	{
		previewObject.transform.position = anchor.WorldVector;
		if ((int)moveDir >= 0 && (int)moveDir < 4)
		{
			previewObject.transform.rotation = Quaternion.LookRotation(GridPos.VectorForBlockDir(moveDir));
		}
	}

	/// <summary>
	/// Turns the heading a quarter turn, forward or, with reverse, back.
	/// </summary>
	public override void RotateData(bool reverse)
	{
		if ((int)moveDir >= 0 && (int)moveDir < 4)
		{
			moveDir = GridData.RotateMoveDir(moveDir, reverse ? -1 : 1);
		}
	}
}
