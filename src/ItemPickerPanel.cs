/*
 * Generic picker: it shows a label row for each object and passes the clicked object to a one-time
 * callback.
 */
using System.Collections.Generic;
using UnityEngine;


public class ItemPickerPanel : MenuListPanel
{
    public delegate void OnSelected(object selectedObject);
    public OnSelected onSelectedDelegate;

    public void ShowList(List<object> objects, OnSelected selectionDelegate)
    {
        ClearListItems();
        Show();
        for (int i = 0; i< objects.Count; i++)
        {
            LoadObject(objects[i]);
        }
        // The callback is stored after the rows are built. Hide clears it, so every ShowList call
        // must supply it again.
        onSelectedDelegate = selectionDelegate;
    }

    public override void Hide()
    {
        onSelectedDelegate = null;
        base.Hide();
    }

    void LoadObject(object obj)
    {
        ItemPickerListItem listItem = (ItemPickerListItem)GetListItem();

        listItem.buttonText.text = TextDisplay.GetLabel(obj);
        listItem.loadedObject = obj;
    }

    protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        object obj = (selectedItem as ItemPickerListItem).loadedObject;
        // The callback runs before Hide, because Hide sets it to null.
        onSelectedDelegate?.Invoke(obj);
        Hide();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.BackgroundOverlay;
    }
}
