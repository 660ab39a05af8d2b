/*
 * Modal text-entry popup that passes its text to a caller-supplied delegate on confirm, then
 * hides.
 */
using UnityEngine;
using UnityEngine.UI;

public class NumberInputPanel : MenuPanel
{
	public InputField inputField;
	public delegate void OnTextSubmitted(string text);

	public OnTextSubmitted textSubmitDelegate;

	public override void Show()
	{
		base.Show();
		Menu.SetFocusOnInputField(inputField);
	}

	public void ShowProperty( string initialValue, OnTextSubmitted submitDelegate, bool isNumeric, string localizationKey )
	{
		inputField.text = initialValue;
		textSubmitDelegate = submitDelegate;
		headerLocalizationKey = localizationKey;
		if (isNumeric) {
			// Decimal validation limits typing to numeric input; non-numeric prompts accept any
			// characters.
			inputField.characterValidation = InputField.CharacterValidation.Decimal;
		} else {
			inputField.characterValidation = InputField.CharacterValidation.None;
		}
		Show();
	}

	public void OnEndEdit()
	{
		// Submits only when editing ended with Return this frame, so clicking away does not
		// confirm.
		if (Input.GetKeyDown(KeyCode.Return)) {
			OnConfirmPressed();
		}
	}

	public void OnConfirmPressed()
	{
		textSubmitDelegate?.Invoke(inputField.text);
		Hide();
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalOverlay;
	}
}
