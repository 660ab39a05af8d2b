/*
 * Sets the float output to 1 each time TriggerOutput is called.
 */
using UnityEngine;

public class LogicProcessorConnector : LogicStructure
{
    public void TriggerOutput()
    {
        this.floatValue.ChangeValue(1f);
    }
}
