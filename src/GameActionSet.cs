/*
 * Builds the game's full InControl action set in the constructor: it creates each button action,
 * then the camera axes that are composed from those buttons, adds the default bindings, subscribes
 * a listener that saves after every binding the player adds, and finally loads the bindings string
 * kept under BindingsPrefKey. The remaining methods are read-only helpers that menus and tooltips
 * call. They pick the targeting action from preferences and turn actions, bindings and hotbar slot
 * numbers into label text.
 */
using InControl;
using UnityEngine;

/// <summary>
/// Every input action of the game with its default bindings. Each action is named by its
/// localization key (see Strings), so its label is the translated name. The player's own
/// bindings are kept in PlayerPrefs and loaded when the set is made.
/// </summary>
public class GameActionSet : PlayerActionSet
{
	/// <summary>
	/// SaveBindings writes under this key and the constructor reads from it. Renaming it means
	/// bindings saved under the old key are no longer read.
	/// </summary>
	const string BindingsPrefKey = "Bindings";

	/// <summary>
	/// Each field is assigned once in the constructor and never replaced, so callers may keep
	/// references to these actions.
	/// </summary>
	public PlayerAction PrimaryAction;
	public PlayerAction SecondaryAction;
	public PlayerAction ObjectRotate;
	public PlayerAction AltCursor;
	public PlayerAction Cancel;
	public PlayerAction Delete;
	public PlayerAction Upgrade;
	public PlayerAction Help;
	public PlayerAction TogglePause;

	public PlayerAction IncreaseToolSize;
	public PlayerAction DecreaseToolSize;
	public PlayerAction CopyProperties;
	public PlayerAction PasteProperties;
	public PlayerAction ToggleMoveCursor;
	public PlayerAction TogglePickUpItemCursor;
	public PlayerAction ToggleRemoveCursor;
	public PlayerAction ColumnSelectMode;
	public PlayerAction BlockSelectMode;
	public PlayerAction PipetteTool;
	public PlayerAction ActivateBlock;

	public PlayerAction CameraLookMode;
	public PlayerAction CameraPanMode;
	public PlayerAction CameraMoveForward;
	public PlayerAction CameraMoveBack;
	public PlayerAction CameraMoveLeft;
	public PlayerAction CameraMoveRight;
	public PlayerAction CameraRotateClockwise;
	public PlayerAction CameraRotateCounterClockwise;
	public PlayerAction CameraZoomIn;
	public PlayerAction CameraZoomOut;
	/// <summary>
	/// These three axes have no bindings of their own; their values come from the paired button
	/// actions passed in the constructor.
	/// </summary>
	public PlayerTwoAxisAction CameraMove;
	public PlayerOneAxisAction CameraRotate;
	public PlayerOneAxisAction CameraZoom;

	public PlayerAction BuildMenu;
	public PlayerAction ResearchMenu;
	public PlayerAction EconomyMenu;
	public PlayerAction GoodsSupplyMenu;
	public PlayerAction ProductionMenu;
	public PlayerAction WorkerMenu;
	public PlayerAction InventoryMenu;

	public PlayerAction DataOverlay;
	public PlayerAction ToggleGridOverlay;
	public PlayerAction GridOverlay;
	public PlayerAction WaterPipeOverlay;
	public PlayerAction SteamPipeOverlay;
	public PlayerAction MiningOverlay;
	public PlayerAction ManaPipeOverlay;
	public PlayerAction OmniPipeOverlay;

	public PlayerAction OpenGameMenu;
	public PlayerAction QuickSave;
	public PlayerAction Screenshot;
	public PlayerAction AdminConsole;
	public PlayerAction NextSong;
	public PlayerAction PreviousSong;

	public PlayerAction ToggleHotbar;
	public PlayerAction ActivateHotbarItem1;
	public PlayerAction ActivateHotbarItem2;
	public PlayerAction ActivateHotbarItem3;
	public PlayerAction ActivateHotbarItem4;
	public PlayerAction ActivateHotbarItem5;
	public PlayerAction ActivateHotbarItem6;
	public PlayerAction ActivateHotbarItem7;
	public PlayerAction ActivateHotbarItem8;
	public PlayerAction ActivateHotbarItem9;
	public PlayerAction ActivateHotbarItem10;
	public PlayerAction ActivateHotbarGroup1;
	public PlayerAction ActivateHotbarGroup2;
	public PlayerAction ActivateHotbarGroup3;
	public PlayerAction ActivateHotbarGroup4;

