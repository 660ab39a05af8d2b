/*
 * A mana pipe piece carrying an integer resistance that starts at 100 when placed by the cursor,
 * is saved and restored under one key, and is read back through compareValue.
 */
using UnityEngine;

public class Resistor : ManaPipeStructure
{
    public PropertyItem<int> resistanceValue;

    protected override void Awake()
    {
        base.Awake();
        resistanceValue = new PropertyItem<int>(UpdateEffect);
    }

    protected override void OnCreatedFromCursor(StructureType type)
    {
        base.OnCreatedFromCursor(type);
        resistanceValue.InitializeValue(100);
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddInt("resistanceValue", resistanceValue.value);
    }

    public int compareValue
    {
        get { return resistanceValue.value; }
    }

    protected override void LoadFromData(StructureData data)
    {
        // The saved resistance is set before the base load runs.
        resistanceValue.InitializeValue(data.IntProperty("resistanceValue"));
        base.LoadFromData(data);
    }
}
