using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Icon cell of an inventory grid: an item with its count, an inventory slot, or a blank cell.
/// The count is shown in buttonText.
/// </summary>
public class PlayerInventoryItem : GridItem
{
	[NonSerialized]
	public ItemType loadedItem;

	ItemSlot loadedSlot;

	public void LoadItem(ItemType t, int count)
	{
		loadedSlot = null;
		ShowItem(t, TextDisplay.CompressedNumber(count), true);
	}

	public void LoadEmpty()
	{
		loadedSlot = null;
		ShowItem(ItemType.None, string.Empty, true);
	}

	/// <summary>
	/// An empty slot shows the item it is reserved for, dimmed.
	/// </summary>
	public void LoadSlot(ItemSlot slot)
	{
		loadedSlot = slot;
		Refresh();
	}

	public override void Refresh()
	{
		if (null != loadedSlot)
		{
			bool isFilled = loadedSlot.filledItemType != ItemType.None;
			ItemType shown = isFilled ? loadedSlot.filledItemType : loadedSlot.designatedItemType;
			ShowItem(shown, isFilled ? TextDisplay.CompressedNumber(loadedSlot.itemCount) : string.Empty, isFilled);
		}
		base.Refresh();
	}

	void ShowItem(ItemType t, string countText, bool isFilled)
	{
		loadedItem = t;
		iconImage.enabled = t != ItemType.None;
		if (iconImage.enabled)
		{
			iconImage.sprite = IconManager.SpriteForItem(t);
			iconImage.color = isFilled ? Color.white : new Color(1f, 1f, 1f, 0.4f);
		}
		buttonText.text = countText;
	}

	/// <summary>
	/// A slot cell opens the slot's detail panel.
	/// </summary>
	public override void OnClick()
	{
		base.OnClick();
		if (null != loadedSlot && isClickable && !isDisabled)
		{
			Menu.Instance.itemSlotDetailPanel.ShowSlot(loadedSlot);
		}
	}

	public override void OnHover()
	{
		base.OnHover();
		if (loadedItem != ItemType.None)
		{
			Menu.Instance.itemTooltipPanel.ShowItem(loadedItem);
		}
	}

	public override void OnHoverOut()
	{
		base.OnHoverOut();
		Menu.Instance.itemTooltipPanel.Hide();
	}
}
