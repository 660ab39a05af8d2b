/*
 * Mirrors the cursor's primary action: label, icon, player cost with affordability, and a count
 * suffix when several structures are previewed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActionStatusBar : ListItem
{
	private CustomCursor c { get { return CustomCursor.Instance; } }

	protected override void Awake()
	{
		base.Awake();
		costGrid.clickResponder = null;
	}

	public void UpdateForCursor()
	{
		buttonText.text = TextDisplay.GetLabel(c.primaryAction.Value());
		iconImage.sprite = c.primaryAction.IconSprite();

		costGrid.Clear();
		costGrid.LoadPlayerCost(c.primaryAction.totalBuildCost);
		costGrid.UpdatePlayerAffordability();
		// Turning off raycastTarget keeps the cost icons from intercepting pointer events.
		foreach(CostIcon icon in costGrid.dynamicIcons){
			icon.itemIcon.raycastTarget = false;
		}

		// Example: a preview count of 3 appends " (x3)"; a count of 1 adds nothing.
		if(c.primaryAction.structurePreviewCount > 1){
			buttonText.text += " (x" + c.primaryAction.structurePreviewCount + ")";
		}
	}
}
