/*
 * Wraps a Toggle and reports state changes through toggleChangeDelegate. Clicks report the
 * toggle's value after the base click, while TriggerToggle flips and reports in code.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleClickDetector : InteractiveMenuElement
{
	public Toggle toggle;

	public delegate void OnToggleChanged (bool nextValue);
	public OnToggleChanged toggleChangeDelegate;

	public void SetToggleState(bool nextState)
	{
		// Sets the state directly without calling toggleChangeDelegate.
		toggle.isOn = nextState;
	}

	public override void OnClick ()
	{
		base.OnClick ();
		if (null != toggleChangeDelegate)
		{
			toggleChangeDelegate (toggle.isOn);
		}
	}

	public void SetVisible (bool visibility)
	{
		toggle.gameObject.SetActive (visibility);
	}

	public void TriggerToggle()
	{
		bool nextValue = !toggle.isOn;
		toggle.isOn = nextValue;
		if (null != toggleChangeDelegate)
		{
			toggleChangeDelegate(nextValue);
		}
	}
}
