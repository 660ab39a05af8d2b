using UnityEngine;

/// <summary>
/// Boolean gate: its bool is worked out from its parents' values by the gate type (see
/// LogicProcessorBooleanFunctions), and each result is sent on to its children.
/// </summary>
public class LogicGate : LogicBlockStructure
{
	public LogicProcessorBooleanFunctions booleanFunctionProcessor;

	public SpriteRenderer gateTypeRenderer;

	protected override void Awake() {
		base.Awake();
		booleanFunctionProcessor = new LogicProcessorBooleanFunctions(this);
		InitLogic(booleanFunctionProcessor);
		booleanFunctionProcessor.logicGateType.onChangedDelegate = OnPropertyChanged;
	}

	protected override bool DisplayedState() {
		return logicStructure.currentBoolValue;
	}

	public override void UpdateDisplay() {
		base.UpdateDisplay();
		if (null != gateTypeRenderer) {
			gateTypeRenderer.sprite = IconManager.SpriteForLogic(booleanFunctionProcessor.logicGateType.value);
		}
	}
}
