/*
 * A logic structure that sets its boolean output from a selectable gate type. On each received
 * value, Not inverts the incoming value directly. Every other gate recomputes the output from the
 * current boolean values of its parent links, skipping links marked as setters or pushers. The
 * gate type is saved under "gateType" and restored before the base data when loading or pasting.
 */
using UnityEngine;

public class LogicProcessorBooleanFunctions : LogicStructure
{
    public PropertyItem<LogicGateType> logicGateType;

    public LogicProcessorBooleanFunctions(WorldEntity e)
    {
        entity = e;
        AddPropertyBool();
        // New gates start as Or.
        this.logicGateType = new PropertyItem<LogicGateType>(LogicGateType.Or);
    }

    protected override void ReceiveValue(float valueToProcess)
    {
        // Not looks only at the incoming value, not at the parents.
        if (logicGateType.value == LogicGateType.Not)
        {
            boolValue.ChangeValue(!IsTrue(valueToProcess));
            return;
        }

        EvalFromParents();
    }

    private void EvalFromParents()
    {
        boolValue.ChangeValue(AssessBoolFromParents());
    }

    // if the gate has no parents, it keeps its value
    private bool AssessBoolFromParents()
    {
        // Without parents the output keeps its current value, whatever the gate type.
        if (parentLinks == null || parentLinks.Count == 0)
        {
            return currentBoolValue;
        }
        switch (logicGateType.value)
        {
            // None, and any gate type not listed, keeps the current value.
            default:
                return currentBoolValue;
            case LogicGateType.And:
                return AreAllParentValuesOn();
            case LogicGateType.Not:
                return !AreAnyParentValuesOn();
            case LogicGateType.Or:
                return AreAnyParentValuesOn();
            case LogicGateType.Nand:
                return !AreAllParentValuesOn();
            case LogicGateType.Nor:
                return !AreAnyParentValuesOn();
            // Xor is true when the counted parents are mixed: on, on, off gives true, while on,
            // on, on gives false; Xnor gives the opposite.
            case LogicGateType.Xor:
                return !DoAllParentValuesMatch();
            case LogicGateType.Xnor:
                return DoAllParentValuesMatch();
        }
    }

    private bool AreAllParentValuesOn()
    {
        if (parentLinks == null || parentLinks.Count == 0)
        {
            return currentBoolValue;
        }
        // Setter and pusher links are ignored, so if every parent is one of them, the result is
        // true here and false in AreAnyParentValuesOn.
        foreach (var i in parentLinks)
        {
            if (i.isSetter || i.isPusher)
            {
                continue;
            }
            else if (!i.currentBoolValue)
            {
                return false;
            }
        }
        return true;
    }

    private bool AreAnyParentValuesOn()
    {
        if (parentLinks == null || parentLinks.Count == 0)
        {
            return currentBoolValue;
        }
        foreach (var i in parentLinks)
        {
            if (i.isSetter || i.isPusher)
            {
                continue;
            }
            else if (i.currentBoolValue)
            {
                return true;
            }
        }
        return false;
    }

    private bool DoAllParentValuesMatch()
    {
        // An empty list, or one with only setters and pushers, also counts as matching, because t
        // and total both stay 0.
        if (parentLinks == null)
        {
            return true;
        }
        int t = 0;
        int total = 0;
        foreach (var i in parentLinks)
        {
            if (i.isSetter || i.isPusher)
            {
                continue;
            }
            total++;
            if (i.currentBoolValue)
            {
                t++;
            }
        }
        return (t == 0 || t == total);
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddProperty("gateType", logicGateType.value.ToString());
    }

    public override void LoadFromData(StructureData data)
    {
        // Defaults to None, and a gate of None keeps its current output on every input.
        LogicGateType gateType = LogicGateType.None;
        data.TryGetEnumProperty("gateType", ref gateType);
        // Set before base.LoadFromData, so the gate type is already in place while the base class
        // restores its data.
        this.logicGateType.InitializeValue(gateType);
        base.LoadFromData(data);
    }

    public override void PasteData(StructureData data)
    {
        LogicGateType gateType = LogicGateType.None;
        data.TryGetEnumProperty("gateType", ref gateType);
        this.logicGateType.InitializeValue(gateType);
        base.PasteData(data);
    }
}
