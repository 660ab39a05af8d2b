using UnityEngine;

/// <summary>
/// List row with a checkbox that mirrors its selection state. A click on the checkbox reports the
/// new value through the toggle's delegate; OnToggleTriggered passes it on as onToggleTriggered.
/// </summary>
public class CheckboxListItem : ListButton
{
	public ToggleClickDetector toggle;

	public InteractiveMenuDelegate onToggleTriggered;

	/// <summary>
	/// Sets the checkbox without reporting it.
	/// </summary>
	public override void SetSelectionState(bool nextState)
	{
		base.SetSelectionState(nextState);
		toggle.SetToggleState(nextState);
	}

	public void OnToggleTriggered(bool nextValue)
	{
		onToggleTriggered?.Invoke(this);
	}
}
