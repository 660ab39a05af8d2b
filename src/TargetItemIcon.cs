/*
 * Icon in a target panel row that stands either for the row's action or for one item type; it
 * forwards hover events to its parent row and maps its action to a preview type.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetItemIcon : InteractiveMenuElement {
	public ItemType itemType;
	public TargetAction targetAction;
	public TargetPanelRow parentTargetRow;
	public Image itemIcon;
	public void Load(TargetAction action)
	{
		targetAction = action;
		itemType = ItemType.None;
		name = "Action " + action;
		itemIcon.sprite = IconManager.SpriteForAction(action);
	}
	public void Load(ItemType item)
	{
		// ItemType.None makes a blank filler: its image is hidden, and that also stops hover from
		// reacting to it.
		if(item != ItemType.None)
		{
			itemIcon.sprite = IconManager.SpriteForItem(item);
		}
		else
		{
			itemIcon.enabled = false;
		}
		itemType = item;
		// The parent row and its action must already be set, as TargetPanelRow.AddTarget and
		// InitializeRow do.
		targetAction = parentTargetRow.targetAction;
	}
	public override void OnHover()
	{
		if(itemIcon.enabled)
		{
			base.OnHover();
			parentTargetRow.OnHoverItem(this);
		}
	}
	public override void OnHoverOut()
	{
		base.OnHoverOut();
		parentTargetRow.OnHoverOutItem(this);
	}
	public PreviewType ActionPreviewType()
	{
		switch(targetAction)
		{
		case TargetAction.DropOffHeldItems:
			return PreviewType.ItemDropoff;
		case TargetAction.PickUpOutputs:
			return PreviewType.ItemPickup;
		case TargetAction.PickUpStorage:
			return PreviewType.ItemPickup;
		case TargetAction.Supply:
			return PreviewType.Supply;
		}
		return PreviewType.None;
	}
}
