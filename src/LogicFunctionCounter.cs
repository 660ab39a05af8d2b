using UnityEngine;

/// <summary>
/// Counts the messages it receives: each one adds 1 to its number, which is then sent on to its
/// children. A setter linked to it can put the count back to any value.
/// </summary>
public class LogicFunctionCounter : LogicBlockStructure
{
	protected override void Awake() {
		base.Awake();
		InitLogic(new LogicProcessorCounter(this));
		logicStructure.AddPropertyFloat();
	}

	protected override bool DisplayedState() {
		return logicStructure.currentBoolValue;
	}
}
