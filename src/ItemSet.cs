/*
 * Wraps a hash set of item types that starts empty and exposes only membership tests.
 */
using System.Collections.Generic;

public class ItemSet
{
    HashSet<ItemType> internalSet;
    public ItemSet()
    {
        internalSet = new HashSet<ItemType>();
    }

    public bool Contains(ItemType t)
    {
        return internalSet.Contains(t);
    }
}
