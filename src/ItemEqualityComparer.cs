using System.Collections.Generic;

/// <summary>
/// Compares by value without boxing, for use as a dictionary or set key.
/// </summary>
public class ItemEqualityComparer : IEqualityComparer<ItemType>
{
	public bool Equals(ItemType a, ItemType b)
	{
		return a == b;
	}

	public int GetHashCode(ItemType obj)
	{
		return (int) obj;
	}
}
