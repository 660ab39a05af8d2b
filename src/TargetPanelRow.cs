/*
 * One row of the target panel: a single action icon in iconGrid, followed by item icons in
 * itemGrid. InitializeRow must run before AddItem, because item icons copy the row's action when
 * they are loaded. Only real item types are tracked in itemList and itemIconList, so blank fillers
 * neither count toward the panel's column width nor take part in hover highlighting.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TargetPanelRow : MonoBehaviour
{
    public GridLayoutGroup iconGrid;
    public GridLayoutGroup itemGrid;
    [System.NonSerialized]
    public BehaviorTarget displayedTarget;
    [System.NonSerialized]
    public TargetAction targetAction;
    List<TargetItemIcon> itemIconList;
    public List<ItemType> itemList;
    void Awake()
    {
        itemIconList = new List<TargetItemIcon>();
        itemList = new List<ItemType>();
    }
    public void InitializeRow(TargetAction action, Building displayedTarget)
    {
        Menu.ClearGrid(iconGrid);
        this.displayedTarget = displayedTarget;
        targetAction = action;
        TargetItemIcon item = AddTarget(iconGrid);
        item.Load(action);
    }
    public void AddItem(ItemType t)
    {
        TargetItemIcon icon = AddTarget(itemGrid);
        icon.Load(t);
        // Blank icons are created but left untracked.
        if(t != ItemType.None)
        {
            itemList.Add(t);
            itemIconList.Add(icon);
        }
    }
    private TargetItemIcon AddTarget(LayoutGroup parentGrid)
    {
        GameObject iconObject = Instantiate(Menu.Instance.targetItemIconPrefab, parentGrid.transform);
        TargetItemIcon icon = iconObject.GetComponent<TargetItemIcon>();
        icon.parentTargetRow = this;
        return icon;
    }
    /// <summary>
    /// Pads the item grid with blanks to fill its last line: 5 items at width 4 leave a remainder
    /// of 1, so 3 blanks are added; 0 items at width 3 add 3 blanks; width 1 adds one blank only
    /// when the row is empty.
    /// </summary>
    public void TestForBlanks(int targetWidth)
    {
        int itemCount = itemList.Count;
        if (targetWidth == 0)
            return;
        if (targetWidth == 1)
        {
            if (itemCount == 0)
            {
                AddBlanks(1);
                return;
            }
        }
        else
        {
            int remainder = itemCount % targetWidth;
            if (itemCount > 0 && remainder == 0)
            {
                return;
            }
            AddBlanks(targetWidth - remainder);
        }
    }
    void AddBlanks( int numBlanks)
    {
        for (int i = 0; i < numBlanks; i++)
        {
            AddItem(ItemType.None);
        }
    }
    public void OnHoverItem(TargetItemIcon itemIcon)
    {
        // Only hovering a None-typed icon, such as the action icon, highlights every tracked item
        // icon in the row.
        if(itemIcon.itemType == ItemType.None)
        {
            foreach(TargetItemIcon icon in itemIconList)
            {
                icon.highlightAnimator.isHighlighted = true;
            }
        }
    }
    public void OnHoverOutItem(TargetItemIcon itemIcon)
    {
        if (itemIcon.itemType == ItemType.None)
        {
           foreach(TargetItemIcon icon in itemIconList)
            {
                icon.highlightAnimator.isHighlighted = false;
            }
        }
    }
}
