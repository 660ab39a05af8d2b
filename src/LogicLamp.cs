/*
 * Drives a scene light from a logic structure that holds one bool property. The light is on
 * exactly when that value is true, and the same value is reported as the displayed state.
 */
using UnityEngine;

public class LogicLamp : LogicBlockStructure
{
    public Light lampLight;

    protected override void Awake()
    {
        base.Awake();
        logicStructure = new LogicStructure(this);
        logicStructure.AddPropertyBool();
        logicStructure.defaultMessageType = LogicMessageType.NumberValue;
    }

    public override void UpdateDisplay()
    {
        base.UpdateDisplay();
        if(logicStructure.currentBoolValue)
        {
            lampLight.enabled = true;
        }
        else
        {
            lampLight.enabled = false;
        }
    }

    protected override bool DisplayedState()
    {
        return logicStructure.currentBoolValue;
    }
}
