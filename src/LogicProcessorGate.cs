using UnityEngine;

/// <summary>
/// Passes each received value on to its children while the gate is open and drops it while closed.
/// Activating it by hand opens or closes the gate.
/// </summary>
public class LogicProcessorGate : LogicStructure
{
    public PropertyItem<bool> isGateOpen;

    public LogicProcessorGate(WorldEntity e)
    {
        entity = e;
        AddPropertyFloat();
        isGateOpen = new PropertyItem<bool>();
    }

    protected override void ReceiveValue(float valueToProcess)
    {
        if (isGateOpen.value)
        {
            floatValue.ChangeValue(valueToProcess);
        }
    }

    protected override void Toggle()
    {
        isGateOpen.ChangeValue(!isGateOpen.value);
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddBool("gateOpen", isGateOpen.value);
    }

    public override void LoadFromData(StructureData data)
    {
        isGateOpen.InitializeValue(data.BoolProperty("gateOpen"));
        base.LoadFromData(data);
    }

    public override void PasteData(StructureData data)
    {
        isGateOpen.InitializeValue(data.BoolProperty("gateOpen"));
        base.PasteData(data);
    }
}
