using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small menu of label buttons opened at the cursor (right-click menus and drop-downs). Callers
/// place it through rootTransform, add their buttons and attach the buttons' delegates.
/// </summary>
public class PopupMenu : MenuPanel
{
	public RectTransform rootTransform;
	public LayoutGroup buttonGrid;
	public GameObject labelButtonPrefab;

	public LabelButton AddLabelButton(string label)
	{
		LabelButton button = Menu.InstantiatedMenuObject(labelButtonPrefab, buttonGrid.transform).GetComponent<LabelButton>();
		button.label.text = label;
		return button;
	}

	/// <summary>
	/// Removes the buttons, so the menu can be filled again for its next use.
	/// </summary>
	public void Clear()
	{
		Menu.ClearGrid(buttonGrid);
	}

	/// <summary>
	/// Shown over the other menus without closing them.
	/// </summary>
	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalOverlay;
	}
}
