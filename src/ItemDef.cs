/*
 * Holds display data and an enabled flag for one item type; DeepCopy builds a new definition that
 * shares the same sprite and texture references.
 */
using UnityEngine;

public class ItemDef
{
    public ItemType type;
    public bool enabled;
    public Sprite sprite;
    public Texture physicalItemTexture;

    public ItemDef(ItemType t)
    {
        type = t;
        enabled = true;
    }

    public ItemDef DeepCopy()
    {
        return new ItemDef(type)
        {
            enabled = enabled,
            sprite = sprite,
            physicalItemTexture = physicalItemTexture
        };
    }
}
