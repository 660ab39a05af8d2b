/*
 * Copies a received value to the float output only when it differs from the current output, so
 * repeated values cause no change.
 */
using UnityEngine;

public class LogicProcessorDelta : LogicStructure
{
    public LogicProcessorDelta(WorldEntity e)
    {
        entity = e;
    }

    protected override void ReceiveValue(float valueToProcess)
    {
        if (valueToProcess != this.floatValue.value)
        {
            this.floatValue.ChangeValue(valueToProcess);
        }
    }
}
