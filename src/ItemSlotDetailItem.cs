/*
 * Row for one inventory slot. ShowSlot binds it, and UpdateDisplay redraws the label, icon, count,
 * fill bar and buttons from the slot's state. The mode, trash and filter buttons change the slot
 * or hand off to the detail panel, and each redraws afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemSlotDetailItem : InteractiveMenuElement
{
    public Text itemLabel;
    public Text itemCount;
    public Image itemIcon;
    public Image itemFill;
    public Image itemFrame;
    public DynamicItemIcon filterButton;
    public DynamicItemIcon activeToggleButton;
    public DynamicItemIcon trashButton;
    [NonSerialized]
    public ItemSlot displayedSlot;

    protected override void Awake()
    {
        filterButton.onSelectedDelegate += OnFilterPressed;
        filterButton.defaultHoverText = TextDisplay.Text("TooltipItemFilter");
        trashButton.onSelectedDelegate += OnTrashPressed;
        trashButton.defaultHoverText = TextDisplay.Text("TooltipTrashItem");
        // The mode button's delegate is assigned rather than added, which replaces any handler set
        // earlier, while the filter and trash buttons use +=.
        activeToggleButton.onSelectedDelegate = OnActiveTogglePressed;
        activeToggleButton.defaultHoverText = TextDisplay.Text("TooltipSlotMode");
    }

    public void ShowSlot(ItemSlot s)
    {
        displayedSlot = s;
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        // The filter button shows the designated item's icon only when a designated type is set;
        // otherwise its icon is hidden.
        if(displayedSlot.designatedItemType != ItemType.None)
        {
            filterButton.iconImage.enabled = true;
            filterButton.iconImage.sprite = IconManager.SpriteForItem(displayedSlot.designatedItemType);
        }
        else
        {
            filterButton.iconImage.enabled = false;
        }

        // The label and icon prefer the item actually held. An empty slot falls back to its
        // designated type; with neither set, the icon is hidden and the label reads "Empty".
        if(displayedSlot.filledItemType != ItemType.None)
        {
            itemLabel.text = TextDisplay.GetLabel(displayedSlot.filledItemType);
            itemIcon.enabled = true;
            itemIcon.sprite = IconManager.SpriteForItem(displayedSlot.filledItemType);
        }
        else
        {
            itemLabel.text = TextDisplay.GetLabel(displayedSlot.designatedItemType);
            if(displayedSlot.designatedItemType == ItemType.None)
            {
                itemIcon.enabled = false;
                itemLabel.text = TextDisplay.Text("Empty");
            }
            else
            {
                itemIcon.enabled = true;
                itemIcon.sprite = IconManager.SpriteForItem(displayedSlot.designatedItemType);
            }
        }

        // For example, 3 items in a slot of raw capacity 10 reads "3/10".
        itemCount.text = $"{displayedSlot.itemCount}/{displayedSlot.rawCapacity}";
        itemFill.fillAmount = displayedSlot.FillPercent();

        // An active slot shows its base slot type's icon and label; an inactive slot shows the off
        // icon.
        if(displayedSlot.active)
        {
            activeToggleButton.iconImage.sprite = IconManager.SpriteForSlot(displayedSlot.baseSlotType);
            activeToggleButton.defaultHoverText = TextDisplay.LabelForSlotType(displayedSlot.baseSlotType);
        }
        else
        {
            activeToggleButton.iconImage.sprite = IconManager.Instance.activeStateOff;
            activeToggleButton.defaultHoverText = TextDisplay.Text("Off");
        }

        // The label, count and frame are greyed while the slot is inactive.
        itemLabel.color = displayedSlot.active ? Color.white : Color.gray;
        itemCount.color = displayedSlot.active ? Color.white : Color.gray;
        itemFrame.color = displayedSlot.active ? Color.white : Color.gray;

        // Each control's availability comes from the slot: the filter button is disabled rather
        // than hidden, while the trash and mode buttons are hidden entirely.
        filterButton.SetDisabledState(!displayedSlot.IsFilterAssignable());
        trashButton.gameObject.SetActive(displayedSlot.IsDeleteable());
        activeToggleButton.gameObject.SetActive(displayedSlot.IsSlotTypeAssignable());
    }

    /// <summary>
    /// Each press advances the mode cycle Off → Storage → Input → Output → Off. An active slot of
    /// any other base type goes to Off. For example, an active Input slot becomes Output.
    /// </summary>
    public void OnActiveTogglePressed(InteractiveMenuElement menuElement)
    {
        if (!displayedSlot.active)
        {
            displayedSlot.active = true;
            displayedSlot.baseSlotType = SlotType.Storage;
        }
        else if (displayedSlot.baseSlotType == SlotType.Storage)
        {
            displayedSlot.active = true;
            displayedSlot.baseSlotType = SlotType.Input;
        }
        else if (displayedSlot.baseSlotType == SlotType.Input)
        {
            displayedSlot.active = true;
            displayedSlot.baseSlotType = SlotType.Output;
        }
        else
        {
            displayedSlot.active = false;
        }
        UpdateDisplay();
        // Change delegates fire after the display is redrawn, so listeners see the slot already in
        // its new mode.
        displayedSlot.ActivateChangeDelegates();
    }

    public void OnTrashPressed(InteractiveMenuElement menuElement)
    {
        displayedSlot.Empty();

        // Every selected world entity that is a BehaviorTarget is notified of the removal, not
        // only the slot's owner.
        foreach (WorldEntity we in CustomCursor.Instance.selectedWorldEntities.worldEntities)
        {
            if (we is BehaviorTarget)
            {
                ((BehaviorTarget)we).OnInventoryChanged(InventoryChangeMode.Remove);
            }
        }

        UpdateDisplay();
    }

    public void OnFilterPressed(InteractiveMenuElement menuElement)
    {
        // The filter choice is handled by the slot detail panel, which opens the item filter panel
        // and listens for the result.
        Menu.Instance.itemSlotDetailPanel.OnSlotFilterPressed(displayedSlot);
    }
}
