using System.Collections.Generic;

/// <summary>
/// Counts per item type (costs, inventories of the player, research). Only non-zero counts are
/// held: an entry whose count reaches zero is removed. Entries keep the order they were first
/// added in.
/// </summary>
public class ItemList
{
	public readonly Dictionary<ItemType, int> items;

	public ItemList()
	{
		items = new Dictionary<ItemType, int>(new ItemEqualityComparer());
	}

	/// <summary>
	/// A negative count subtracts; the entry goes when its count comes to zero.
	/// </summary>
	public void AddItem(ItemType type, int count)
	{
		if (count == 0)
		{
			return;
		}
		int current;
		items.TryGetValue(type, out current);
		int next = current + count;
		if (next == 0)
		{
			items.Remove(type);
		}
		else
		{
			items[type] = next;
		}
	}

	public void AddItemCount(ItemCount itemCount)
	{
		AddItem(itemCount.itemType, itemCount.count);
	}

	public void AddList(ItemList other)
	{
		foreach (KeyValuePair<ItemType, int> pair in other.items)
		{
			AddItem(pair.Key, pair.Value);
		}
	}

	public void AddList(IEnumerable<ItemCount> other)
	{
		foreach (ItemCount itemCount in other)
		{
			AddItem(itemCount.itemType, itemCount.count);
		}
	}

	/// <summary>
	/// Removes at most what the list holds; removing the whole count removes the entry.
	/// </summary>
	public void RemoveItem(ItemType type, int count)
	{
		int current;
		if (!items.TryGetValue(type, out current))
		{
			return;
		}
		int remaining = current - count;
		if (remaining <= 0)
		{
			items.Remove(type);
		}
		else
		{
			items[type] = remaining;
		}
	}

	public void RemoveAll(ItemType type)
	{
		items.Remove(type);
	}

	public void Clear()
	{
		items.Clear();
	}

	public bool Contains(ItemType type)
	{
		return items.ContainsKey(type);
	}

	public int Count(ItemType type)
	{
		int count;
		items.TryGetValue(type, out count);
		return count;
	}

	/// <summary>
	/// The sum of all counts.
	/// </summary>
	public int Count()
	{
		int total = 0;
		foreach (int count in items.Values)
		{
			total += count;
		}
		return total;
	}

	/// <summary>
	/// The sum of the counts of every item that matches the filter (a plain item matches itself).
	/// </summary>
	public int CountFilter(ItemType filter)
	{
		int total = 0;
		foreach (KeyValuePair<ItemType, int> pair in items)
		{
			if (Item.MatchesFilterCache(pair.Key, filter))
			{
				total += pair.Value;
			}
		}
		return total;
	}

	/// <summary>
	/// A new list, so the caller may change this ItemList while walking it.
	/// </summary>
	public List<ItemCount> ItemCountList()
	{
		List<ItemCount> result = new List<ItemCount>(items.Count);
		foreach (KeyValuePair<ItemType, int> pair in items)
		{
			result.Add(new ItemCount(pair.Key, pair.Value));
		}
		return result;
	}
}
