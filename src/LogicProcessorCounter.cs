/*
 * Counts received values: each one adds 1 to the float output, whatever the value.
 */
using UnityEngine;

public class LogicProcessorCounter : LogicStructure
{
    public LogicProcessorCounter(WorldEntity e)
    {
        entity = e;
    }

    protected override void ReceiveValue(float valueToProcess)
    {
        this.floatValue.ChangeValue(floatValue.value + 1);
    }
}
