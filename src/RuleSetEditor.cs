/*
 * Defines two data holders: SaleData, which carries an item's price, category and consumption
 * values, and SatisfactionCategory, which groups component items under a requested goods category.
 */
using UnityEngine;
using System.Collections.Generic;

public class SaleData
{
    public ItemType itemType;
    public ItemType currencyType;
    public int currencyAmount;
    public ItemType sellCategory;
    public float categoryFulfillment;
	public float consumptionTime;
    public int marketTier;
	
	public SaleData(ItemType currencyType, int currencyAmount, ItemType sellCategory, float categoryFulfillment, float consumptionTime, int inMarketTier)
	{
		this.currencyType = currencyType;
		this.currencyAmount = currencyAmount;
		this.sellCategory = sellCategory;
		this.categoryFulfillment = categoryFulfillment;
		this.consumptionTime = consumptionTime;
        this.marketTier = inMarketTier;
	}
}

public class SatisfactionCategory
{
	public ItemType requestedGoodsCategory;
    public ItemType displayCategory;
    public int minHouseUpgrades;
    /// <summary>
    /// Readonly, so it can be assigned only in the constructors.
    /// </summary>
    public readonly List<ItemType> componentItems;
	
	public SatisfactionCategory()
	{
        componentItems = new List<ItemType>();
	}
	
	public SatisfactionCategory(ItemType requestedGoodsCategory, ItemType displayCategory, int minHouseLevel, params ItemType[] componentItems)
    {
        this.requestedGoodsCategory = requestedGoodsCategory;
        this.displayCategory = displayCategory;
        // For example, a minimum house level of 3 is stored as 2 upgrades.
        this.minHouseUpgrades = minHouseLevel - 1; // Ignore first level upgrade.

        this.componentItems = new List<ItemType>(componentItems);

        // When no component items are given, the requested category becomes its own sole
        // component; otherwise the given items are copied into a new list.
        if (componentItems == null || !System.Linq.Enumerable.Any(componentItems))
        {
            this.componentItems = new List<ItemType>() { requestedGoodsCategory };
        }
        else
        {
            this.componentItems = new List<ItemType>(componentItems);
        }
    }
}