	public GameActionSet()
	{
		PrimaryAction = CreatePlayerAction(Strings.PlayerActionPrimary);
		SecondaryAction = CreatePlayerAction(Strings.PlayerActionSecondary);
		ObjectRotate = CreatePlayerAction(Strings.PlayerActionObjectRotate);
		AltCursor = CreatePlayerAction(Strings.PlayerActionAlt);
		Cancel = CreatePlayerAction(Strings.PlayerActionCancel);
		Delete = CreatePlayerAction(Strings.PlayerActionDelete);
		Upgrade = CreatePlayerAction(Strings.PlayerActionUpgrade);
		Help = CreatePlayerAction(Strings.PlayerActionHelp);
		TogglePause = CreatePlayerAction(Strings.PlayerActionTogglePause);

		IncreaseToolSize = CreatePlayerAction(Strings.IncreaseToolSize);
		DecreaseToolSize = CreatePlayerAction(Strings.DecreaseToolSize);
		CopyProperties = CreatePlayerAction(Strings.PlayerActionCopyProperties);
		PasteProperties = CreatePlayerAction(Strings.PlayerActionPasteProperties);
		ToggleMoveCursor = CreatePlayerAction(Strings.PlayerActionToggleMoveCursor);
		TogglePickUpItemCursor = CreatePlayerAction(Strings.TogglePickUpItemCursor);
		ToggleRemoveCursor = CreatePlayerAction(Strings.PlayerActionToggleRemoveCursor);
		ColumnSelectMode = CreatePlayerAction(Strings.ColumnSelectMode);
		BlockSelectMode = CreatePlayerAction(Strings.BlockSelectMode);
		PipetteTool = CreatePlayerAction(Strings.PlayerActionCopyCursorHighlight);
		ActivateBlock = CreatePlayerAction(Strings.PlayerActionActivateBlock);

		CameraLookMode = CreatePlayerAction(Strings.PlayerActionCameraLookMode);
		CameraPanMode = CreatePlayerAction(Strings.PlayerActionCameraPanMode);
		CameraMoveForward = CreatePlayerAction(Strings.PlayerActionCameraMoveForward);
		CameraMoveBack = CreatePlayerAction(Strings.PlayerActionCameraMoveBack);
		CameraMoveLeft = CreatePlayerAction(Strings.PlayerActionCameraMoveLeft);
		CameraMoveRight = CreatePlayerAction(Strings.PlayerActionCameraMoveRight);
		CameraRotateClockwise = CreatePlayerAction(Strings.PlayerActionCameraRotateClockwise);
		CameraRotateCounterClockwise = CreatePlayerAction(Strings.PlayerActionCameraRotateCounterClockwise);
		CameraZoomIn = CreatePlayerAction(Strings.PlayerActionCameraZoomIn);
		CameraZoomOut = CreatePlayerAction(Strings.PlayerActionCameraZoomOut);
		// The arguments run negative X, positive X, negative Y, positive Y. Left and right make
		// the X axis and back and forward the Y axis, so holding W gives a positive Y. The axes
		// must be created after their button actions, which they take as arguments.
		CameraMove = CreateTwoAxisPlayerAction(CameraMoveLeft, CameraMoveRight, CameraMoveBack, CameraMoveForward);
		// Counter-clockwise is the negative end and clockwise the positive end; likewise zoom out
		// is negative and zoom in positive.
		CameraRotate = CreateOneAxisPlayerAction(CameraRotateCounterClockwise, CameraRotateClockwise);
		CameraZoom = CreateOneAxisPlayerAction(CameraZoomOut, CameraZoomIn);

		BuildMenu = CreatePlayerAction(Strings.PlayerActionBuildMenu);
		ResearchMenu = CreatePlayerAction(Strings.PlayerActionResearchMenu);
		EconomyMenu = CreatePlayerAction(Strings.PlayerActionEconomyMenu);
		GoodsSupplyMenu = CreatePlayerAction(Strings.PlayerActionGoodsSupplyMenu);
		ProductionMenu = CreatePlayerAction(Strings.PlayerActionProductionMenu);
		WorkerMenu = CreatePlayerAction(Strings.PlayerActionWorkerMenu);
		InventoryMenu = CreatePlayerAction(Strings.PlayerActionInventoryMenu);

		DataOverlay = CreatePlayerAction(Strings.PlayerActionDataOverlay);
		ToggleGridOverlay = CreatePlayerAction(Strings.PlayerActionToggleGrid);
		GridOverlay = CreatePlayerAction(Strings.PlayerActionGridOverlay);
		WaterPipeOverlay = CreatePlayerAction(Strings.PlayerActionFluidOverlay);
		SteamPipeOverlay = CreatePlayerAction(Strings.PlayerActionSteamPipeOverlay);
		MiningOverlay = CreatePlayerAction(Strings.PlayerActionMiningOverlay);
		ManaPipeOverlay = CreatePlayerAction(Strings.PlayerActionManaOverlay);
		OmniPipeOverlay = CreatePlayerAction(Strings.PlayerActionOmniOverlay);

		OpenGameMenu = CreatePlayerAction(Strings.PlayerActionOpenGameMenu);
		QuickSave = CreatePlayerAction(Strings.PlayerActionQuickSave);
		Screenshot = CreatePlayerAction(Strings.PlayerActionScreenshot);
		AdminConsole = CreatePlayerAction(Strings.PlayerActionAdminConsole);
		NextSong = CreatePlayerAction(Strings.PlayerActionNextSong);
		PreviousSong = CreatePlayerAction(Strings.PlayerActionPreviousSong);

		ToggleHotbar = CreatePlayerAction(Strings.PlayerActionToggleHotbar);
		ActivateHotbarItem1 = CreatePlayerAction(Strings.ActivateHotbarItem1);
		ActivateHotbarItem2 = CreatePlayerAction(Strings.ActivateHotbarItem2);
		ActivateHotbarItem3 = CreatePlayerAction(Strings.ActivateHotbarItem3);
		ActivateHotbarItem4 = CreatePlayerAction(Strings.ActivateHotbarItem4);
		ActivateHotbarItem5 = CreatePlayerAction(Strings.ActivateHotbarItem5);
		ActivateHotbarItem6 = CreatePlayerAction(Strings.ActivateHotbarItem6);
		ActivateHotbarItem7 = CreatePlayerAction(Strings.ActivateHotbarItem7);
		ActivateHotbarItem8 = CreatePlayerAction(Strings.ActivateHotbarItem8);
		ActivateHotbarItem9 = CreatePlayerAction(Strings.ActivateHotbarItem9);
		ActivateHotbarItem10 = CreatePlayerAction(Strings.ActivateHotbarItem10);
		ActivateHotbarGroup1 = CreatePlayerAction(Strings.ActivateHotbarGroup1);
		ActivateHotbarGroup2 = CreatePlayerAction(Strings.ActivateHotbarGroup2);
		ActivateHotbarGroup3 = CreatePlayerAction(Strings.ActivateHotbarGroup3);
		ActivateHotbarGroup4 = CreatePlayerAction(Strings.ActivateHotbarGroup4);

		// This runs only after every action field above is assigned, because AddDefaultBinding is
		// called on those fields.
		AddDefaultBindings();

		// A binding picked in the controls menu is kept at once.
		ListenOptions.OnBindingAdded += delegate(PlayerAction action, BindingSource binding)
		{
			// Saves the whole set as one string, not just the binding that was added.
			SaveBindings();
			// When the menu or its controls page does not exist, the binding is still saved; only
			// the menu refresh is skipped.
			if (Menu.Instance != null && Menu.Instance.controlsMenu != null)
			{
				Menu.Instance.controlsMenu.OnBindingChanged();
			}
		};

		// This runs last, after the defaults and the listener are in place. When the key was never
		// saved, PlayerPrefs returns the given string.Empty.
		Load(PlayerPrefs.GetString(BindingsPrefKey, string.Empty));
	}

