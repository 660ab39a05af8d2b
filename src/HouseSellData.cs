/// <summary>
/// How one item sells to houses: the coin and amount paid, the sell category (the market group it
/// is sold under) and the satisfaction category it fills, how long it lasts and the house level
/// it needs.
/// </summary>
public class HouseSellData
{
	public ItemType itemType;
	public ItemType coinType;
	public int goldValue;
	public ItemType satisfactionCategory;
	public float happinessDuration;
	public float consumptionDuration;
	public int minHouseLevel;

	public ItemType sellCategory { get; private set; }

	/// <summary>
	/// The market type that supplies the sell category in the current game, or BuildingType.None
	/// when no market does.
	/// </summary>
	public BuildingType derivedSellBuilding
	{
		get
		{
			if (sellCategory != ItemType.None)
			{
				foreach (BuildingType marketType in Crafting.marketTypes)
				{
					if (Data.IsCategorySuppliedByMarketType(sellCategory, marketType))
					{
						return marketType;
					}
				}
			}
			return BuildingType.None;
		}
	}

	/// <summary>An item without a sell category is not sold to houses.</summary>
	public bool isSellable
	{
		get { return sellCategory != ItemType.None; }
	}

	public HouseSellData(ItemType itemType)
	{
		this.itemType = itemType;
		coinType = ItemType.Gold;
		sellCategory = ItemType.None;
		satisfactionCategory = ItemType.None;
	}

	public void SetSellCategory(ItemType category)
	{
		sellCategory = category;
	}

	public HouseSellData DeepCopy()
	{
		HouseSellData copy = new HouseSellData(itemType);
		copy.coinType = coinType;
		copy.goldValue = goldValue;
		copy.satisfactionCategory = satisfactionCategory;
		copy.happinessDuration = happinessDuration;
		copy.consumptionDuration = consumptionDuration;
		copy.minHouseLevel = minHouseLevel;
		copy.sellCategory = sellCategory;
		return copy;
	}
}
