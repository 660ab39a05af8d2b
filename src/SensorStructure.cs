/*
 * A logic block that watches the nav node at its own position plus a stored offset, by adding
 * itself to that node's sensors list. Changing the offset fires OnSensorOffsetChanged, which links
 * to the new node. For that reason every setter unregisters from the old node first. Links are
 * also made on cursor placement and after loading finishes, and they are removed on removal from
 * the game.
 */
using UnityEngine;
using System.Collections.Generic;

public class SensorStructure : LogicBlockStructure
{
    public PropertyItem<GridPos> sensorOffset;

    protected override void Awake()
    {
        base.Awake();
        InitLogic();

        logicStructure.activeState = new PropertyItem<bool>(OnPropertyChanged);
        logicStructure.activeState.InitializeValue(true);
        sensorOffset = new PropertyItem<GridPos>(OnSensorOffsetChanged);
    }

    #region Properties

    public override void GetData(StructureData d)
    {
        base.GetData(d);
        d.AddPosition("offset", sensorOffset.value);
    }

    protected override void LoadFromData(StructureData data)
    {
        base.LoadFromData(data);
        sensorOffset.InitializeValue(data.PosForProperty("offset"));
    }

    protected override void PasteData(StructureData data)
    {
        base.PasteData(data);
        sensorOffset.InitializeValue(data.PosForProperty("offset"));
    }

    private void OnSensorOffsetChanged()
    {
        LinkToOffset();
    }

    #endregion

    #region Setup

    protected override void OnCreatedFromCursor(StructureType type)
    {
        base.OnCreatedFromCursor(type);
        LinkToOffset();
    }

    public override void FinalizeLoadFromData()
    {
        base.FinalizeLoadFromData();
        LinkToOffset();
    }

    #endregion

    #region SensorOffset


    public void SetOffsetFromWorld(GridPos worldPosition)
    {
        // Must run before the change: afterwards LinkedNavNode would already point at the new
        // node. Example: block (5,0,3) and world (7,0,3) store offset (2,0,0).
        RemoveFromOffset();
        sensorOffset.ChangeValue(worldPosition.Minus(block.Position));
    }

    public void SetOffset(GridPos localOffset)
    {
        RemoveFromOffset();
        sensorOffset.ChangeValue(localOffset);
    }

    protected virtual void RemoveFromOffset()
    {
        NavData node = LinkedNavNode();
        if (null != node)
        {
            if (null != node.sensors)
            {
                node.sensors.Remove(this);
            }
        }
    }

    protected virtual void LinkToOffset()
    {
        NavData node = LinkedNavNode();
        // With no node at the target the sensor is left unlinked and only logs.
        if (null == node)
        {
            // this is bad
            Debug.Log("NO NODE: Unable to link to offset at " + sensorOffset);
            Debug.Log("   global pos: " + block.Position.Offset(sensorOffset.value));
            return;
        }

        if (null == node.sensors)
        {
            node.sensors = new List<SensorStructure>();
        }

        node.sensors.Add(this);
    }

    NavData LinkedNavNode()
    {
        return NavManager.Instance.GetData(block.Position.Offset(sensorOffset.value));
    }

    public override void RemoveFromGame(bool updateMetadata)
    {
        // The node list is only touched when metadata is being updated.
        if (updateMetadata)
        {
            RemoveFromOffset();
        }

        base.RemoveFromGame(updateMetadata);
    }

    #endregion

}
