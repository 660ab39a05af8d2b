/*
 * Per-item resource generation settings, all stored as ints. The float constructors turn a
 * threshold into density as round((1 - threshold) * 100), so 0.7 gives 30, and a secondary
 * threshold as round(value * 100), so 0.25 gives 25. Scales are rounded to the nearest int. The
 * shorter constructor leaves the secondary fields at 0, and the copy constructor copies every
 * field.
 */
using UnityEngine;

public class ResourceGenDef {

  public ItemType itemType;

  public int capacity;
  public int density;
  public int scale;
  public int secondaryThreshold;
  public int secondaryScale;

  public float overrideAdjustment;

  public ResourceGenDef() {

  }

  public ResourceGenDef(ResourceGenDef defToCopy) {
    itemType = defToCopy.itemType;
    capacity = defToCopy.capacity;
    density = defToCopy.density;
    scale = defToCopy.scale;
    secondaryThreshold = defToCopy.secondaryThreshold;
    secondaryScale = defToCopy.secondaryScale;
    overrideAdjustment = defToCopy.overrideAdjustment;
  }

  public ResourceGenDef(ItemType itemType, int capacity, float threshold, float scale) {
    this.itemType = itemType;
    this.capacity = capacity;
    this.density = Mathf.RoundToInt((1f-threshold)*100);
    this.scale = Mathf.RoundToInt(scale);

    secondaryThreshold = 0;
    secondaryScale = 0;
  }

  public ResourceGenDef(ItemType itemType, int capacity, float threshold, float scale, float secondaryThreshold, float secondaryScale) {
    this.itemType = itemType;
    this.capacity = capacity;
    this.density = Mathf.RoundToInt((1f-threshold)*100);
    this.scale = Mathf.RoundToInt(scale);
    this.secondaryThreshold = Mathf.RoundToInt(secondaryThreshold*100);
    this.secondaryScale = Mathf.RoundToInt(secondaryScale);
  }
}
