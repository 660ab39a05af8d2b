using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Saved representation of an item source: its id, its resource item and its one resource slot.
/// Growth and charges are stored as properties.
/// </summary>
[Serializable]
public class ItemSourceData : PropertyList
{
    [XmlAttribute("id")]
    public uint targetID;

    [XmlAttribute("t")]
    public ItemType item;

    [XmlArray("i")]
    public List<ItemSlot> inventory;
}
