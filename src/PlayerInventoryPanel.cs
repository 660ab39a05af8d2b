using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window with every item the player has in the shared inventory, as a grid of icons with counts.
/// It redraws while open whenever the shared inventory was recalculated (isStale).
/// </summary>
public class PlayerInventoryPanel : MenuPanel
{
	public LayoutGroup itemGrid;

	[NonSerialized]
	public bool isStale;

	public override void Show()
	{
		UpdateDisplay();
		base.Show();
	}

	void Update()
	{
		if (isStale)
		{
			UpdateDisplay();
		}
	}

	/// <summary>
	/// Items in ItemType order, leaving out those with nothing in stock.
	/// </summary>
	void UpdateDisplay()
	{
		Menu.ClearGrid(itemGrid);
		foreach (KeyValuePair<ItemType, int> kvp in GameManager.Instance.sharedInventory.items.OrderBy(kvp => kvp.Key))
		{
			if (kvp.Value <= 0)
			{
				continue;
			}
			PlayerInventoryItem item = Menu.AddPlayerInventoryGridItem(itemGrid);
			item.LoadItem(kvp.Key, kvp.Value);
		}
		isStale = false;
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalExclusiveDismissable;
	}
}
