using UnityEngine;

/// <summary>
/// A set number. It sends its value to its children whenever the value changes and when a pusher
/// triggers it; a setter linked to it can change the value.
/// </summary>
public class LogicFunctionNumber : LogicBlockStructure
{
	protected override void Awake() {
		base.Awake();
		InitLogic();
		logicStructure.AddPropertyFloat();
	}

	protected override bool DisplayedState() {
		return logicStructure.currentBoolValue;
	}
}
