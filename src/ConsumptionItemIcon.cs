using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Icon of one item that satisfies a need. Selected marks the item being consumed: the others are
/// dimmed while one is selected.
/// </summary>
public class ConsumptionItemIcon : ItemIcon
{
	/// <summary>
	/// Adds one icon per component item of the category under parent (from
	/// PrefabManager.consumptionItemIcon), and to icons when it is given.
	/// </summary>
	public static void AddCategoryComponents(SatisfactionCategory category, Transform parent, List<ConsumptionItemIcon> icons)
	{
		foreach (ItemType t in category.componentItems)
		{
			ConsumptionItemIcon icon = Object.Instantiate<ConsumptionItemIcon>(PrefabManager.Instance.consumptionItemIcon, parent);
			icon.transform.localScale = Vector3.one;
			icon.LoadItem(t);
			if (null != icons)
			{
				icons.Add(icon);
			}
		}
	}

	public override void SetSelectionState(bool nextState)
	{
		base.SetSelectionState(nextState);
		itemIcon.color = nextState ? Color.white : Color.gray;
	}
}
