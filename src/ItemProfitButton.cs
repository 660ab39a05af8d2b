/*
 * Item label button with a pause toggle that switches consumption of its item on and off in
 * GameManager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ItemProfitButton : ItemLabelButton
{
    public DynamicItemIcon itemPauseButton;

    protected override void Awake()
    {
        base.Awake();
        itemPauseButton.onSelectedDelegate += OnPausePressed;
    }

    public override void LoadItem(ItemType itemType)
    {
        base.LoadItem(itemType);
        // The pause icon is refreshed on each load, because the paused state depends on the item
        // now shown.
        UpdatePauseState();
    }

    public void UpdatePauseState()
    {
        // The icon shows the unpause action while the item is in the paused list, and the pause
        // action otherwise.
        itemPauseButton.iconImage.sprite = GameManager.Instance.pausedItemList.Contains(loadedItem) ? IconManager.Instance.actionUnpause : IconManager.Instance.actionPause;
    }

    public void OnPausePressed(InteractiveMenuElement element)
    {
        GameManager.Instance.ToggleItemConsumptionPause(loadedItem);
        UpdatePauseState();
    }
}
