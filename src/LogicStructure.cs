/*
 * Holds the logic-signal state for one world entity: an optional bool or float value, an optional
 * active flag, child and parent link lists, and a queued-send flag. A value change through a
 * PropertyItem callback runs OnValueChanged, which queues a send. The next UpdateLogicSimulation
 * pushes currentValue to every linked child, and each child reacts as a pusher, setter, toggle or
 * plain receiver. Links are saved as grid positions; LoadFromData only stores them, and
 * FinalizeLoadFromData later resolves them into structures, so the blocks at those positions must
 * already exist. RemoveFromGame detaches this structure from both ends of every link.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LogicStructure
{
    [NonSerialized]
    public float currentDisplayedValue;

    /// <summary>
    /// Positions read by LoadFromData, kept only until FinalizeLoadFromData turns them into links
    /// and sets this back to null.
    /// </summary>
    private List<GridPos> tempLinkedStructurePositions;

    [NonSerialized]
    public List<LogicStructure> linkedStructures;

    [NonSerialized]
    public List<LogicStructure> parentLinks;

    /// <summary>
    /// Set by OnValueChanged or ReceivePush and cleared after UpdateLogicSimulation sends; saved as
    /// "qSend", so a pending send survives a save and load.
    /// </summary>
    public bool isQueuedForSend;

    [NonSerialized]
    public bool isSetter;

    [NonSerialized]
    public bool isPusher;

    [NonSerialized]
    public bool isToggle;

    public PropertyItem<bool> boolValue;

    public PropertyItem<float> floatValue;

    public PropertyItem<bool> activeState;

    [NonSerialized]
    public WorldEntity entity;

    public LogicDelegate valueChangeDelegate;

    public LogicMessageType defaultMessageType;

    /// <summary>
    /// A structure without an activeState property counts as active.
    /// </summary>
    public bool isActive
    {
        get
        {
            if (activeState == null)
            {
                return true;
            }
            return activeState.value;
        }
    }

    public float currentValue
    {
        get
        {
            if (boolValue != null)
            {
                if (!boolValue.value)
                {
                    return 0f;
                }
                return 1f;
            }
            if (floatValue != null)
            {
                return floatValue.value;
            }
            return 0f;
        }
    }

    public bool currentBoolValue
    {
        get
        {
            if (boolValue != null)
            {
                return boolValue.value;
            }
            if (floatValue != null)
            {
                return IsTrue(floatValue.value);
            }
            return false;
        }
    }

    public LogicStructure()
    {
    }

    public LogicStructure(WorldEntity entity)
    {
        this.entity = entity;
    }

    /// <summary>
    /// Order matters: the entity simulates first, then any queued value goes out, then the display
    /// is redrawn only when the shown value differs from currentValue.
    /// </summary>
    public virtual void UpdateLogicSimulation()
    {
        entity.UpdateLogicSimulation();
        if (isQueuedForSend)
        {
            SendCurrentValueToChildren();
            isQueuedForSend = false;
        }
        if (currentDisplayedValue != currentValue)
        {
            UpdateDisplay();
        }
    }

    /// <summary>
    /// Records the value just drawn, so the comparison in UpdateLogicSimulation stops asking for
    /// redraws until the value changes again.
    /// </summary>
    public void UpdateDisplay()
    {
        entity.UpdateDisplay();
        currentDisplayedValue = currentValue;
    }

    /// <summary>
    /// "val" is always written from currentValue, so a bool saves as 0 or 1. Links are saved as the
    /// children's positions, which are GridPos.Zero for entities that are neither a Structure nor a
    /// Building.
    /// </summary>
    public virtual void GetData(StructureData d)
    {
        d.AddFloat("val", currentValue);
        if (isQueuedForSend)
        {
            d.AddBool("qSend", value: true);
        }
        if (linkedStructures != null && linkedStructures.Count > 0)
        {
            List<GridPos> list = new List<GridPos>();
            foreach (LogicStructure linkedStructure in linkedStructures)
            {
                list.Add(linkedStructure.LogicLinkPosition());
            }
            d.AddPosList("linkedStructurePos", list);
        }
        if (activeState != null)
        {
            d.AddBool("active", activeState.value);
        }
    }

    /// <summary>
    /// Pasting copies only the active flag; value and links are left alone.
    /// </summary>
    public virtual void PasteData(StructureData data)
    {
        if (activeState != null && data.HasProperty("active"))
        {
            activeState.InitializeValue(data.BoolProperty("active"));
        }
    }

    public static bool IsTrue(float testValue)
    {
        return testValue != 0f;
    }

    /// <summary>
    /// The saved "val" goes into whichever property exists, with a bool set by IsTrue. Links are
    /// only stored as positions here; FinalizeLoadFromData must run afterwards to rebuild them.
    /// </summary>
    public virtual void LoadFromData(StructureData data)
    {
        boolValue?.InitializeValue(IsTrue(data.FloatProperty("val")));
        floatValue?.InitializeValue(data.FloatProperty("val"));
        if (activeState != null && data.HasProperty("active"))
        {
            activeState.InitializeValue(data.BoolProperty("active"));
        }
        tempLinkedStructurePositions = data.PosListForProperty("linkedStructurePos");
        isQueuedForSend = data.BoolProperty("qSend");
    }

    public bool IsLinkedToOther(LogicStructure other)
    {
        if (linkedStructures == null)
        {
            return false;
        }
        return linkedStructures.Contains(other);
    }

    /// <summary>
    /// No duplicate check is made; linking the same child twice adds two entries, and that child
    /// then receives each send twice. IsLinkedToOther can be checked first.
    /// </summary>
    public void LinkStructure(LogicStructure other)
    {
        if (linkedStructures == null)
        {
            linkedStructures = new List<LogicStructure>();
        }
        linkedStructures.Add(other);
        if (other.parentLinks == null)
        {
            other.parentLinks = new List<LogicStructure>();
        }
        other.parentLinks.Add(this);
    }

    public void UnlinkStructure(LogicStructure other)
    {
        linkedStructures?.Remove(other);
        other.parentLinks?.Remove(this);
    }

    /// <summary>
    /// Each saved position is looked up through BlockManager. A missing block, or a block without a
    /// logic structure, is logged and skipped while the rest still link. The list is then dropped,
    /// so a second call does nothing.
    /// </summary>
    public virtual void FinalizeLoadFromData()
    {
        if (tempLinkedStructurePositions == null)
        {
            return;
        }
        foreach (GridPos tempLinkedStructurePosition in tempLinkedStructurePositions)
        {
            Block block = BlockManager.Instance.GetBlock(tempLinkedStructurePosition);
            if (block != null)
            {
                LogicStructure logicStructure = block.GetLogicStructure();
                if (logicStructure != null)
                {
                    LinkStructure(logicStructure);
                    continue;
                }
            }
            Debug.LogError("Error initializing linked switch at " + tempLinkedStructurePosition);
        }
        tempLinkedStructurePositions.Clear();
        tempLinkedStructurePositions = null;
    }

    /// <summary>
    /// Removes this structure from each child's parentLinks and each parent's linkedStructures; its
    /// own two lists are not emptied.
    /// </summary>
    public void RemoveFromGame(bool updateMetadata)
    {
        if (linkedStructures != null)
        {
            foreach (LogicStructure linkedStructure in linkedStructures)
            {
                linkedStructure.parentLinks.Remove(this);
            }
        }
        if (parentLinks == null)
        {
            return;
        }
        foreach (LogicStructure parentLink in parentLinks)
        {
            parentLink.linkedStructures.Remove(this);
        }
    }

    /// <summary>
    /// Sends currentValue, not the received value, to each child in list order, with one
    /// transmission effect per child.
    /// </summary>
    protected void SendCurrentValueToChildren()
    {
        if (linkedStructures == null)
        {
            return;
        }
        foreach (LogicStructure linkedStructure in linkedStructures)
        {
            linkedStructure.ReceiveValue(currentValue);
            AnimateTransmissionTo(linkedStructure);
        }
    }

    /// <summary>
    /// Cases are checked in order: pusher, then setter, then toggle, then plain receiver. A pusher
    /// ignores the value and makes its children queue sends of their own values. A setter writes
    /// the incoming value straight into its children without changing itself.
    /// </summary>
    protected virtual void ReceiveValue(float valueToProcess)
    {
        if (isPusher)
        {
            SendPush();
            return;
        }
        if (isSetter)
        {
            if (linkedStructures == null)
            {
                return;
            }
            foreach (LogicStructure linkedStructure in linkedStructures)
            {
                linkedStructure.SetValue(valueToProcess);
                AnimateTransmissionTo(linkedStructure);
            }
        }
        else
        {
            if (isToggle)
            {
                Toggle();
                return;
            }
            LogicMessageType logicMessageType = defaultMessageType;
            // This test is true only for NumberValue. Example: receiving 0.5 sets a bool property
            // to true through ChangeValue, which fires OnValueChanged and relays the value on the
            // next tick.
            if (logicMessageType != LogicMessageType.ActiveState && logicMessageType == LogicMessageType.NumberValue)
            {
                boolValue?.ChangeValue(IsTrue(valueToProcess));
                floatValue?.ChangeValue(valueToProcess);
            }
            else
            {
                // Any other message type drives the active flag instead, using a strict > 0 test:
                // -1 gives inactive here, though IsTrue(-1) is true.
                activeState?.ChangeValue(valueToProcess > 0f);
            }
        }
    }

    /// <summary>
    /// The effect is spawned only when the sender's layer matches the current menu layer; on
    /// overlay layers both ends are drawn at height 1.
    /// </summary>
    public void AnimateTransmissionTo(LogicStructure target)
    {
        GridPos gridPos = LogicDisplayPosition();
        if (Menu.Instance.MatchesCurrentLayer(gridPos.y))
        {
            LogicTransmissionEffect component = UnityEngine.Object.Instantiate(PrefabManager.Instance.logicTransmissionEffect, Vector3.zero, Quaternion.identity).GetComponent<LogicTransmissionEffect>();
            if (gridPos.y >= GridPos.minOverlayLayer)
            {
                component.AnimateFrom(gridPos.VectorWithHeight(1f), target.LogicDisplayPosition().VectorWithHeight(1f), ColorManager.logicMessageColor);
            }
            else
            {
                component.AnimateFrom(gridPos.WorldVector, target.LogicDisplayPosition().WorldVector, ColorManager.logicMessageColor);
            }
        }
    }

    private GridPos LogicLinkPosition()
    {
        if (entity is Structure structure)
        {
            return structure.block.Position;
        }
        if (entity is Building building)
        {
            return building.block.Position;
        }
        return GridPos.Zero;
    }

    private GridPos LogicDisplayPosition()
    {
        return LogicLinkPosition();
    }

    /// <summary>
    /// Children do not receive a value here; each just queues a send of its own current value for
    /// its next UpdateLogicSimulation.
    /// </summary>
    private void SendPush()
    {
        if (linkedStructures == null)
        {
            return;
        }
        foreach (LogicStructure linkedStructure in linkedStructures)
        {
            AnimateTransmissionTo(linkedStructure);
            linkedStructure.ReceivePush();
        }
    }

    private void ReceivePush()
    {
        isQueuedForSend = true;
    }

    /// <summary>
    /// Used by setters on their children. It writes with InitializeValue and redraws directly
    /// instead of going through ChangeValue as the NumberValue path of ReceiveValue does.
    /// </summary>
    protected virtual void SetValue(float value)
    {
        boolValue?.InitializeValue(IsTrue(value));
        floatValue?.InitializeValue(value);
        UpdateDisplay();
    }

    /// <summary>
    /// Callback passed to every PropertyItem created by AddPropertyBool and AddPropertyFloat. It
    /// queues a relay to the children, notifies the owning entity and redraws.
    /// </summary>
    protected virtual void OnValueChanged()
    {
        isQueuedForSend = true;
        valueChangeDelegate?.Invoke();
        UpdateDisplay();
    }

    /// <summary>
    /// Flips the bool value and the active flag, each only if that property exists.
    /// </summary>
    protected virtual void Toggle()
    {
        boolValue?.ChangeValue(!currentBoolValue);
        activeState?.ChangeValue(!activeState.value);
    }

    public void AddPropertyBool()
    {
        boolValue = new PropertyItem<bool>(OnValueChanged);
    }

    public void AddPropertyFloat()
    {
        floatValue = new PropertyItem<float>(OnValueChanged);
    }

    /// <summary>
    /// Setters do nothing and play no sound; pushers push and any other structure toggles, both
    /// followed by the switch sound.
    /// </summary>
    public void ManuallyActivate()
    {
        if (isPusher)
        {
            SendPush();
        }
        else
        {
            if (isSetter)
            {
                return;
            }
            Toggle();
        }
        SoundManager.PlaySoundEffect(SoundEffectType.ActivateSwitch);
    }

    public virtual bool CanLinkToChildTargets()
    {
        return true;
    }

    public delegate void LogicDelegate();
}
