/*
 * Shows a building's assigned worker count and adds or removes one worker per press. Each press
 * changes the building first, then calls UpdateDisplay to refresh the label and the button states.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorkerAssignmentButton : MonoBehaviour
{
    public Text workerLabel;
    public Button addButton;
    public Button removeButton;
    public Building parentBuilding;

    public void UpdateDisplay()
    {
        workerLabel.text = TextDisplay.FormattedKeyValue( "WorkerCount", TextDisplay.LocalizedNumber( parentBuilding.workersAssigned ) );
        // Add stays clickable while the count is below the def's maxWorkerCount; with a maximum of
        // 3 and 3 assigned, it is disabled.
        addButton.interactable = parentBuilding.workersAssigned < Crafting.GetCachedBuildingDef( parentBuilding.type ).maxWorkerCount;
        removeButton.interactable = parentBuilding.workersAssigned > 0;
    }

    public void OnAddButtonPressed()
    {
        parentBuilding.ModifyAssignedWorkers( 1 );
        UpdateDisplay();
    }

    public void OnRemoveButtonPressed()
    {
        parentBuilding.ModifyAssignedWorkers( -1 );
        UpdateDisplay();
    }
}
