/*
 * Pairs an item type with an amount and writes the type to XML as a string through Item.Serialized
 * and Item.Deserialized. Ordering compares only the count, so different types with equal amounts
 * compare as equal.
 */
using System;
using System.Xml.Serialization;

[Serializable]
public struct ItemCount : IComparable
{
    public ItemType itemType;

    [XmlElement("itemType")]
    public string serializedItemType { get { return Item.Serialized(itemType); } set { itemType = Item.Deserialized(value); } }

    public int count;

    public ItemCount(ItemType type, int amount)
    {
        itemType = type;
        count = amount;
    }
    public static ItemCount zero
    {
        get { return new ItemCount(ItemType.None, 0); }
    }

    public override string ToString()
    {
        return itemType + " " + count;
    }

    public int CompareTo(object other)
    {
        // Null sorts before any ItemCount, and a non-ItemCount argument throws ArgumentException.
        if (other == null) return 1;

        if (other is ItemCount)
            return CompareTo((ItemCount)other);

        throw new System.ArgumentException("Object is not an ItemCount");
    }

    public int CompareTo(ItemCount other)
    {
        return count.CompareTo(other.count);
    }
}
