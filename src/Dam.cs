using UnityEngine;

//Stops the flow of water and makes it pool up
public class Dam : Structure
{
    //When swapping between active/inactive states, we want to recalc the network.  It only needs to be calculated once, after it changes.  Same as with valves.
    public bool isNodeStale;
    /// <summary>
    /// Holds the bool value the network was last rebuilt for, so UpdateLogicSimulation can tell
    /// when the dam toggled since then.
    /// </summary>
    public bool lastCalcNodeState; //because we now process isNodeStale after the structure changes, we need to store
    public GameObject fillMesh;

    protected override void Awake()
    {
        base.Awake();
        //creates the structure and properties it needs to listen for and transmit
        logicStructure = new LogicStructure(this);
        logicStructure.AddPropertyBool();
        logicStructure.activeState = new PropertyItem<bool>(OnPropertyChanged);
        // Starting true means a freshly placed dam reports no fill state until the logic value
        // turns false.
        logicStructure.activeState.InitializeValue(true);
        logicStructure.valueChangeDelegate = OnValueChanged;
        logicStructure.defaultMessageType = LogicMessageType.NumberValue;
    }

    public override void UpdateLogicSimulation()
    {
        // Rebuild only when the value differs from the last rebuild or a change was flagged, so
        // the network is recalculated once per toggle rather than every tick.
        if (logicStructure.currentBoolValue != lastCalcNodeState || isNodeStale)
        {
            UpdateDisplay();
            CalcNodeState();
        }
    }

    void CalcNodeState()
    {
        //we have changed the relevant knowledge of this dam, so we need to recalc
        BlockManager.Instance.UpdateMetadataNear(block); //recalc based off of our own block
        isNodeStale = false;
        // Recording the value last keeps the check in UpdateLogicSimulation from firing again
        // until the next change.
        lastCalcNodeState = logicStructure.currentBoolValue;
    }

    public override void UpdateDisplay()
    {
        //shows the pipe being covered/not by the dam
        if (logicStructure.currentBoolValue)
        {
            // With y scale 0.1 and y position 0.05, the mesh's bottom sits at 0.05 - 0.1/2 = 0
            // when the mesh is centred on its origin.
            fillMesh.transform.localScale = new Vector3(1, 0.1f, 1);
            fillMesh.transform.localPosition = new Vector3(0, 0.05f, 0);
        }
        else
        {
            // Scale 0.5 at height 0.25 keeps the same base at 0 while raising the fill to half a
            // unit.
            fillMesh.transform.localScale = new Vector3(1, 0.5f, 1);
            fillMesh.transform.localPosition = new Vector3(0, 0.25f, 0);
        }
    }

    public override GroundFillState FillState()
    {
        // The fill state is inverted from the logic value: false gives a full block, true gives
        // none.
        if (!logicStructure.currentBoolValue)
        {
            //if it's not active, the dam is raised, so a pool of water forms above it
            return GroundFillState.Full;
        }
        return GroundFillState.None;
    }

    //When the state of the structure is changed
    void OnValueChanged()
    {
        // Only flags the change; the rebuild waits for the next UpdateLogicSimulation.
        isNodeStale = true;
    }
}
