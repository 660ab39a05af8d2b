/*
 * Key rebinding screen. Show rebuilds one ControlsListItem per PlayerAction in a fixed order, and
 * each row stores its action in loadedObject. Selecting a row starts listening for a new binding
 * on that action and raises an overlay. CancelListen or OnBindingChanged close the overlay, clear
 * listeningAction and relabel every row from the actions' current bindings. The reset button
 * restores the action set's bindings and saves them.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class ControlsMenu : MenuListPanel
{
    public GameObject listenInterruptOverlay;
    public Text listenTargetActionLabel;
    /// <summary>
    /// Action currently waiting for a new binding, or null when no listen is in progress;
    /// CancelListen uses it to stop the listen.
    /// </summary>
    public PlayerAction listeningAction;

    protected void Awake()
    {
        blocksWorldCursor = true;
    }

    /// <summary>
    /// Looked up through CustomCursor.Instance on every access rather than cached.
    /// </summary>
    GameActionSet actionSet
    {
        get
        {
            return CustomCursor.Instance.userInput.gameActionSet;
        }
    }

    public override void Show()
    {
        // Rows are rebuilt from scratch on every Show, so no row from a previous opening survives.
        if (null != listItems)
        {
            Menu.ClearGrid(listItemGrid);
            listItems.Clear();
        }

        // Hides any overlay left from an earlier listen and forgets the listening action before
        // the rows are built.
        listenInterruptOverlay.SetActive(false);
        listeningAction = null;

        // The call order here is the display order of the rows.
        AddControl(actionSet.PrimaryAction);
        AddControl(actionSet.SecondaryAction);
        AddControl(actionSet.TogglePause);
        AddControl(actionSet.ObjectRotate);
        AddControl(actionSet.AltCursor);
        AddControl(actionSet.Cancel);
        AddControl(actionSet.Delete);
        AddControl(actionSet.Upgrade);
        AddControl(actionSet.IncreaseToolSize);
        AddControl(actionSet.DecreaseToolSize);
        AddControl(actionSet.CopyProperties);
        AddControl(actionSet.PasteProperties);
        AddControl(actionSet.CameraLookMode);
        AddControl(actionSet.CameraPanMode);
        AddControl(actionSet.ToggleMoveCursor);
        AddControl(actionSet.TogglePickUpItemCursor);
        AddControl(actionSet.ToggleRemoveCursor);
        AddControl(actionSet.ColumnSelectMode);
        AddControl(actionSet.BlockSelectMode);
        AddControl(actionSet.PipetteTool);
        AddControl(actionSet.ActivateBlock);

        AddControl(actionSet.CameraMoveForward);
        AddControl(actionSet.CameraMoveBack);
        AddControl(actionSet.CameraMoveLeft);
        AddControl(actionSet.CameraMoveRight);
        AddControl(actionSet.CameraRotateClockwise);
        AddControl(actionSet.CameraRotateCounterClockwise);
        AddControl(actionSet.CameraZoomIn);
        AddControl(actionSet.CameraZoomOut);

        AddControl(actionSet.Help);

        AddControl(actionSet.BuildMenu);
        AddControl(actionSet.ResearchMenu);
        AddControl(actionSet.EconomyMenu);
        AddControl(actionSet.GoodsSupplyMenu);
        AddControl(actionSet.ProductionMenu);
        AddControl(actionSet.WorkerMenu);
        AddControl(actionSet.InventoryMenu);
        AddControl(actionSet.DataOverlay);
        AddControl(actionSet.ToggleGridOverlay);
        AddControl(actionSet.GridOverlay);
        AddControl(actionSet.WaterPipeOverlay);
        AddControl(actionSet.SteamPipeOverlay);
        AddControl(actionSet.MiningOverlay);
        AddControl(actionSet.ManaPipeOverlay);
        AddControl(actionSet.OmniPipeOverlay);

        AddControl(actionSet.OpenGameMenu);
        AddControl(actionSet.QuickSave);
        AddControl(actionSet.Screenshot);
        AddControl(actionSet.AdminConsole);
        AddControl(actionSet.NextSong);
        AddControl(actionSet.PreviousSong);

        AddControl(actionSet.ToggleHotbar);
        AddControl(actionSet.ActivateHotbarItem1);
        AddControl(actionSet.ActivateHotbarItem2);
        AddControl(actionSet.ActivateHotbarItem3);
        AddControl(actionSet.ActivateHotbarItem4);
        AddControl(actionSet.ActivateHotbarItem5);
        AddControl(actionSet.ActivateHotbarItem6);
        AddControl(actionSet.ActivateHotbarItem7);
        AddControl(actionSet.ActivateHotbarItem8);
        AddControl(actionSet.ActivateHotbarItem9);
        AddControl(actionSet.ActivateHotbarItem10);

        AddControl(actionSet.ActivateHotbarGroup1);
        AddControl(actionSet.ActivateHotbarGroup2);
        AddControl(actionSet.ActivateHotbarGroup3);
        AddControl(actionSet.ActivateHotbarGroup4);

        // Base Show runs only after all rows exist.
        base.Show();
    }

    void Refresh()
    {
        if (null != listItems)
        {
            foreach (ListButton button in listItems)
            {
                // The cast requires every list item to be a ControlsListItem.
                ConfigureListButton((ControlsListItem)button);
            }
        }
    }

    void AddControl(PlayerAction action)
    {
        ControlsListItem newButton = (ControlsListItem)GetListItem();

        // The action is stored on the button so that ConfigureListButton, Refresh and
        // OnSelectedItem can recover it.
        newButton.loadedObject = action;
        ConfigureListButton(newButton);
    }

    void ConfigureListButton(ControlsListItem button)
    {
        PlayerAction loadedAction = (PlayerAction)button.loadedObject;
        button.buttonText.text = actionSet.LabelForGameAction(loadedAction);

        // A listening action shows "..." in place of its binding; an action with no bindings hides
        // both the label and its background.
        if (loadedAction.IsListeningForBinding)
        {
            button.keyLabel.enabled = true;
            button.keyBackground.enabled = true;
            button.keyLabel.text = "...";
        }
        else
        {
            if (loadedAction.Bindings.Count == 0)
            {
                button.keyLabel.enabled = false;
                button.keyBackground.enabled = false;
            }
            else
            {
                button.keyLabel.enabled = true;
                button.keyBackground.enabled = true;
                button.keyLabel.text = actionSet.LabelForActionBinding(loadedAction);
            }
        }
    }

    public void OnBackButtonPressed()
    {
        Menu.Instance.basicMenu.ShowMenu(MenuFunction.Options);
    }

    protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        base.OnSelectedItem(selectedItem);
        ListButton itemButton = selectedItem as ListButton;
        if (itemButton is ListButton)
        {
            PlayerAction action = itemButton.loadedObject as PlayerAction;
            if (action is PlayerAction)
            {
                // Listening starts before the row is redrawn, so ConfigureListButton sees
                // IsListeningForBinding and shows the placeholder.
                action.ListenForBinding();
                listenInterruptOverlay.SetActive(true);
                listeningAction = action;
                listenTargetActionLabel.text = actionSet.LabelForGameAction(action);

                // Only the selected row is redrawn here; other rows keep their labels until
                // Refresh.
                ConfigureListButton((ControlsListItem)itemButton);
            }
        }
    }

    public void CancelListen()
    {
        // Does nothing when no action is listening.
        if (null != listeningAction)
        {
            listeningAction.StopListeningForBinding();
            listeningAction = null;
            listenInterruptOverlay.SetActive(false);
            Refresh();
        }
    }

    public void OnResetButtonPressed()
    {
        // Bindings are saved right after the reset, and then every row is relabelled.
        actionSet.Reset();
        actionSet.SaveBindings();
        Refresh();
    }

    public void OnBindingChanged()
    {
        Debug.Log("Binding changed");
        // Hides the overlay, clears the listen state and relabels all rows from the new bindings.
        listenInterruptOverlay.SetActive(false);
        listeningAction = null;
        Refresh();
    }

    public override MenuClassification IsModal()
    {
        return MenuClassification.ModalExclusivePermanent;
    }
}
