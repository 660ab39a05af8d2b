/*
 * Reads keyboard, mouse and bound game actions once per call to UpdateInput and routes them to the
 * cursor, menus, hotbar, music player and camera. It also leaves per-call camera values (move,
 * rotate, zoom, pan and mouse deltas) in public fields for other code to read. UpdateInput runs in
 * a fixed order: it clears the camera values, refreshes the modifier flags, dispatches presses by
 * game state and input context, handles releases, and finally stores the mouse position that the
 * next call measures mouseDelta against. The action bindings live in a GameActionSet that Awake
 * creates and OnDisable destroys. Each chained hotkey check fires at most one of its actions per
 * call.
 */
using System;
using UnityEngine;
using InControl;

public class UserInput : MonoBehaviour {

    /// <summary>
    /// Set from the CameraRotate action in CheckCameraMoveInputs and reset to zero at the start of
    /// every UpdateInput.
    /// </summary>
    public float cameraRotateDirection;
    public float cameraRotateDirectionVertical;
    /// <summary>
    /// Read from CameraZoom only while the cursor is not over a menu, so it stays at zero when
    /// scrolling over UI.
    /// </summary>
    public float zoomInput;
    /// <summary>
    /// Selects which hotkey set CheckGameInputs falls back to: PlacingObject or Default.
    /// OnCursorModeChanged keeps it in line with the cursor tool.
    /// </summary>
    public InputContext inputContext = InputContext.Default;
    public Vector2 cameraMoveInput = Vector2.zero;
    /// <summary>
    /// Captured only on the first call in which camera movement starts, halfway between the mouse
    /// and the screen centre; cameraPanDelta is measured from it.
    /// </summary>
    public Vector2 cameraPanOrigin = Vector2.zero;
    public Vector2 mouseDownPosition = Vector2.zero;
    /// <summary>
    /// Mouse position stored at the end of the previous UpdateInput; CheckCameraMoveInputs
    /// subtracts it to get mouseDelta.
    /// </summary>
    public Vector2 lastMouse = Vector2.zero;
    public Vector3 debugMouse = Vector3.zero;
    public Vector2 mouseDelta = Vector2.zero;
    /// <summary>
    /// Mouse offset from cameraPanOrigin, scaled so that a full screen width or height equals 8; it
    /// is zero while the camera is not moving.
    /// </summary>
    public Vector2 cameraPanDelta = Vector2.zero;
    public bool isMovingCamera = false;
    /// <summary>
    /// Seconds of menu time the cursor has stayed inside a screen-edge band; ScreenEdgeMove uses it
    /// to ramp the speed up and resets it when the cursor leaves the band.
    /// </summary>
    public float timeAtScreenEdge;
    /// <summary>
    /// While true, CheckCameraMoveInputs wipes the camera inputs until no camera move or rotate key
    /// is held, then clears this flag.
    /// </summary>
    public bool isWaitingForNeutralAxis;
    public bool allowScreenEdgeScrolling;
    public GameActionSet gameActionSet;
    public bool isAltButtonDown;
    public bool isShiftButtonDown;
    public bool isControlButtonDown;
    /// <summary>
    /// Set when CameraLookMode or CameraPanMode is pressed. Cleared when the matching action is
    /// released, or by ClearCameraMoveFlags.
    /// </summary>
    public bool isInCameraLookMode;
    public bool isInCameraPanMode;
    [SerializeField]
    private bool ignoreCameraInputs;
    [NonSerialized]
    public bool ignoreAdditionalKeys;
    public static bool allowRightMouseCancel;

    /// <summary>
    /// These properties look up the singletons on every access, so nothing is cached across scene
    /// or menu changes.
    /// </summary>
    BuildActionPanel buildActionPanel { get { return Menu.Instance.buildActionPanel; } }
    BuildMenu buildMenu { get { return Menu.Instance.buildMenu; } }
    CustomCursor cursor { get { return CustomCursor.Instance; } }
    Menu menu { get { return Menu.Instance; } }

    /// <summary>
    /// The action set has to exist before UpdateInput, the binding queries or OnDisable touch it.
    /// </summary>
    private void Awake() {
        Debug.Log("User Input Awake");
        gameActionSet = new GameActionSet();
    }

