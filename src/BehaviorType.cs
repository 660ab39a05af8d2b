using UnityEngine;

/// <summary>
/// List of all usable Behaviors (State Machine users) to plug into agent.<br/>
/// WARNING: Changes to this list must be matched with AgentBrain, and AgentBrain must
/// specifically add the new Behavior type.
/// </summary>
public enum BehaviorType
{
	/// <summary>
	/// Codes follow declaration order, so inserting a member renumbers every later behavior, and
	/// stored codes would then point at different behaviors.
	/// </summary>
	None,
	// State machine that uses Goap for move to primary reqirement.
	MoveToPosition,
	// State machine that uses Goap for move to water source.  Similar to
	// PrimaryReq except that it does not respond to any grid changes.
	MoveToWaterSource,
	// State machine that uses Goap for move to nearest conveyor with unassigned items
	DeliverAll,
	// State machine that uses Goap for move to nearest item with assigned target conveyor
	PickUpItem,
	// State machine that uses Goap for move to assigned target conveyor
	DropOffItem,
	// State machine that uses Goap for the harvesting of a node.
	HarvestItem,
    // State machine that uses Goap for delivering building requirements
    SupplyItem,
    // Teleporter related
    EnterBuilding,
	// Move to a water source
	RestoreStamina,
    // Find an item of specific type and quantity
	SeekItem,
    // Plant a specific item on a specific column
	PlantItem,
    // Find an item of specific type and quantity, to be discarded or burnt
    DiscardItem,
    // Find an item of specific type and quantity, to be planted on nearby farm tile
	FarmItem,
    // Find an item of specific type and quantity, to be delivered directly without going through storage
    HouseDeliver
}
