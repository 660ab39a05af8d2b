using UnityEngine;

/// <summary>
/// A clock: while active, each time maxTime seconds of game time have passed it flips its bool,
/// which sends the new value to its children. With an active state, a received value switches it on
/// (above 0) or off.
/// </summary>
public class LogicProcessorTimer : LogicStructure
{
    public PropertyItem<float> maxTime;

    /// <summary>
    /// Game time counted since the last flip; saved, so a load resumes the count.
    /// </summary>
    public float elapsedTime;

    public LogicProcessorTimer(WorldEntity e)
    {
        entity = e;
        AddPropertyBool();
        // A new timer flips once per second.
        maxTime = new PropertyItem<float>(1f);
    }

    /// <summary>
    /// The clock advances before the base step, so a flip is sent in the same tick. A duration of 0
    /// or less flips every tick.
    /// </summary>
    public override void UpdateLogicSimulation()
    {
        if (isActive)
        {
            elapsedTime += TimeManager.deltaGameTime;
            if (elapsedTime >= maxTime.value)
            {
                elapsedTime = 0f;
                boolValue.ChangeValue(!boolValue.value);
            }
        }
        base.UpdateLogicSimulation();
    }

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddFloat("maxTime", maxTime.value);
        d.AddFloat("elapsed", elapsedTime);
    }

    public override void LoadFromData(StructureData data)
    {
        LoadDuration(data);
        elapsedTime = data.FloatProperty("elapsed");
        base.LoadFromData(data);
    }

    public override void PasteData(StructureData data)
    {
        LoadDuration(data);
        base.PasteData(data);
    }

    /// <summary>
    /// Data without a duration keeps the current one.
    /// </summary>
    private void LoadDuration(StructureData data)
    {
        float duration;
        if (data.TryGetFloat("maxTime", out duration))
        {
            maxTime.InitializeValue(duration);
        }
    }
}
