using UnityEngine;

/// <summary>
/// Clock block (see LogicProcessorTimer): it starts active, and logic or the player can switch it
/// off and on.
/// </summary>
public class LogicFunctionTimer : LogicBlockStructure
{
	public LogicProcessorTimer timerLogicProcessor;

	protected override void Awake() {
		base.Awake();
		timerLogicProcessor = new LogicProcessorTimer(this);
		InitLogic(timerLogicProcessor);
		timerLogicProcessor.maxTime.onChangedDelegate = OnPropertyChanged;
		logicStructure.activeState = new PropertyItem<bool>(OnPropertyChanged);
		logicStructure.activeState.InitializeValue(true);
	}

	protected override bool DisplayedState() {
		return logicStructure.currentBoolValue;
	}
}
