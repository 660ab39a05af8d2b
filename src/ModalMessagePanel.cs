/*
 * Modal popup that shows a message and an optional row of buttons built from ButtonFunction
 * entries. Each button either runs a menu function through the basic menu, calls its own delegate,
 * or dismisses the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModalMessagePanel : MenuPanel
{
	public Text messageLabel;
	public GridLayoutGroup buttonGrid;

	public Menu.OnSelected onSelectedDelegate;

	public void ShowMessage( string text )
	{
		// A null params array hides the button grid entirely, so the message appears with no
		// buttons.
		this.ShowMessage( text, null );
	}

	public void ShowMessage( string text, params ButtonFunction[] buttonFunctions )
	{
		this.Show();
		messageLabel.text = text;
		if (buttonFunctions == null) {
			buttonGrid.gameObject.SetActive(false);
		} else {
			buttonGrid.gameObject.SetActive(true);

			Menu.ClearGrid( buttonGrid );
			foreach (ButtonFunction buttonFunction in buttonFunctions) {
				// populate button collection
				GameObject optionGameObject = (GameObject)GameObject.Instantiate( Menu.Instance.basicMenu.listItemPrefab, buttonGrid.transform );
				var  option = optionGameObject.GetComponent<BasicMenuListItem>();
				
				option.buttonText.text = buttonFunction.label;

				// Priority: a linked menu function wins, then a custom delegate; a button with
				// neither simply hides this panel.
				if (buttonFunction.linkedFunction != MenuFunction.None) {
					option.linkedFunction = buttonFunction.linkedFunction;
					option.onSelectedDelegate = Menu.Instance.basicMenu.OnSelectedItemElement;
				} else if (buttonFunction.onSelectedDelegate != null) {
					option.onSelectedDelegate = buttonFunction.onSelectedDelegate;
				} else {
					option.onSelectedDelegate += this.Dismiss;
				}
			}
		}

	}

	private void Dismiss( InteractiveMenuElement sender )
	{
		this.Hide();
	}

	public void ShowOKMessage( string message, MenuFunction buttonFunction )
	{
		this.ShowMessage( message, new ButtonFunction(TextDisplay.Text("OK"), buttonFunction) );
	}

	public void ShowOKMessage( string message, InteractiveMenuElement.InteractiveMenuDelegate customDelegate )
	{
		this.ShowMessage( message, new ButtonFunction(TextDisplay.Text("OK"), customDelegate) );
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalOverlay;
	}

	public void ShowConfirmMessage()
	{
	}
}
