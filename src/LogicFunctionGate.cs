using UnityEngine;

/// <summary>
/// Gate block (see LogicProcessorGate): values reach its children only while it is open. Its state
/// renderer shows whether it is open.
/// </summary>
public class LogicFunctionGate : LogicBlockStructure
{
	public LogicProcessorGate gateLogicProcessor;

	protected override void Awake() {
		base.Awake();
		gateLogicProcessor = new LogicProcessorGate(this);
		InitLogic(gateLogicProcessor);
		gateLogicProcessor.isGateOpen.onChangedDelegate = OnPropertyChanged;
	}

	protected override bool DisplayedState() {
		return gateLogicProcessor.isGateOpen.value;
	}
}
