using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

#region BehaviorData
/// <summary>
/// Saved data for a behavior.  Sub class "componentData" based on their type
/// </summary>
[Serializable]
public class BehaviorData : PropertyList
{
    [XmlAttribute("t")]
    public BehaviorType type;

    [XmlAttribute("c")]
    public BehaviorCategory category;

    [XmlAttribute("isCurrent")]
    public string isCurrent; //set to = "1" if this is the current behavior

    public TargetSavedData targetData; //null unless this behavior var uses the IOwnTargetingParameters interface.

    public BehaviorData subBehavior;    //used by pickup to store what type of pickup building we're going to

    /// <summary>
    /// Returns null for types without a case here and for MoveToPosition saved as a command.
    /// </summary>
    public Behavior NewComponentFromData(ItemAgent agent)
    {
        Behavior component = null;
        switch (type)
        {
            case BehaviorType.DeliverAll: component = DeliverAll.CreateDeliverAll(); break;
            case BehaviorType.DropOffItem: component = DropOffItem.CreateDropOffItem(); break;
            case BehaviorType.EnterBuilding: component = EnterBuilding.CreateEnterBuilding(); break;
            case BehaviorType.HarvestItem: component = HarvestItem.CreateHarvestItem(); break;
            case BehaviorType.MoveToPosition:
                //All move behaviors should be being made automatically by an adjacency command.
                if (category == BehaviorCategory.Command)
                    return null;
                component = MoveToPosition.CreateMoveToPosition();
                break;
            case BehaviorType.PickUpItem: component = PickUpItem.CreatePickUpItem(); break;
            case BehaviorType.SupplyItem: component = SupplyItem.CreateSupplyItem(); break;
            case BehaviorType.SeekItem: component = SeekItem.CreateSeekItem(); break;
            case BehaviorType.DiscardItem: component = DiscardItem.CreateDiscardItem(); break;
            case BehaviorType.PlantItem: component = PlantItem.CreatePlantItem(); break;
            case BehaviorType.HouseDeliver:
                component = HouseDeliver.CreateHouseDeliver();
                break;
        }

        if (component != null)
        {
            // Category must be set before loading, because load steps such as finding a task read
            // it.
            component.category = category; //Assign the category first, because behavior reqs like Find Task will return different things based on this value.
            component.itemAgent = agent;
            // Saved data is applied first, then the extra configuration, which may depend on that
            // loaded state.
            component.PerformLoadFromData(this, agent);
            component.PerformAdditionalLoadConfiguration();
        }

        return component;
    }

    //Create a behavior of the right type based on the save data, and put it on this agent.
    public void LoadBehaviorForAgent(ItemAgent agent)
    {
        //This is a band aid that prevents agents from having 1000s of discard behaviors stacked on them.
        if (this.type == BehaviorType.DiscardItem && agent.CurrentDiscardBehavior() != null)
        {
            Debug.Log("Skipping redundant discard on " + agent);
            return;
        }

        //Create a new component on that agent with that componentData
        var loadBehavior = NewComponentFromData(agent);
        if (loadBehavior != null)
        {
            // Only the exact string "1" marks the current behaviour; null or any other value
            // leaves currentBehavior unchanged.
            if(this.isCurrent != null && this.isCurrent == "1")
                agent.currentBehavior = loadBehavior;
        }
        else
        {
            Debug.LogError("LOADED BEHAVIOR IS NULL " + this.type);
        }
    }
}
#endregion BehaviorData

[Serializable]
public class BehaviorProperty
{
    [XmlAttribute("k")]
    public string key;

    [XmlAttribute("v")]
    public string value;

    public BehaviorProperty() { }

    public BehaviorProperty(string key, string value)
    {
        this.key = key;
        this.value = value;
    }
}
