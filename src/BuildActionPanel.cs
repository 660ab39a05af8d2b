using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game action bar: one button per player action (select, build, remove, the overlays,
/// the menus, pause...), with the status bar of the cursor's current action above it. Buttons
/// with a second set of modes offer them on right click.
/// </summary>
public class BuildActionPanel : MenuListPanel
{
	public ActionStatusBar actionStatusBar;

	[NonSerialized]
	public bool isStale;

	/// <summary>
	/// The buttons in bar order.
	/// </summary>
	static readonly PlayerActionMode[] barActions =
	{
		PlayerActionMode.Select,
		PlayerActionMode.Build,
		PlayerActionMode.Remove,
		PlayerActionMode.Move,
		PlayerActionMode.PickUpItem,
		PlayerActionMode.ToggleGridView,
		PlayerActionMode.Research,
		PlayerActionMode.Economy,
		PlayerActionMode.GoodsSupply,
		PlayerActionMode.Production,
		PlayerActionMode.Workers,
		PlayerActionMode.Inventory,
		PlayerActionMode.ShowIdleWorkers,
		PlayerActionMode.Pause,
		PlayerActionMode.Menu
	};

	Dictionary<PlayerActionMode, ActionCategoryButton> actionButtons;

	/// <summary>
	/// For code that has no handle on the menu (e.g. workers going idle).
	/// </summary>
	public static void SetStale()
	{
		if (null != Menu.Instance)
		{
			Menu.Instance.buildActionPanel.isStale = true;
		}
	}

	/// <summary>
	/// Creates the buttons; their icons and states are drawn by UpdateDisplay.
	/// </summary>
	public void Init()
	{
		actionButtons = new Dictionary<PlayerActionMode, ActionCategoryButton>();
		foreach (PlayerActionMode mode in barActions)
		{
			ActionCategoryButton button = GetGenericItem<ActionCategoryButton>(listItemPrefab);
			button.actionMode = mode;
			button.secondaryClickStateDelegate += OnSecondaryClick;
			object[] modes = RightClickModesFor(mode);
			if (null != modes)
			{
				// The extra modes are also offered through the button's info button, when it has one.
				if (null != button.additionalInfoButton)
				{
					button.LoadModes(modes);
				}
				else
				{
					button.rightClickModes = new List<object>(modes);
				}
			}
			actionButtons[mode] = button;
		}
		isStale = true;
	}

	static object[] RightClickModesFor(PlayerActionMode mode)
	{
		switch (mode)
		{
			case PlayerActionMode.Select:
				return new object[] { PlayerActionMode.Select, PlayerActionMode.BlockSelect, PlayerActionMode.ColumnSelect };
			case PlayerActionMode.ToggleGridView:
				return new object[] { PlayerActionMode.ViewDefault, PlayerActionMode.ViewGrid, PlayerActionMode.ViewWater,
					PlayerActionMode.ViewSteam, PlayerActionMode.ViewMana, PlayerActionMode.ViewOmni, PlayerActionMode.ViewMining };
		}
		return null;
	}

	public override void Show()
	{
		isStale = true;
		base.Show();
	}

	/// <summary>
	/// Redraws the buttons while the bar is shown; a hidden bar stays stale until it is shown.
	/// </summary>
	public void UpdateDisplay()
	{
		if (!IsVisible() || null == actionButtons)
		{
			return;
		}
		isStale = false;
		foreach (KeyValuePair<PlayerActionMode, ActionCategoryButton> kvp in actionButtons)
		{
			if (kvp.Key == PlayerActionMode.Pause)
			{
				continue;
			}
			kvp.Value.LoadAction(kvp.Key);
			kvp.Value.SetSelectionState(IsActionActive(kvp.Key));
		}
		UpdatePauseIcon();

		ActionCategoryButton idleButton;
		if (actionButtons.TryGetValue(PlayerActionMode.ShowIdleWorkers, out idleButton))
		{
			idleButton.gameObject.SetActive(null != AgentManager.NextIdleWorker());
		}

		CustomCursor cursor = CustomCursor.Instance;
		bool showStatus = cursor.IsAnyActionAssigned();
		actionStatusBar.gameObject.SetActive(showStatus);
		if (showStatus)
		{
			actionStatusBar.UpdateForCursor();
		}
	}

	bool IsActionActive(PlayerActionMode mode)
	{
		Menu menu = Menu.Instance;
		CursorTool tool = CustomCursor.Instance.cursorTool;
		switch (mode)
		{
			case PlayerActionMode.Select:
				return tool == CursorTool.Select || tool == CursorTool.SelectBlock || tool == CursorTool.SelectColumn;
			case PlayerActionMode.Build:
				return menu.buildMenu.IsVisible();
			case PlayerActionMode.Remove:
				return tool == CursorTool.RemoveBlockFilter || tool == CursorTool.RemoveBlock;
			case PlayerActionMode.Move:
				return tool == CursorTool.Move;
			case PlayerActionMode.PickUpItem:
				return tool == CursorTool.PickUpItem;
			case PlayerActionMode.ToggleGridView:
				return menu.OverlayState() != StructureOverlayLayer.None;
			case PlayerActionMode.Research:
				return menu.researchPanel.IsVisible();
			case PlayerActionMode.Economy:
				return menu.economyPanel.IsVisible();
			case PlayerActionMode.GoodsSupply:
				return menu.goodsSupplyPanel.IsVisible();
			case PlayerActionMode.Production:
				return menu.productionChartPanel.IsVisible();
			case PlayerActionMode.Workers:
				return menu.workerOverviewPanel.IsVisible();
			case PlayerActionMode.Inventory:
				return menu.playerInventoryPanel.IsVisible();
		}
		return false;
	}

	/// <summary>
	/// The pause button offers the action that a press would take: unpause while paused.
	/// </summary>
	public void UpdatePauseIcon()
	{
		ActionCategoryButton pauseButton;
		if (null != actionButtons && actionButtons.TryGetValue(PlayerActionMode.Pause, out pauseButton))
		{
			pauseButton.LoadAction(TimeManager.isPaused ? PlayerActionMode.Unpause : PlayerActionMode.Pause);
			pauseButton.SetSelectionState(TimeManager.isPaused);
		}
	}

	/// <summary>
	/// Runs every frame: the build button carries an alert while the tutorial has unseen
	/// buildings, structures or workers to point at.
	/// </summary>
	public void UpdateNotificationDisplay()
	{
		ActionCategoryButton buildButton;
		if (null == actionButtons || !actionButtons.TryGetValue(PlayerActionMode.Build, out buildButton))
		{
			return;
		}
		TutorialManager tutorialManager = GameManager.Instance.tutorialManager;
		bool hasAlerts = GameManager.showButtonAlerts && null != tutorialManager &&
			(tutorialManager.buildingAlerts.Count > 0 || tutorialManager.structureAlerts.Count > 0 || tutorialManager.workerAlerts.Count > 0);
		buildButton.SetAlertState(hasAlerts);
	}

	public void ClearAlerts()
	{
		if (null == actionButtons)
		{
			return;
		}
		foreach (ActionCategoryButton button in actionButtons.Values)
		{
			button.SetAlertState(false);
		}
	}

	/// <summary>
	/// Back to the select cursor.
	/// </summary>
	public void OnSelectPressed()
	{
		CustomCursor.Instance.RevertToSelect();
		isStale = true;
	}

	/// <summary>
	/// A PlayerActionMode runs its action; any other object (a cursor tool, say) is put on the
	/// cursor.
	/// </summary>
	public void OnActionPressed(object actionMode)
	{
		if (actionMode is PlayerActionMode mode)
		{
			DoAction(mode);
		}
		else if (null != actionMode)
		{
			CustomCursor.Instance.AssignPrimaryActionFromObject(actionMode);
		}
		isStale = true;
	}

	void DoAction(PlayerActionMode mode)
	{
		Menu menu = Menu.Instance;
		CustomCursor cursor = CustomCursor.Instance;
		switch (mode)
		{
			case PlayerActionMode.Select:
				OnSelectPressed();
				break;
			case PlayerActionMode.BlockSelect:
				cursor.AssignPrimaryActionFromObject(CursorTool.SelectBlock);
				break;
			case PlayerActionMode.ColumnSelect:
				cursor.AssignPrimaryActionFromObject(CursorTool.SelectColumn);
				break;
			case PlayerActionMode.Build:
				menu.buildMenu.Toggle();
				break;
			case PlayerActionMode.Remove:
				// As the remove hotkey: a second press goes back to what was being built.
				if (cursor.cursorTool == CursorTool.RemoveBlockFilter || cursor.cursorTool == CursorTool.RemoveBlock)
				{
					cursor.ToggleBackToBuildType();
				}
				else
				{
					cursor.StoreBuildType();
					cursor.AssignPrimaryActionFromObject(CursorTool.RemoveBlockFilter);
				}
				break;
			case PlayerActionMode.Move:
				ToggleCursorTool(CursorTool.Move);
				break;
			case PlayerActionMode.PickUpItem:
				ToggleCursorTool(CursorTool.PickUpItem);
				break;
			case PlayerActionMode.Research:
				menu.researchPanel.Toggle();
				break;
			case PlayerActionMode.Economy:
				menu.economyPanel.Toggle();
				break;
			case PlayerActionMode.GoodsSupply:
				if (menu.goodsSupplyPanel.IsVisible())
				{
					menu.goodsSupplyPanel.Hide();
				}
				else
				{
					menu.goodsSupplyPanel.ShowOverall();
				}
				break;
			case PlayerActionMode.Production:
				menu.productionChartPanel.Toggle();
				break;
			case PlayerActionMode.Workers:
				menu.workerOverviewPanel.Toggle();
				break;
			case PlayerActionMode.Inventory:
				menu.playerInventoryPanel.Toggle();
				break;
			case PlayerActionMode.ShowIdleWorkers:
				menu.JumpToIdleWorker();
				break;
			case PlayerActionMode.Pause:
			case PlayerActionMode.Unpause:
				TimeManager.TogglePause();
				UpdatePauseIcon();
				break;
			case PlayerActionMode.Menu:
				menu.ShowGameMenu();
				break;
			case PlayerActionMode.ToggleGridView:
				menu.ToggleLogicPlane();
				break;
			case PlayerActionMode.ViewDefault:
				menu.SetTargetOverlayState(StructureOverlayLayer.None);
				break;
			case PlayerActionMode.ViewGrid:
				menu.ToggleLogicPlane(StructureOverlayLayer.Grid);
				break;
			case PlayerActionMode.ViewWater:
				menu.ToggleLogicPlane(StructureOverlayLayer.Water);
				break;
			case PlayerActionMode.ViewSteam:
				menu.ToggleLogicPlane(StructureOverlayLayer.Steam);
				break;
			case PlayerActionMode.ViewMana:
				menu.ToggleLogicPlane(StructureOverlayLayer.Mana);
				break;
			case PlayerActionMode.ViewOmni:
				menu.ToggleLogicPlane(StructureOverlayLayer.Omni);
				break;
			case PlayerActionMode.ViewMining:
				menu.ToggleLogicPlane(StructureOverlayLayer.Mining);
				break;
		}
	}

	static void ToggleCursorTool(CursorTool tool)
	{
		CustomCursor cursor = CustomCursor.Instance;
		if (cursor.cursorTool == tool)
		{
			cursor.primaryAction.Escape(false);
		}
		else
		{
			cursor.AssignPrimaryActionFromObject(tool);
		}
	}

	/// <summary>
	/// Right click on a button with more modes lists them in a popup at the cursor.
	/// </summary>
	void OnSecondaryClick(InteractiveMenuElement element, bool state)
	{
		ActionCategoryButton button = element as ActionCategoryButton;
		if (!state || null == button || null == button.rightClickModes)
		{
			return;
		}
		PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
		popupMenu.rootTransform.position = Input.mousePosition;
		foreach (object mode in button.rightClickModes)
		{
			LabelButton modeButton = popupMenu.AddLabelButton(TextDisplay.GetLabel(mode));
			modeButton.loadedObject = mode;
			modeButton.onSelectedDelegate += OnPopupModeSelected;
		}
	}

	void OnPopupModeSelected(InteractiveMenuElement element)
	{
		Menu.Instance.HidePopupMenu();
		OnActionPressed(((LabelButton)element).loadedObject);
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.BackgroundOverlay;
	}
}
