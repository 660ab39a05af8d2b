using UnityEngine;

/// <summary>
/// Sensor on a path node that tracks carriers passing through it. With OnAgentEntered its bool is
/// true while a matching carrier is on the node; with OnAgentLeft it is true once the carrier has
/// left. A carrier matches when the trigger is active, its tag meets the signal tag filter, and its
/// type or one of its items matches the item filter (any carrier when the filter is None).
/// </summary>
public class AgentTrigger : SensorStructure
{
    public PropertyItem<AgentTriggerType> agentTriggerType;
    public PropertyItem<ItemType> itemFilter;

    protected override void Awake()
    {
        base.Awake();
        agentTriggerType = new PropertyItem<AgentTriggerType>(OnPropertyChanged);
        agentTriggerType.InitializeValue(AgentTriggerType.OnAgentEntered);
        itemFilter = new PropertyItem<ItemType>(OnPropertyChanged);
        logicStructure.AddPropertyBool();
    }

    public void EvalForOnAgentEntered(ItemConveyor agent)
    {
        if (MatchesAgent(agent))
        {
            logicStructure.boolValue.ChangeValue(agentTriggerType.value == AgentTriggerType.OnAgentEntered);
        }
    }

    public void EvalForOnAgentLeft(ItemConveyor agent)
    {
        if (MatchesAgent(agent))
        {
            logicStructure.boolValue.ChangeValue(agentTriggerType.value == AgentTriggerType.OnAgentLeft);
        }
    }

    bool MatchesAgent(ItemConveyor agent)
    {
        if (!IsActive() || null == agent || agentTriggerType.value == AgentTriggerType.None)
        {
            return false;
        }
        if (!agent.MatchesTagRequirement(signalTagFilter))
        {
            return false;
        }
        ItemType filter = itemFilter.value;
        if (filter == ItemType.None)
        {
            return true;
        }
        return Item.MatchesFilterCache(agent.type, filter)
            || (null != agent.inventory && agent.inventory.HasItemWithFilter(filter));
    }

    #region Properties

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddProperty("triggerType", agentTriggerType.value.ToString());
        d.AddItem("itemFilter", itemFilter.value);
    }

    protected override void LoadFromData(StructureData data)
    {
        agentTriggerType.TryInitEnumFromProperty(data.GetProperty("triggerType"));
        itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
        base.LoadFromData(data);
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        agentTriggerType.TryInitEnumFromProperty(data.GetProperty("triggerType"));
        itemFilter.InitializeValue(data.ItemForProperty("itemFilter"));
    }

    #endregion
}
