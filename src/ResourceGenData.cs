using System;

/// <summary>
/// Resource generation settings for one item as the map generator uses them, built from a
/// ResourceGenDef and saved with the map. A column gets the resource where the noise at
/// ((x + offsetX) / scale, (z + offsetZ) / scale) reaches threshold; a secondary noise layer with
/// its own threshold applies when secondaryThreshold is above 0.
/// </summary>
[Serializable]
public class ResourceGenData
{
    public ItemType itemType;
    public int capacity;
    public float threshold;
    public float scale;
    public float secondaryThreshold;
    public float secondaryScale;
    public float offsetX;
    public float offsetZ;
    public float offsetX2;
    public float offsetZ2;
    /// <summary>
    /// 0 for records saved before offsets were noise-space offsets (see
    /// BlockManager.TestForItemSource); records made now are version 1.
    /// </summary>
    public int version;

    public ResourceGenData()
    {
    }

    /// <summary>
    /// density is the share of the noise range above the threshold in percent; overrideAdjustment
    /// scales it (0 is the def's own spread, -1 none, +1 double). The secondary threshold is stored
    /// in the def as a percentage.
    /// </summary>
    public ResourceGenData(ResourceGenDef def)
    {
        itemType = def.itemType;
        capacity = def.capacity;
        threshold = 1f - (def.density / 100f) * (1f + def.overrideAdjustment);
        scale = def.scale;
        secondaryThreshold = def.secondaryThreshold / 100f;
        secondaryScale = def.secondaryScale;
    }

    /// <summary>
    /// Draws the four noise offsets from random, in noise space within the noise's 256 period.
    /// </summary>
    public void RandomizeOffset(Random random)
    {
        offsetX = (float)(random.NextDouble() * 256.0);
        offsetZ = (float)(random.NextDouble() * 256.0);
        offsetX2 = (float)(random.NextDouble() * 256.0);
        offsetZ2 = (float)(random.NextDouble() * 256.0);
    }
}
