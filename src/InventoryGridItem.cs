using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Row of the selection panel for one inventory slot (item, count of capacity, fill bar) or for
/// the growth of an item source. It redraws through Refresh when the slot or the source changes.
/// </summary>
public class InventoryGridItem : GridItem
{
	public Text countLabel;
	public Image fillImage;

	/// <summary>
	/// The entity whose inventory holds the slot, for the item tooltip.
	/// </summary>
	[NonSerialized]
	public BehaviorTarget parentBehaviorTarget;

	[NonSerialized]
	public ItemType loadedItem;

	ItemSlot loadedSlot;
	ItemSource loadedSource;

	public void LoadItemSlot(ItemSlot slot)
	{
		loadedSlot = slot;
		loadedSource = null;
		Refresh();
	}

	public void LoadGrowthProgress(ItemSource source)
	{
		loadedSource = source;
		loadedSlot = null;
		Refresh();
	}

	/// <summary>
	/// An empty slot shows the item it is reserved for, or "Empty".
	/// </summary>
	public override void Refresh()
	{
		if (null != loadedSlot)
		{
			loadedItem = (loadedSlot.filledItemType != ItemType.None) ? loadedSlot.filledItemType : loadedSlot.designatedItemType;
			buttonText.text = (loadedItem == ItemType.None) ? TextDisplay.Text("Empty") : TextDisplay.GetLabel(loadedItem);
			countLabel.text = loadedSlot.itemCount + "/" + loadedSlot.rawCapacity;
			fillImage.fillAmount = loadedSlot.FillPercent();
		}
		else if (null != loadedSource)
		{
			loadedItem = loadedSource.item;
			buttonText.text = TextDisplay.GetLabel(loadedItem);
			countLabel.text = TextDisplay.Percent(loadedSource.growProgress);
			fillImage.fillAmount = loadedSource.growProgress;
		}
		iconImage.enabled = loadedItem != ItemType.None;
		if (iconImage.enabled)
		{
			iconImage.sprite = IconManager.SpriteForItem(loadedItem);
		}
		base.Refresh();
	}

	/// <summary>
	/// A slot row opens the slot's detail panel.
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
			Menu.Instance.itemTooltipPanel.ShowItem(loadedItem, parentBehaviorTarget);
		}
	}

	public override void OnHoverOut()
	{
		base.OnHoverOut();
		Menu.Instance.itemTooltipPanel.Hide();
	}

	/// <summary>
	/// The menu keeps the row being dragged, for the drop targets.
	/// </summary>
	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
		Menu.Instance.draggedInventoryItem = this;
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);
		if (Menu.Instance.draggedInventoryItem == this)
		{
			Menu.Instance.draggedInventoryItem = null;
		}
	}

	/// <summary>
	/// The slot and the source outlive this row, so their change delegates let go of it.
	/// </summary>
	void OnDestroy()
	{
		if (null != loadedSlot)
		{
			loadedSlot.onChangedDelegate -= Refresh;
		}
		if (null != loadedSource)
		{
			loadedSource.onGrowthChangedDelegate -= Refresh;
		}
	}
}