	/// <summary>
	/// Several calls on one action give it alternative bindings, as Delete and Backspace both do
	/// for Delete. Several keys in one call form a combination that must be held together.
	/// </summary>
	private void AddDefaultBindings()
	{
		PrimaryAction.AddDefaultBinding(Mouse.LeftButton);
		SecondaryAction.AddDefaultBinding(Mouse.RightButton);
		ObjectRotate.AddDefaultBinding(Key.R);
		AltCursor.AddDefaultBinding(Key.LeftShift);
		Cancel.AddDefaultBinding(Key.Escape);
		Delete.AddDefaultBinding(Key.Delete);
		Delete.AddDefaultBinding(Key.Backspace);
		Upgrade.AddDefaultBinding(Key.U);
		Help.AddDefaultBinding(Key.H);
		TogglePause.AddDefaultBinding(Key.Space);

		IncreaseToolSize.AddDefaultBinding(Key.Equals);
		DecreaseToolSize.AddDefaultBinding(Key.Minus);
		// Control plus C is a single combination binding, unlike PipetteTool below, which is bound
		// to C alone.
		CopyProperties.AddDefaultBinding(Key.Control, Key.C);
		PasteProperties.AddDefaultBinding(Key.Control, Key.V);
		ToggleMoveCursor.AddDefaultBinding(Key.M);
		TogglePickUpItemCursor.AddDefaultBinding(Key.T);
		ToggleRemoveCursor.AddDefaultBinding(Key.X);
		ColumnSelectMode.AddDefaultBinding(Key.Z);
		BlockSelectMode.AddDefaultBinding(Key.B);
		PipetteTool.AddDefaultBinding(Key.C);
		ActivateBlock.AddDefaultBinding(Key.F);

		CameraLookMode.AddDefaultBinding(Mouse.MiddleButton);
		CameraPanMode.AddDefaultBinding(Key.LeftAlt);
		CameraMoveForward.AddDefaultBinding(Key.W);
		CameraMoveForward.AddDefaultBinding(Key.UpArrow);
		CameraMoveBack.AddDefaultBinding(Key.S);
		CameraMoveBack.AddDefaultBinding(Key.DownArrow);
		CameraMoveLeft.AddDefaultBinding(Key.A);
		CameraMoveLeft.AddDefaultBinding(Key.LeftArrow);
		CameraMoveRight.AddDefaultBinding(Key.D);
		CameraMoveRight.AddDefaultBinding(Key.RightArrow);
		CameraRotateClockwise.AddDefaultBinding(Key.E);
		CameraRotateCounterClockwise.AddDefaultBinding(Key.Q);
		// The scroll wheel feeds the CameraZoom axis through these two actions: scrolling up zooms
		// in (positive) and scrolling down zooms out (negative).
		CameraZoomIn.AddDefaultBinding(Mouse.PositiveScrollWheel);
		CameraZoomOut.AddDefaultBinding(Mouse.NegativeScrollWheel);

		BuildMenu.AddDefaultBinding(Key.Tab);
		ResearchMenu.AddDefaultBinding(Key.K);
		EconomyMenu.AddDefaultBinding(Key.L);
		GoodsSupplyMenu.AddDefaultBinding(Key.G);
		ProductionMenu.AddDefaultBinding(Key.P);
		WorkerMenu.AddDefaultBinding(Key.J);
		InventoryMenu.AddDefaultBinding(Key.I);

		DataOverlay.AddDefaultBinding(Key.V);
		ToggleGridOverlay.AddDefaultBinding(Key.Backquote);
		GridOverlay.AddDefaultBinding(Key.O);
		// The function keys are not in field order: mana is F7, omni F8 and mining F9.
		WaterPipeOverlay.AddDefaultBinding(Key.F5);
		SteamPipeOverlay.AddDefaultBinding(Key.F6);
		ManaPipeOverlay.AddDefaultBinding(Key.F7);
		OmniPipeOverlay.AddDefaultBinding(Key.F8);
		MiningOverlay.AddDefaultBinding(Key.F9);

		OpenGameMenu.AddDefaultBinding(Key.F10);
		QuickSave.AddDefaultBinding(Key.Control, Key.S);
		Screenshot.AddDefaultBinding(Key.F12);
		// A three-key combination: Control, Shift and the backquote key held together.
		AdminConsole.AddDefaultBinding(Key.Control, Key.Shift, Key.Backquote);
		NextSong.AddDefaultBinding(Key.Period);
		PreviousSong.AddDefaultBinding(Key.Comma);

		ToggleHotbar.AddDefaultBinding(Key.Y);
		ActivateHotbarItem1.AddDefaultBinding(Key.Key1);
		ActivateHotbarItem2.AddDefaultBinding(Key.Key2);
		ActivateHotbarItem3.AddDefaultBinding(Key.Key3);
		ActivateHotbarItem4.AddDefaultBinding(Key.Key4);
		ActivateHotbarItem5.AddDefaultBinding(Key.Key5);
		ActivateHotbarItem6.AddDefaultBinding(Key.Key6);
		ActivateHotbarItem7.AddDefaultBinding(Key.Key7);
		ActivateHotbarItem8.AddDefaultBinding(Key.Key8);
		ActivateHotbarItem9.AddDefaultBinding(Key.Key9);
		// Slot 10 takes the 0 key, so the digit row 1 to 9 then 0 covers slots 1 to 10.
		ActivateHotbarItem10.AddDefaultBinding(Key.Key0);
		// F1 to F4 select hotbar groups; F5 to F9 are the overlays bound above.
		ActivateHotbarGroup1.AddDefaultBinding(Key.F1);
		ActivateHotbarGroup2.AddDefaultBinding(Key.F2);
		ActivateHotbarGroup3.AddDefaultBinding(Key.F3);
		ActivateHotbarGroup4.AddDefaultBinding(Key.F4);
	}