    /// <summary>
    /// The three selection tools map to Default; every other cursor tool maps to PlacingObject.
    /// </summary>
    public void OnCursorModeChanged() {
        if (cursor.cursorTool == CursorTool.Select || cursor.cursorTool == CursorTool.SelectBlock || cursor.cursorTool == CursorTool.SelectColumn) {
            inputContext = InputContext.Default;
            return;
        }
        inputContext = InputContext.PlacingObject;
    }

    /// <summary>
    /// Tests the actions in a fixed order and acts only on the first one pressed; it returns false
    /// when none matched. For example, rotate with Shift held calls RotateCursor(true), and without
    /// Shift calls RotateCursor(false). Help opens the guide at the single selected entity if there
    /// is one, otherwise the plain guide.
    /// </summary>
    bool CheckDefaultHotkeys() {
        bool handled = true;
        if (gameActionSet.AltCursor.WasPressed) {
            CustomCursor.Instance.AltCursor();
        } else if (gameActionSet.Delete.WasPressed) {
            cursor.OnDeletePressed();
        } else if (gameActionSet.ObjectRotate.WasPressed) {
            var forward = isShiftButtonDown;
            CustomCursor.Instance.RotateCursor(forward);
        } else if (gameActionSet.ResearchMenu.WasPressed) {
            menu.researchPanel.Toggle();
        } else if (gameActionSet.EconomyMenu.WasPressed) {
            menu.economyPanel.Toggle();
        } else if (gameActionSet.GoodsSupplyMenu.WasPressed) {
            if (menu.goodsSupplyPanel.IsVisible()) {
                menu.goodsSupplyPanel.Hide();
            } else {
                menu.goodsSupplyPanel.ShowOverall();
            }
        } else if (gameActionSet.ProductionMenu.WasPressed) {
            menu.productionChartPanel.Toggle();
        } else if (gameActionSet.InventoryMenu.WasPressed) {
            menu.playerInventoryPanel.Toggle();
        } else if (gameActionSet.WorkerMenu.WasPressed) {
            menu.workerOverviewPanel.Toggle();
        } else if (gameActionSet.DataOverlay.WasPressed) {
            menu.ShowDataOverlay();
        } else if (gameActionSet.Upgrade.WasPressed) {
            CustomCursor.Instance.TryUpgradeCurrent();
        } else if (gameActionSet.NextSong.WasPressed) {
            MusicPlayer.Instance.PlayNext();
        } else if (gameActionSet.PreviousSong.WasPressed) {
            MusicPlayer.Instance.Back();
        } else if (gameActionSet.ToggleGridOverlay.WasPressed) {
            menu.ToggleLogicPlane();
        } else if (gameActionSet.ManaPipeOverlay.WasPressed) {
            menu.ToggleLogicPlane(StructureOverlayLayer.Mana);
        } else if (gameActionSet.SteamPipeOverlay.WasPressed) {
            menu.ToggleLogicPlane(StructureOverlayLayer.Steam);
        } else if (gameActionSet.WaterPipeOverlay.WasPressed) {
            menu.ToggleLogicPlane(StructureOverlayLayer.Water);
        } else if (gameActionSet.OmniPipeOverlay.WasPressed) {
            menu.ToggleLogicPlane(StructureOverlayLayer.Omni);
        } else if (gameActionSet.MiningOverlay.WasPressed) {
            menu.ToggleLogicPlane(StructureOverlayLayer.Mining);
        } else if (gameActionSet.GridOverlay.WasPressed) {
            menu.ToggleLogicPlane(StructureOverlayLayer.Grid);
        } else if (gameActionSet.Help.WasPressed) {
            var currentSelectedEntity = CustomCursor.Instance.selectedWorldEntities.SingleSelectedEntity();
            if (null != currentSelectedEntity) {
                menu.guideMenu.ShowTarget(currentSelectedEntity);
            } else {
                menu.guideMenu.Show();
            }
        } else if (gameActionSet.BuildMenu.WasPressed) {
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
            menu.buildMenu.Show();
        } else if (gameActionSet.ActivateBlock.WasPressed) {
            CustomCursor.Instance.TryActivateCurrent();
        } else {
            handled = false;
        }
        return handled;
    }

