/*
 * Lists the sellable entries of Crafting.houseSellData, sorted by name, sell category, or coin
 * type then value. Show builds that list only on its first call and sorts by category only while
 * no method is set, so later shows keep the current rows. Each sort button sets the method and
 * rebuilds every row through SortAndDisplay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class EconomyPanel : MenuListPanel
{
    public EconomySortMethod currentSortMethod = EconomySortMethod.None;
    public List<HouseSellData> itemSaleData;

    // Show the economy panel
    public override void Show()
    {
        base.Show();

        // Populate the items that can be sold
        if (null == itemSaleData)
        {
            itemSaleData = new List<HouseSellData>();
            foreach(KeyValuePair<ItemType, HouseSellData> kvp in Crafting.houseSellData)
            {
                if (kvp.Value.isSellable)
                {
                    itemSaleData.Add(kvp.Value);
                }
            }
        }
        if (EconomySortMethod.None == currentSortMethod)
        {
            currentSortMethod = EconomySortMethod.Fulfillment;
            SortAndDisplay();
        }
    }

    private void SortAndDisplay()
    {
        List<HouseSellData> newSortedItems = null;
        if (currentSortMethod == EconomySortMethod.Name)
        {
            newSortedItems = itemSaleData.OrderBy(x => TextDisplay.GetLabel(x.itemType)).ToList();
        }
        else if (currentSortMethod == EconomySortMethod.Fulfillment)
        {
            // OrderBy is stable, so entries with equal keys keep their houseSellData order.
            newSortedItems = itemSaleData.OrderBy(x => x.sellCategory).ToList();
        }
        else if (currentSortMethod == EconomySortMethod.SellValue)
        {
            // Groups by coin type enum order, then ascending gold value within each coin.
            newSortedItems = itemSaleData.OrderBy(x => x.coinType).ThenBy(x => x.goldValue).ToList();
        }
        // Any other method, such as None, leaves the current rows untouched.
        if(null != newSortedItems)
        {
            // The first build has nothing to clear; later builds empty both the grid and listItems
            // before adding rows.
            if (null == listItems)
            {
                listItems = new List<InteractiveMenuElement>();
            }
            else
            {
                Menu.ClearGrid(listItemGrid);
                listItems.Clear();
            }
            foreach (HouseSellData saleItem in newSortedItems)
            {
                // The cast throws unless the panel's list item is an EconomyListItem.
                EconomyListItem newItem = (EconomyListItem)GetListItem();
                newItem.LoadData(saleItem);
            }
        }
    }

    public void OnSortNamePressed()
    {
        currentSortMethod = EconomySortMethod.Name;
        SortAndDisplay();
    }
    public void OnSortCategoryPressed()
    {
        currentSortMethod = EconomySortMethod.Fulfillment;
        SortAndDisplay();
    }
    public void OnSortValuePressed()
    {
        currentSortMethod = EconomySortMethod.SellValue;
        SortAndDisplay();
    }
}