	/// <summary>
	/// Keeps the current bindings in PlayerPrefs, where the next session loads them.
	/// </summary>
	public void SaveBindings()
	{
		// Also public, so other code can save after changing bindings in ways the listener does
		// not see.
		PlayerPrefs.SetString(BindingsPrefKey, Save());
	}

	public bool IsMapped(PlayerAction action)
	{
		// Null counts as unmapped, and so does an action whose bindings were all removed.
		return action != null && action.Bindings.Count > 0;
	}

	/// <summary>
	/// The action that targets objects: the secondary one when the targeting preference says so.
	/// </summary>
	public PlayerAction PlayerTargetingAction()
	{
		// The preference is read on every call, so a change to it applies at once without
		// rebuilding the set.
		return Preferences.IsSecondaryTargeting ? SecondaryAction : PrimaryAction;
	}

	public string LabelForGameAction(PlayerAction action)
	{
		// action.Name is the localization key given to CreatePlayerAction, and TextDisplay
		// resolves the label from it.
		return TextDisplay.LabelForGameAction(action.Name);
	}

	/// <summary>
	/// The label of the action's first binding, empty when it has none.
	/// </summary>
	public string LabelForActionBinding(PlayerAction action)
	{
		// The loop returns on its first pass, so only the first binding in Bindings order is
		// labelled; an action with several bindings shows just that one.
		foreach (BindingSource binding in action.Bindings)
		{
			return LabelForBinding(binding);
		}
		return string.Empty;
	}

