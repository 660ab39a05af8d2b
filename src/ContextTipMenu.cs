/*
 * Builds the on-screen list of control hints for the current cursor state. ShowForCurrentCursor
 * rebuilds the list only while isStale is set and the game is in play. It keeps the header row,
 * adds one row per relevant input action, and calls ShowForSelection when something is selected to
 * add selection-specific rows. Each PlayerAction is shown from its first binding: the left, right
 * and middle mouse buttons become icons, and any other binding becomes a text key label.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class ContextTipMenu : MenuListPanel
{
    public GameObject headerObject;
    public Text headerText;
    public bool isStale;

    public override MenuClassification IsModal()
    {
        return MenuClassification.BackgroundOverlay;
    }

    void ShowForSelection()
    {
        // When SingleSelectedEntity returns null, the header keeps the text that
        // ShowForCurrentCursor set.
        WorldEntity singleSelection = c.selectedWorldEntities.SingleSelectedEntity();
        if (null != singleSelection)
        {
            headerText.text = singleSelection.Title();
        }
        ItemAgent selectedItemAgent = singleSelection as ItemAgent;

        // Targeting-action rows are listed only for an item agent; the primary action is checked
        // before the secondary, so at most one of them is added.
        if (selectedItemAgent is ItemAgent)
        {
            if (c.primaryAction.isTargetingAction)
            {
                AddItem(c.userInput.gameActionSet.PrimaryAction, c.primaryAction.Label());
            }
            else if (c.secondaryAction.isTargetingAction)
            {
                AddItem(c.userInput.gameActionSet.PrimaryAction, c.secondaryAction.Label());
            }
        }
        if (c.IsSelectionRotateable())
        {
            AddItem(c.userInput.gameActionSet.ObjectRotate);
        }
        if (c.IsSelectionDeletable())
        {
            AddItem(c.userInput.gameActionSet.Delete);
        }
        // Help is offered for any non-empty selection, single or multiple.
        if (c.selectedWorldEntities.worldEntities.Count > 0)
        {
            AddItem(c.userInput.gameActionSet.Help);
        }
        // When reached from ShowForCurrentCursor, a Hide here is followed by that method's
        // unconditional Show.
        if (null != listItems && listItems.Count > 0)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    public void CalcVisibility()
    {
    }

    public void Minimize()
    {
    }

    public void Close()
    {
        Hide();
        // Closing also stores false under the context-commands preference key, in addition to
        // hiding the panel.
        Preferences.SetBoolValue("PrefInterfaceKeyContextCommands", false);
    }

    public void ShowForCurrentCursor()
    {
        // Checked before the isStale test, so turning the preference off hides the panel even when
        // no rebuild is pending.
        if (!Preferences.ShowContextControlsMenu)
        {
            Hide();
            return;
        }

        if (!this.isStale)
        {
            return;
        }
        // Returning here leaves isStale set, so the list is rebuilt on the first call after the
        // game state is InGame again.
        if (GameManager.Instance.gameState != GameState.InGame)
        {
            Hide();
            return;
        }
        // The header object is kept, and every other row is cleared before the rows are added
        // again.
        ClearListItemsExcept(headerObject);
        headerText.text = c.primaryAction.GetHeader();
        // Primary and secondary action rows appear only when CustomCursor's selection is not
        // assigned.
        if (!CustomCursor.Instance.selectedWorldEntities.isAssigned)
        {
            if (null != c.primaryAction)
            {
               AddItem(c.userInput.gameActionSet.PrimaryAction, c.primaryAction.Label());
            }
            if (null != c.secondaryAction)
            {
                AddItem(c.userInput.gameActionSet.SecondaryAction, c.secondaryAction.Label());
            }
        }
        string altActionLabel = c.primaryAction.AltCursorLabel();
        if (null != altActionLabel)
        {
            AddItem(c.userInput.gameActionSet.AltCursor, altActionLabel);
        }
        if (c.selectedWorldEntities.worldEntities.Count > 0)
        {
            ShowForSelection();
        }
        // Rotate is offered for a structure that uses a specified-path direction cursor or is not
        // direction agnostic, and for any building.
        if (c.cursorStructureType != StructureType.None && (Structure.UsesSpecifiedPathDirCursor(c.cursorStructureType) || !Structure.IsDirectionAgnostic(c.cursorStructureType)))
        {
            AddItem(c.userInput.gameActionSet.ObjectRotate);
        }
        if (c.cursorBuildingType != BuildingType.None)
        {
            AddItem(c.userInput.gameActionSet.ObjectRotate);
        }
        if (c.primaryAction.IsAffectedByCursorSize())
        {
            AddItem(c.userInput.gameActionSet.IncreaseToolSize);
            AddItem(c.userInput.gameActionSet.DecreaseToolSize);
        }
        if (c.cursorTool != CursorTool.Select)
        {
            AddItem(c.userInput.gameActionSet.Cancel);
        }

        Show();
        this.isStale = false;
    }

    public void AddItem(PlayerAction playerAction)
    {
        AddItem(playerAction, TextDisplay.LabelForGameAction(playerAction.Name));
    }

    public void AddItem(PlayerAction playerAction, string actionLabel)
    {
        // Only the first binding is used: every path through the loop body returns, and an action
        // with no bindings adds no row.
        foreach (BindingSource source in playerAction.Bindings)
        {
            MouseBindingSource mouseSource = source as MouseBindingSource;
            if (!(mouseSource is null))
            {
                if (mouseSource.Control == Mouse.LeftButton)
                {
                    AddItem(IconManager.Instance.inputLMB, actionLabel);
                    return;
                }
                if (mouseSource.Control == Mouse.RightButton)
                {
                    AddItem(IconManager.Instance.inputRMB, actionLabel);
                    return;
                }
                if (mouseSource.Control == Mouse.MiddleButton)
                {
                    AddItem(IconManager.Instance.inputMMB, actionLabel);
                    return;
                }
            }
            // Non-mouse bindings, and mouse controls other than the three buttons, get a text
            // label.
            AddLabelItem(GameActionSet.LabelForBinding(source), actionLabel);
            return;
        }
    }

    public void AddItem(Sprite iconSprite, string valueText)
    {
        ContextMenuItem newItem = (ContextMenuItem)GetListItem();
        newItem.iconImage.sprite = iconSprite;
        newItem.buttonText.text = valueText;
        // Icon rows hide the key label; AddLabelItem below hides the icon image instead.
        newItem.inputKeyLabel.gameObject.SetActive(false);
    }

    public void AddLabelItem(string keyText, string valueText)
    {
        ContextMenuItem newItem = (ContextMenuItem)GetListItem();
        newItem.iconImage.gameObject.SetActive(false);
        newItem.buttonText.text = valueText;
        newItem.inputKeyLabel.text = keyText;
    }
}
