using UnityEngine;

/// <summary>
/// Math block (see LogicProcessorMath): sends on the result of its operator applied to each
/// received value and its comparator value.
/// </summary>
public class LogicFunctionMath : LogicBlockStructure
{
	public LogicProcessorMath mathProcessor;

	protected override void Awake() {
		base.Awake();
		mathProcessor = new LogicProcessorMath(this);
		InitLogic(mathProcessor);
	}

	protected override bool DisplayedState() {
		return logicStructure.currentBoolValue;
	}
}
