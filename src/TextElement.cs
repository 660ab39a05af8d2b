/*
 * Shows a string PropertyItem in an input field. It subscribes to the property's change delegate
 * so the field mirrors the value, reports finished edits through onEditedText, and unsubscribes
 * when destroyed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TextElement : ListButton
{
	public InputField inputField;

	public PropertyItem<string> loadedProperty;

	public InteractiveMenuElement.InteractiveMenuDelegate onEditedText;

	public void LoadProperty (PropertyItem<string> property)
	{
		loadedProperty = property;
		loadedProperty.onChangedDelegate += UpdateDisplay;
		UpdateDisplay ();
	}

	public void OnEndEdit ()
	{
		if (onEditedText != null)
		{
			onEditedText (this);
		}
	}

	public void UpdateDisplay ()
	{
		if (null != loadedProperty)
		{
			inputField.text = loadedProperty.value;
		}
	}

	/// <summary>
	/// Removes the handler so the property no longer calls into this destroyed element.
	/// </summary>
	void OnDestroy ()
	{
		if (null != loadedProperty)
		{
			loadedProperty.onChangedDelegate -= UpdateDisplay;
		}
	}
}
