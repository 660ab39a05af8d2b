/*
 * Named set of per-item resource generation definitions, kept in a dictionary keyed with
 * ItemEqualityComparer. RandomizeAndLoad turns the definitions into generation data with offsets
 * drawn from a seeded generator. GetCopy gives a separate copy for editing, and the save-as
 * handler passes the config to the file menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResourceConfig {

  public string localizationKey;
  public string name;
  /// <summary>
  /// Marked NonSerialized, so FullSerializer skips it and a loaded config starts with false.
  /// </summary>
  [System.NonSerialized]
  public bool isEditable;

  public Dictionary<ItemType,ResourceGenDef> resourceGenRecords; // ResourceGenDef

  public ResourceConfig() {
    resourceGenRecords = new Dictionary<ItemType,ResourceGenDef>(new ItemEqualityComparer());
  }

  /// <summary>
  /// Clears target and rebuilds it from records. Offsets come from one generator seeded with
  /// masterSeed and are drawn in key enumeration order, so each item's offset depends on the seed
  /// and on its place in that order.
  /// </summary>
  public static void RandomizeAndLoad(Dictionary<ItemType,ResourceGenDef> records, Dictionary<ItemType,ResourceGenData> target, int masterSeed) {
    System.Random random = RepeatableRandom.SeededInstance(masterSeed);
    target.Clear();
    foreach (ItemType type in records.Keys) {
      ResourceGenDef def = records[type];
      ResourceGenDef adjustedDef = (ResourceGenDef)def;
      ResourceGenData data = new ResourceGenData(adjustedDef);
      data.RandomizeOffset(random);
      data.version = 1;
      target[type] = data;
    }
  }

  /// <summary>
  /// Each definition goes through the copy constructor, so editing the copy leaves this config's
  /// definitions unchanged.
  /// </summary>
  public ResourceConfig GetCopy() {
    ResourceConfig copy = new ResourceConfig();
    foreach (KeyValuePair<ItemType, ResourceGenDef> kvPair in resourceGenRecords) {
      ResourceGenDef def = new ResourceGenDef(kvPair.Value);
      copy.resourceGenRecords[kvPair.Key] = def;
    }
    copy.localizationKey = this.localizationKey;
    copy.isEditable = this.isEditable;

    return copy;
  }

  public void SetAsCustom() {
    localizationKey = "Custom";
  }

  /// <summary>
  /// Replaces any definition already stored for the same item type.
  /// </summary>
  public void Add(ResourceGenDef genDef) {
    resourceGenRecords[genDef.itemType] = genDef;
  }

  public ResourceGenDef DefForItem(ItemType t) {
    ResourceGenDef def;
    // Returns null when no definition exists for the item.
    if (resourceGenRecords.TryGetValue(t, out def)) return def;
    return null;
  }

  public void OnSavePressed(InteractiveMenuElement element) {

  }

  public void OnSaveAsPressed(InteractiveMenuElement element) {
    Menu.Instance.fileMenu.ShowSave(name, FileType.ResourceConfig, Menu.BackToRoot, this);
  }
}