	/// <summary>
	/// Hotbar slots 1 to 10 answer to the hotbar item keys; slots 11 to 20 to the same keys with
	/// Alt held.
	/// </summary>
	public string LabelForHotbarIndex(int index)
	{
		// Example: index 13 takes this branch and gives the Alt key's label, then " + ", then the
		// label of ActivateHotbarItem3's first binding. Index 20 maps to item 10, whose default
		// key is 0.
		if (index > 10)
		{
			return LabelForBinding(new KeyBindingSource(Key.Alt)) + " + " + LabelForActionBinding(HotbarItemAction(index - 10));
		}
		return LabelForActionBinding(HotbarItemAction(index));
	}

	/// <summary>
	/// Indexes 1 to 9 map to their own actions; every other value falls to ActivateHotbarItem10.
	/// That includes 10, 0, negatives and 21 or more, since 21 arrives here as 11.
	/// </summary>
	private PlayerAction HotbarItemAction(int index)
	{
		switch (index)
		{
			case 1: return ActivateHotbarItem1;
			case 2: return ActivateHotbarItem2;
			case 3: return ActivateHotbarItem3;
			case 4: return ActivateHotbarItem4;
			case 5: return ActivateHotbarItem5;
			case 6: return ActivateHotbarItem6;
			case 7: return ActivateHotbarItem7;
			case 8: return ActivateHotbarItem8;
			case 9: return ActivateHotbarItem9;
			default: return ActivateHotbarItem10;
		}
	}

	public static string LabelForBinding(BindingSource binding)
	{
		// Uses InControl's own name for the binding; the text is not translated here.
		return binding.Name;
	}
}
