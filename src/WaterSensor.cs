/*
 * On each logic step it publishes the water fill of its own block, or 0 with no water column, as
 * its float value. Steps are skipped while paused, and the value is only pushed when it differs
 * from the last one published.
 */
using UnityEngine;

public class WaterSensor : LogicBlockStructure
{
    float lastDisplayedValue;

    protected override void Awake()
    {
        base.Awake();

        logicStructure = new LogicStructure(this);
        logicStructure.AddPropertyFloat();
    }

    public override void UpdateLogicSimulation()
    {
        if (TimeManager.isPaused == true)
        {
            return;
        }

        float newValue = 0;

        if (null != block.waterColumn)
        {
            newValue = block.waterColumn.fillAmount;
        }
        
        if (newValue != lastDisplayedValue)
        {
            logicStructure.floatValue.ChangeValue(newValue);
            lastDisplayedValue = newValue;
        }
    }
}
