using System;
using UnityEngine;

/// <summary>
/// Selection panel cell for one sell category: how many needs of that category are satisfied,
/// as "happy/total", for a house or for the houses linked to a market. Needs still locked for a
/// house are not counted.
/// </summary>
public class HappinessSummaryItem : GridItem
{
	[NonSerialized]
	public ItemType displayCategory;

	public void LoadHouse(House house)
	{
		int happy = 0;
		int total = 0;
		CountNeeds(house, ref happy, ref total);
		ShowCount(happy, total);
	}

	public void LoadMarket(Market market)
	{
		int happy = 0;
		int total = 0;
		foreach (House house in market.linkedHouses)
		{
			CountNeeds(house, ref happy, ref total);
		}
		ShowCount(happy, total);
	}

	void CountNeeds(House house, ref int happy, ref int total)
	{
		if (null == house.itemConsumer || null == house.itemConsumer.resourceValues)
		{
			return;
		}
		foreach (SatisfactionCategory category in Crafting.satisfactionData.Values)
		{
			if (category.displayCategory != displayCategory)
			{
				continue;
			}
			ProgressValueHappiness value;
			if (!house.itemConsumer.resourceValues.TryGetValue(category.requestedGoodsCategory, out value) || null == value || value.isLocked)
			{
				continue;
			}
			total++;
			happy += value.HappinessValue();
		}
	}

	void ShowCount(int happy, int total)
	{
		buttonText.text = TextDisplay.LocalizedNumber(happy) + "/" + TextDisplay.LocalizedNumber(total);
	}
}
