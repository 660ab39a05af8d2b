/*
 * A value record naming a target id, an item type and an amount for a resource removal. Fields are
 * assigned once through the constructor.
 */
using UnityEngine;

public struct QueuedResourceRemoval
{
    public uint targetId;
    public ItemType itemType;
    public int removalAmount;

    public QueuedResourceRemoval(uint targetId, ItemType itemType, int removalAmount)
    {
        this.targetId = targetId;
        this.itemType = itemType;
        this.removalAmount = removalAmount;
    }
}