    /// <summary>
    /// Reduced hotkey set used while an object is being placed; Delete, the menu toggles and the
    /// overlay layers are not reachable here.
    /// </summary>
    bool CheckPlaceObjectKeys() {
        bool handled = true;
        if (gameActionSet.AltCursor.WasPressed) {
            CustomCursor.Instance.AltCursor();
        } else if (gameActionSet.ObjectRotate.WasPressed) {
            var forward = isShiftButtonDown;
            CustomCursor.Instance.RotateCursor(forward);
        } else if (gameActionSet.BuildMenu.WasPressed) {
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
            menu.buildMenu.Show();
        } else if (gameActionSet.ToggleGridOverlay.WasPressed) {
            menu.ToggleLogicPlane();
        } else {
            handled = false;
        }
        return handled;
    }

    /// <summary>
    /// Pause is tested first and ends the check, but only when the game is not paused by a menu.
    /// Escape is read as a raw key, not as a binding. While a binding is being captured, Escape is
    /// consumed and cancels the capture only if the controls menu is visible. When
    /// Menu.DidExitTextInputField is set, the Escape does not reach the cursor; UpdateInput clears
    /// that flag at the end of every call. QuickSave falls back to the save dialog when no file
    /// name is known yet.
    /// </summary>
    bool CheckUniversalInGameKeys() {
        if (!TimeManager.isMenuPaused && gameActionSet.TogglePause.WasPressed) {
            TimeManager.TogglePause();
            return true;
        }
        bool handled = true;
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (gameActionSet.IsListeningForBinding) {
                if (Menu.Instance.controlsMenu.IsVisible()) {
                    Menu.Instance.controlsMenu.CancelListen();
                }
                return true;
            }
            if (!Menu.DidExitTextInputField) {
                cursor.Escape(true);
            }
        } else if (gameActionSet.Cancel.WasPressed) {
            // The Cancel binding escapes the cursor with false, unlike the raw Escape key, which
            // passes true.
            cursor.Escape(false);
        } else if (gameActionSet.QuickSave.WasPressed) {
            if (GameManager.Instance.currentFileName != null) {
                FileManager.QuickSave();
            } else {
                menu.fileMenu.ShowSave(GameManager.Instance.currentFileName, GameManager.Instance.currentFileType, Menu.BackToRoot, null);
            }
        } else if (gameActionSet.OpenGameMenu.WasPressed) {
            menu.ShowGameMenu();
        } else if (gameActionSet.Screenshot.WasPressed) {
            Platform.TakeScreenshot();
        } else {
            handled = false;
        }
        return handled;
    }

    /// <summary>
    /// While a text field has focus, Escape is the only key handled outside the menu-click and
    /// admin checks.
    /// </summary>
    void CheckTextInputHotkeys() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            cursor.Escape(true);
        }
    }

    /// <summary>
    /// With a highlighted element, a left and a right press in the same call can both be delivered.
    /// A click on nothing hides any popup menu.
    /// </summary>
    void CheckMenuClicks() {
        if (null != CustomCursor.Instance.highlightedMenuElement) {
            if (Input.GetKeyDown(KeyCode.Mouse0)) {
                CustomCursor.Instance.highlightedMenuElement.OnCursorPress();
            }
            if (Input.GetKeyDown(KeyCode.Mouse1)) {
                CustomCursor.Instance.highlightedMenuElement.OnSecondaryClickDown();
            }
        } else if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1)) {
            Menu.Instance.HidePopupMenu();
        }
    }

    /// <summary>
    /// Toggles the debug input field. Showing it focuses it. Hiding it clears IsInTextInputField,
    /// so the next call is no longer routed to text-input handling.
    /// </summary>
    bool CheckAdminHotkeys() {
        if (GameState.InGame == GameManager.Instance.gameState && gameActionSet.AdminConsole.WasPressed) {
            menu.debugInput.gameObject.SetActive(!menu.debugInput.gameObject.activeInHierarchy);
            if (menu.debugInput.gameObject.activeInHierarchy) {
                Menu.SetFocusOnInputField(menu.debugInput);
            } else {
                Menu.IsInTextInputField = false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// The order matters. The camera values are cleared before presses are read so that nothing
    /// carries over from the previous call. lastMouse is written after CheckKeyPresses so that
    /// mouseDelta compares against the previous call's position.
    /// </summary>
    public void UpdateInput() {
        ignoreAdditionalKeys = false;
        ClearCameraInputs();
        CalcModifierKeys();
        CheckKeyPresses();
        CheckKeyReleases();
        debugMouse = Input.mousePosition;
        lastMouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        Menu.DidExitTextInputField = false;
    }

    /// <summary>
    /// Admin hotkeys and menu clicks are checked in every state. After that, only one path runs:
    /// text input, launch menus, map editor (camera only), or in-game. In game, the universal keys
    /// always run; an open build menu then takes every other key; gameplay and camera input run
    /// only when no modal blocks the world cursor. The bool results of the checks are not used
    /// here.
    /// </summary>
    void CheckKeyPresses() {
        CheckAdminHotkeys();
        CheckMenuClicks();
        if (Menu.IsInTextInputField) {
            CheckTextInputHotkeys();
            return;
        }
        if (GameState.LaunchMenus == GameManager.Instance.gameState) {
            CheckMenuNavigationKeys();
            return;
        }

        if (GameState.MapEditor == GameManager.Instance.gameState) {
            CheckCameraMoveInputs();
            return;
        }
        if (GameState.InGame == GameManager.Instance.gameState) {
            CheckUniversalInGameKeys();
            if (menu.buildMenu.IsVisible()) {
                menu.buildMenu.CheckBuildMenuHotkeys();
                return;
            }
            if (!Menu.Instance.IsModalBlockingWorldCursor()) {
                CheckGameInputs();
                CheckCameraMoveInputs();
            }
        }
    }
    /// <summary>
    /// Left and right keys count alike. A change in Alt refreshes the hotbar's hotkey labels when
    /// the hotbar is visible, and a change in Control makes the cursor re-evaluate its target.
    /// </summary>
    private void CalcModifierKeys() {
        bool wasControlDown = isControlButtonDown;
        isControlButtonDown = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        isShiftButtonDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        var wasAltButtonDown = isAltButtonDown;
        isAltButtonDown = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        if (wasAltButtonDown != isAltButtonDown && null != menu.hotbarPanel && menu.hotbarPanel.IsVisible()) {
            menu.hotbarPanel.RefreshHotkeyIndicators(isAltButtonDown);
        }
        if (wasControlDown != isControlButtonDown) {
            CustomCursor.Instance.forceTargetRefresh = true;
        }
    }

    /// <summary>
    /// The mouse actions come first. While the primary or secondary action is held, CheckActionKeys
    /// reports handled and none of the hotkeys below are read in that call. Next come the hotbar
    /// and tool toggles; only if none of them matched does the inputContext hotkey set get a turn.
    /// </summary>
    bool CheckGameInputs() {
        if (CheckActionKeys()) {
            return true;
        }
        bool handled = true;
        if (gameActionSet.ToggleHotbar.WasPressed) {
            if (!menu.hotbarPanel.IsVisible()) {
                SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
                menu.hotbarPanel.Show();
            } else {
                SoundManager.PlayInterfaceSoundEffect(SoundEffectType.CloseMenu);
                menu.hotbarPanel.Hide();
            }
        } else
        if (gameActionSet.ActivateHotbarItem1.WasPressed) {
            TestHotbar(1);
        } else
        if (gameActionSet.ActivateHotbarItem2.WasPressed) {
            TestHotbar(2);
        } else
        if (gameActionSet.ActivateHotbarItem3.WasPressed) {
            TestHotbar(3);
        } else
        if (gameActionSet.ActivateHotbarItem4.WasPressed) {
            TestHotbar(4);
        } else
        if (gameActionSet.ActivateHotbarItem5.WasPressed) {
            TestHotbar(5);
        } else
        if (gameActionSet.ActivateHotbarItem6.WasPressed) {
            TestHotbar(6);
        } else
        if (gameActionSet.ActivateHotbarItem7.WasPressed) {
            TestHotbar(7);
        } else
        if (gameActionSet.ActivateHotbarItem8.WasPressed) {
            TestHotbar(8);
        } else
        if (gameActionSet.ActivateHotbarItem9.WasPressed) {
            TestHotbar(9);
        } else
        if (gameActionSet.ActivateHotbarItem10.WasPressed) {
            TestHotbar(10);
        } else
        if (gameActionSet.ActivateHotbarGroup1.WasPressed) {
            LoadHotbar(1);
        } else
        if (gameActionSet.ActivateHotbarGroup2.WasPressed) {
            LoadHotbar(2);
        } else
        if (gameActionSet.ActivateHotbarGroup3.WasPressed) {
            LoadHotbar(3);
        } else
        if (gameActionSet.ActivateHotbarGroup4.WasPressed) {
            LoadHotbar(4);
        } else
        if (gameActionSet.CopyProperties.WasPressed) {
            if (CustomCursor.Instance.selectedWorldEntities.isAssigned) {
                if (CustomCursor.Instance.selectedWorldEntities.SingleSelectedEntity()) {
                    cursor.copyPropertiesTool.PipettePropertiesFromCurrent();
                    cursor.copyPropertiesTool.PipetteCursorStateFromCurrent();
                    cursor.primaryAction.forcePaste = true;
                } else {
                    CustomCursor.Instance.CopyCurrentSelectionWithoutWorkers();
                }
            } else {
                CustomCursor.Instance.copyPropertiesTool.PipettePropertiesFromCurrent();
            }
        } else if (gameActionSet.PasteProperties.WasPressed) {
            cursor.copyPropertiesTool.PasteToCurrent();
        } else if (gameActionSet.PipetteTool.WasPressed) {
            if (cursor.IsAnyActionAssigned()) {
                cursor.RevertToSelect();
            } else {
                cursor.copyPropertiesTool.PipettePropertiesFromCurrent();
                cursor.copyPropertiesTool.PipetteCursorStateFromCurrent();
            }
        } else if (gameActionSet.ToggleRemoveCursor.WasPressed) {
            // The build type is stored before the remove tool is assigned, so that
            // ToggleBackToBuildType can restore it on the next press.
            if (CustomCursor.Instance.cursorTool == CursorTool.RemoveBlockFilter || CustomCursor.Instance.cursorTool == CursorTool.RemoveBlock) {
                CustomCursor.Instance.ToggleBackToBuildType();
            } else {
                CustomCursor.Instance.StoreBuildType();
                CustomCursor.Instance.AssignPrimaryActionFromObject(CursorTool.RemoveBlockFilter);
            }
        } else if (gameActionSet.ToggleMoveCursor.WasPressed) {
            if (CustomCursor.Instance.cursorTool == CursorTool.Move) {
                cursor.primaryAction.Escape(false);
            } else {
                cursor.AssignPrimaryActionFromObject(CursorTool.Move);
            }
        } else if (gameActionSet.TogglePickUpItemCursor.WasPressed) {
            if (CustomCursor.Instance.cursorTool == CursorTool.PickUpItem) {
                cursor.primaryAction.Escape(false);
            } else {
                cursor.AssignPrimaryActionFromObject(CursorTool.PickUpItem);
            }
        } else     if (gameActionSet.IncreaseToolSize.WasPressed) {
            cursor.ModifyToolSize(1);
        } else     if (gameActionSet.DecreaseToolSize.WasPressed) {
            cursor.ModifyToolSize(-1);
        } else {
            handled = false;
        }
        if (handled) {
            return true;
        }
        // Context hotkeys are reached only when no general game key was handled in this call.
        if (inputContext == InputContext.PlacingObject) {
            return CheckPlaceObjectKeys();
        }
        if (inputContext == InputContext.Default) {
            return CheckDefaultHotkeys();
        }
        return false;
    }

    /// <summary>
    /// Alt shifts the slot up by 10, so key 3 with Alt targets slot 13. With Shift, the cursor's
    /// current primary action is written into that slot and stored, instead of the slot being
    /// activated.
    /// </summary>
    private void TestHotbar(int hotbarNum) {
        if (isAltButtonDown) {
            hotbarNum = 10 + hotbarNum;
        }
        if (isShiftButtonDown) {
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.BuildBlock);
            menu.hotbarPanel.SetHotbarNum(hotbarNum, CustomCursor.Instance.primaryAction.Value());
            menu.hotbarPanel.StoreHotbarNum(hotbarNum);
        } else {
            menu.hotbarPanel.ActivateHotbarNum(hotbarNum);
        }
    }

    void CheckMenuNavigationKeys() {
        if (Menu.IsInTextInputField) {
            return;
        }
    }

    /// <summary>
    /// Scans every stored record. Each record whose assignedSlot matches is loaded in turn, so when
    /// several match, the last one is the one that stays loaded. The hotbar is shown if it was
    /// hidden.
    /// </summary>
    void LoadHotbar(int hotbarGroupNum) {
        for (int i = 0; i < GameManager.Instance.hotbarConfigRecords.Count; i++) {
            HotbarConfigRecord record = GameManager.Instance.hotbarConfigRecords[i];
            if (record.assignedSlot == hotbarGroupNum) {
                SoundManager.PlayInterfaceSoundEffect(SoundEffectType.ButtonPressUp);
                menu.hotbarPanel.LoadConfigRecord(record);
                if (!menu.hotbarPanel.IsVisible()) {
                    SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
                    menu.hotbarPanel.Show();
                }
                menu.hotbarPanel.SelectActiveHotbarItem();
            }
        }
    }

    /// <summary>
    /// Zeroes only the per-call values. cameraPanOrigin and cameraPanDelta are left as they were.
    /// </summary>
    private void ClearCameraInputs() {
        cameraMoveInput = Vector2.zero;
        mouseDelta = Vector2.zero;
        cameraRotateDirection = 0f;
        cameraRotateDirectionVertical = 0f;
        zoomInput = 0f;
    }

    /// <summary>
    /// A fresh press takes precedence over a hold, and the primary action over the secondary. While
    /// primary is held, a secondary press is not seen in that call.
    /// </summary>
    bool CheckActionKeys() {
        bool handled = true;
        if (gameActionSet.PrimaryAction.WasPressed) {
            cursor.OnActionDown(cursor.primaryAction);
        } else if (gameActionSet.PrimaryAction.IsPressed) {
            cursor.OnActionHold(cursor.primaryAction);
        } else if (gameActionSet.SecondaryAction.WasPressed) {
            cursor.OnActionDown(cursor.secondaryAction);
        } else if (gameActionSet.SecondaryAction.IsPressed) {
            cursor.OnActionHold(cursor.secondaryAction);
        } else {
            handled = false;
        }
        return handled;
    }

    /// <summary>
    /// Uses Rect.Contains on the mouse position against the full screen size, so a cursor outside
    /// the game window is rejected.
    /// </summary>
    public static bool IsCursorOverScreen() {

        var screenRect = new Rect(0, 0, Screen.width, Screen.height);
        return screenRect.Contains(Input.mousePosition);
    }

    /// <summary>
    /// Returns zero unless the window has focus, edge scrolling is allowed, the cursor is on
    /// screen, the game is in play and the cursor is not over menus. The edge bands are 50 px at
    /// the left and right and 20 px at the top and bottom, with a base speed of ±2. The speed is
    /// scaled by InverseLerp(0.15, 1.15, timeAtScreenEdge). At 0.15 s or less the result is 0; at
    /// 0.65 s it is 0.5, giving 1.0; from 1.15 s on it is the full 2.0.
    /// </summary>
    public Vector2 ScreenEdgeMove() {
        if (!Application.isFocused || !allowScreenEdgeScrolling || !IsCursorOverScreen() || GameState.InGame != GameManager.Instance.gameState || CustomCursor.Instance.isOverMenus) {
            return Vector2.zero;
        }
        float minMouseEdgeDistance = 50;
        float minMouseEdgeDistanceTopBottom = 20;
        float accelerationRateMax = 2.0f;
        float xMove = 0;
        float yMove = 0;
        if (Input.mousePosition.x <= minMouseEdgeDistance && Input.mousePosition.x >= 0) {
            xMove = -1 * accelerationRateMax;
        } else if (Input.mousePosition.x >= Screen.width - minMouseEdgeDistance && Input.mousePosition.x <= Screen.width) {
            xMove = accelerationRateMax;
        }
        if (Input.mousePosition.y <= minMouseEdgeDistanceTopBottom && Input.mousePosition.y >= 0) {
            yMove = -1 * accelerationRateMax;
        } else if (Input.mousePosition.y >= Screen.height - minMouseEdgeDistanceTopBottom && Input.mousePosition.y <= Screen.height) {
            yMove = accelerationRateMax;
        }

        if (xMove == 0 && yMove == 0) {
            timeAtScreenEdge = 0;
        } else {
            timeAtScreenEdge += TimeManager.deltaMenuTime;
            xMove *= Mathf.InverseLerp(.15f, 1.15f, timeAtScreenEdge);
            yMove *= Mathf.InverseLerp(.15f, 1.15f, timeAtScreenEdge);
        }
        return new Vector2(xMove, yMove);
    }

    /// <summary>
    /// Ends both look and pan mode at once without waiting for the key releases.
    /// </summary>
    public void ClearCameraMoveFlags() {
        isInCameraPanMode = false;
        isInCameraLookMode = false;
    }

    /// <summary>
    /// Runs in every game state, even when the press path returned early, so releases always reach
    /// menu elements and cursor actions. DataOverlay works as a hold: the press shows the overlay
    /// and the release hides it.
    /// </summary>
    private void CheckKeyReleases() {

            if (null != CustomCursor.Instance.highlightedMenuElement && Input.GetKeyUp(KeyCode.Mouse0)) {
                CustomCursor.Instance.highlightedMenuElement.OnCursorRelease();
            }
            if (null != CustomCursor.Instance.highlightedMenuElement && Input.GetKeyUp(KeyCode.Mouse1)) {
                CustomCursor.Instance.highlightedMenuElement.OnSecondaryClickUp();
            }

        if (gameActionSet.PrimaryAction.WasReleased) {
            cursor.OnActionRelease(cursor.primaryAction);
        }
        if (gameActionSet.SecondaryAction.WasReleased) {
            cursor.OnActionRelease(cursor.secondaryAction);
        }
        if (gameActionSet.DataOverlay.WasReleased) {
            menu.HideDataOverlay();
        }
        if (gameActionSet.CameraLookMode.WasReleased && isInCameraLookMode) {
            isInCameraLookMode = false;
            cursor.forceTargetRefresh = true;
        }
        if (gameActionSet.CameraPanMode.WasReleased && isInCameraPanMode) {
            isInCameraPanMode = false;
            cursor.forceTargetRefresh = true;
        }
    }

    /// <summary>
    /// Example on a 1920x1080 screen with the mouse at (1920, 540) when movement starts. The screen
    /// middle is (960, 540), so cameraPanOrigin becomes (1440, 540). If the mouse later sits at x =
    /// 1680, cameraPanDelta.x = (1680 - 1440) / 1920 * 8 = 1.0.
    /// </summary>
    void CheckCameraMoveInputs() {
        if (ignoreAdditionalKeys) {
            return;
        }
        cameraMoveInput = gameActionSet.CameraMove.Value;
        if (cameraMoveInput != Vector2.zero) {
            if (!isMovingCamera) {
                Vector2 middle = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                cameraPanOrigin = new Vector2((Input.mousePosition.x + middle.x) / 2f, (Input.mousePosition.y + middle.y) / 2f);
            }
            isMovingCamera = true;
        } else {
            isMovingCamera = false;
        }

        cameraRotateDirection = 0;
        cameraRotateDirectionVertical = 0;
        zoomInput = 0;
        // Compared against lastMouse from the previous UpdateInput, so this is the mouse movement
        // between two calls.
        mouseDelta = new Vector2(Input.mousePosition.x - lastMouse.x, Input.mousePosition.y - lastMouse.y);

        if (isMovingCamera) {
            cameraPanDelta = new Vector2((Input.mousePosition.x - cameraPanOrigin.x) / Screen.width * 8.0f, (Input.mousePosition.y - cameraPanOrigin.y) / Screen.height * 8.0f);
        } else {
            cameraPanDelta = Vector2.zero;
        }
        cameraRotateDirection = gameActionSet.CameraRotate.Value;
        // Over a menu, zoom is not read. A change in zoom marks the camera's projection matrix for
        // rebuilding.
        if (!Menu.isCursorOverMenu) {
            if (gameActionSet.CameraZoom.HasChanged) {
                CameraManager.Instance.isProjectionMatrixStale = true;
            }
            zoomInput = gameActionSet.CameraZoom.Value;
        }

        // Held move or rotate keys keep the camera values wiped until all of them are released.
        if (isWaitingForNeutralAxis) {
            if (IsAnyCameraControlKeyDown()) {
                ClearCameraInputs();
            } else {
                isWaitingForNeutralAxis = false;
            }
        }

        //Logic for camera control mode
        if (gameActionSet.CameraLookMode.WasPressed) {
            // Entering look mode zeroes mouseDelta, so the call that enters the mode reports no
            // mouse movement. Because of the else-if, pressing look mode while already in it does
            // nothing, and pan mode is not checked in that call.
            if (!isInCameraLookMode) {
                isInCameraLookMode = true;
                cursor.forceTargetRefresh = true;
                mouseDelta = Vector2.zero;
                return;
            }
        }else if (gameActionSet.CameraPanMode.WasPressed && !isInCameraPanMode) {
            isInCameraPanMode = true;
            cursor.forceTargetRefresh = true;
            return;
        }
    }


    /// <summary>
    /// Static, so it reads the bindings through the cursor's UserInput instance rather than this
    /// one.
    /// </summary>
    public static string TextForActionMode(PlayerActionMode actionMode) {
        return TextDisplay.LabelForGameAction(PlayerActionForActionMode(actionMode).Name);
    }

    /// <summary>
    /// Reports whether the action for this mode has any binding in this instance's action set.
    /// </summary>
    public bool IsMapped(PlayerActionMode actionMode) {
        PlayerAction action = PlayerActionForActionMode(actionMode);
        return gameActionSet.IsMapped(action);
    }

    public string TextForBinding(PlayerActionMode actionMode) {
        PlayerAction action = PlayerActionForActionMode(actionMode);
        return gameActionSet.LabelForActionBinding(action);
    }

    /// <summary>
    /// Covers only the move and rotate keys; zoom is not included.
    /// </summary>
    bool IsAnyCameraControlKeyDown() {
        return gameActionSet.CameraMoveLeft.IsPressed || gameActionSet.CameraMoveRight.IsPressed || gameActionSet.CameraMoveForward.IsPressed || gameActionSet.CameraMoveBack.IsPressed || gameActionSet.CameraRotateClockwise.IsPressed || gameActionSet.CameraRotateCounterClockwise.IsPressed;
    }

    /// <summary>
    /// Releases the action set that Awake created.
    /// </summary>
    void OnDisable() {
        gameActionSet.Destroy();
    }

    /// <summary>
    /// Reads the action set through CustomCursor.Instance.userInput. Pause and Unpause both map to
    /// TogglePause. Any mode not listed returns null.
    /// </summary>
    public static PlayerAction PlayerActionForActionMode(PlayerActionMode mode) {
        var actionSet = CustomCursor.Instance.userInput.gameActionSet;
        switch (mode) {
            case PlayerActionMode.Build:
                return actionSet.BuildMenu;
            case PlayerActionMode.Economy:
                return actionSet.EconomyMenu;
            case PlayerActionMode.GoodsSupply:
                return actionSet.GoodsSupplyMenu;
            case PlayerActionMode.Production:
                return actionSet.ProductionMenu;
            case PlayerActionMode.Menu:
                return actionSet.OpenGameMenu;
            case PlayerActionMode.Remove:
                return actionSet.ToggleRemoveCursor;
            case PlayerActionMode.Move:
                return actionSet.ToggleMoveCursor;
            case PlayerActionMode.PickUpItem:
                return actionSet.TogglePickUpItemCursor;
            case PlayerActionMode.Research:
                return actionSet.ResearchMenu;
            case PlayerActionMode.Inventory:
                return actionSet.InventoryMenu;
            case PlayerActionMode.Workers:
                return actionSet.WorkerMenu;
            case PlayerActionMode.Pause:
                return actionSet.TogglePause;
            case PlayerActionMode.Unpause:
                return actionSet.TogglePause;
            case PlayerActionMode.ToggleGridView:
                return actionSet.ToggleGridOverlay;
            case PlayerActionMode.ViewMana:
                return actionSet.ManaPipeOverlay;
            case PlayerActionMode.ViewSteam:
                return actionSet.SteamPipeOverlay;
            case PlayerActionMode.ViewWater:
                return actionSet.WaterPipeOverlay;
            case PlayerActionMode.ViewOmni:
                return actionSet.OmniPipeOverlay;
            case PlayerActionMode.ViewMining:
                return actionSet.MiningOverlay;
            case PlayerActionMode.ViewGrid:
                return actionSet.GridOverlay;
            case PlayerActionMode.ColumnSelect:
                return actionSet.ColumnSelectMode;
            case PlayerActionMode.BlockSelect:
                return actionSet.BlockSelectMode;
        }
        return null;
    }

}
