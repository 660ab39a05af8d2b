using UnityEngine;

public enum BehaviorCategory
{
	/// <summary>
	/// Code 0, so an unset category is None, not Default.
	/// </summary>
	None,
	// All behaviors that are waiting for a command
	Default,
	// All behaviors that can follow up with input from command panel are Commands
	Command,
    // All behaviors that are used as interrupts
    Interrupt,
	// All behaviors that are secondary to the above
	SubBehavior
}
