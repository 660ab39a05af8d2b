/*
 * A list item bound to one action mode. LoadAction sets the icon and the stored mode; LoadModes
 * records right-click modes and hooks hover handlers that reveal an additional-info button, whose
 * selection raises secondaryClickStateDelegate. Hovering the item shows a tooltip, and clicking
 * passes the mode to the build action panel.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ActionCategoryButton : ListItem
{
	/// <summary>
	/// Either a PlayerActionMode, which gets shortcut-aware tooltips, or any object that
	/// IconManager and TextDisplay accept.
	/// </summary>
	public object actionMode;
	/// <summary>
	/// Excluded from Unity serialization; filled only by LoadModes.
	/// </summary>
	[System.NonSerialized]
	public List<object> rightClickModes;
	public InteractiveMenuElement additionalInfoButton;
	public HighlightAnimator additionalInfoHighlightAnimator;

	public void LoadAction(object actionObject)
	{
		iconImage.sprite = IconManager.GetSprite(actionObject);
		actionMode = actionObject;
	}

	/// <summary>
	/// Each call replaces the mode list but adds the handlers with +=, so calling it twice
	/// subscribes every handler twice.
	/// </summary>
	public void LoadModes( params object[] modes)
	{
		rightClickModes = new List<object>();
		rightClickModes.AddRange(modes);

		onHoverDelegate += OnHoverDelegate;
		onHoverOutDelegate += OnHoverOutDelegate;

		additionalInfoButton.onSelectedDelegate += OnAdditionalInfoSelected;
		additionalInfoButton.onHoverDelegate += OnHoverAdditionalButton;
		additionalInfoButton.onHoverOutDelegate += OnHoverOutAdditionalButton;

	}

	void OnAdditionalInfoSelected( InteractiveMenuElement element)
	{
		if(null != secondaryClickStateDelegate){
			secondaryClickStateDelegate(this,true);
		}
	}

	void OnHoverOutAdditionalButton( InteractiveMenuElement element)
	{
		additionalInfoButton.gameObject.SetActive(false);
		additionalInfoHighlightAnimator.isHighlighted = false;
	}

	void OnHoverAdditionalButton(InteractiveMenuElement element)
	{
		additionalInfoButton.gameObject.SetActive(true);
		additionalInfoHighlightAnimator.isHighlighted = true;
	}

	void OnHoverOutDelegate( InteractiveMenuElement element)
	{
		additionalInfoButton.gameObject.SetActive(false);
	}

	void OnHoverDelegate( InteractiveMenuElement element)
	{
		additionalInfoButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// A mapped shortcut with non-empty text is appended in parentheses after the label; otherwise
	/// only the label is shown.
	/// </summary>
	public override void OnHover()
	{
		base.OnHover();
		if(actionMode is PlayerActionMode){
			var mode = (PlayerActionMode)actionMode;
			// If this is mapped to a shortcut, display the shortcut on hover
			if(CustomCursor.Instance.userInput.IsMapped(mode)){
				string name = CustomCursor.Instance.userInput.TextForBinding(mode);
				if(name.Length > 0){
					Menu.Instance.ShowTooltip(TextDisplay.LabelForPlayerActionMode(mode) + " (" + name + ")");
					return;
				}
			}
			Menu.Instance.ShowTooltip(TextDisplay.LabelForPlayerActionMode(mode));
		}else{
			Menu.Instance.ShowTooltip(TextDisplay.GetLabel(actionMode));
		}
	}

	public override void OnHoverOut()
	{
		base.OnHoverOut();
		Menu.Instance.HideTooltip();
	}

	public override void OnClick()
	{
		Menu.Instance.buildActionPanel.OnActionPressed(actionMode);
	}
}
