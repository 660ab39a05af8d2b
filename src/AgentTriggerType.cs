using UnityEngine;

/// <summary>
/// Specification of logic decisions that are tracked with a Logic Node <br/>
/// WARNING: only alter the list at the bottom to preserve Enum integer codes.
/// </summary>
public enum AgentTriggerType
{
	// Used as placeholder for unspecified (for instance: user right clicks on 
	// connector - they have the opportunity to define the priority from there).
	None,
	// Node triggers as long as Agent is inside its trigger area (and the conditions
	// that it is also tracking are met).
	OnAgentEntered,
	// Node triggers as long as Agent is outside its trigger area (and the conditions
	// that it is also tracking are met).
	OnAgentLeft
}
