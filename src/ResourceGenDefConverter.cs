/*
 * FullSerializer converter that stores a ResourceGenDef under short keys, with the item type
 * written as its integer enum value. Reading and writing must use the same keys, or values saved
 * earlier stop loading. CreateInstance supplies a blank definition that DoDeserialize then fills.
 */
using System.Collections.Generic;
using System;
using FullSerializer;

public class ResourceGenDefConverter : CustomConverter<ResourceGenDef> {
  public override object CreateInstance(fsData data, System.Type storageType) {
    return new ResourceGenDef();
  }
  protected override fsResult DoSerialize(ResourceGenDef model, Dictionary<string, fsData> serialized) {

    serialized["item"] = new fsData((int)model.itemType);
    serialized["c"] = new fsData(model.capacity);
    serialized["s"] = new fsData(model.scale);
    serialized["d"] = new fsData(model.density);
    serialized["s2"] = new fsData(model.secondaryScale);
    serialized["t2"] = new fsData(model.secondaryThreshold);

    return fsResult.Success;
  }

  protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref ResourceGenDef model) {
    var result = fsResult.Success;

    fsData itemData;
    // The item type is read only when it is present as an integer; otherwise it keeps the default
    // from CreateInstance.
    if (data.TryGetValue("item", out itemData) && itemData.IsInt64) {
      model.itemType = (ItemType)itemData.AsInt64;
    }

    // Each remaining field is read straight into the model's field through DeserializeMember.
    DeserializeMember<int>(data, null, "c", out model.capacity);
    DeserializeMember<int>(data, null, "s", out model.scale);
    DeserializeMember<int>(data, null, "d", out model.density);
    DeserializeMember<int>(data, null, "s2", out model.secondaryScale);
    DeserializeMember<int>(data, null, "t2", out model.secondaryThreshold);
    return result;
  }
}
