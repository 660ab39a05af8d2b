using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's income: one row per currency with the amount held and the average change per
/// minute over the recent economy snapshots. GameManager redraws it at each snapshot while it is
/// open.
/// </summary>
public class ProductionChartPanel : MenuListPanel
{
	List<ItemLabelButton> rows;

	public override void Show()
	{
		UpdateProductionDisplay();
		base.Show();
	}

	public void UpdateProductionDisplay()
	{
		if (null == rows || rows.Count != Crafting.currencies.Count)
		{
			ClearListItems();
			rows = new List<ItemLabelButton>();
			foreach (ItemType t in Crafting.currencies)
			{
				ItemLabelButton row = GetGenericItem<ItemLabelButton>(listItemPrefab);
				row.LoadItem(t);
				rows.Add(row);
			}
		}
		foreach (ItemLabelButton row in rows)
		{
			ItemType t = row.loadedItem;
			int count = GameManager.Instance._playerInventory.Count(t);
			int perMinute = EconomyTracker.GetHistory(t).AveragePerMinute();
			// e.g. "Gold: 1.2k (+35 / 1 min)"
			row.label.text = TextDisplay.GetLabel(t) + ": " + TextDisplay.CompressedNumber(count) +
				" (" + TextDisplay.SignedInt(perMinute) + " / " + TextDisplay.Minutes(1) + ")";
		}
	}
}
