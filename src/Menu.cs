/*
 * Central UI controller for the game scene. One MonoBehaviour, reached through the static
 * Instance, holds references to every panel and prefab, keeps a stack of modal panels and decides
 * which entity panels follow the cursor. ShowMenu and HideMenu push and pop modalMenuStack and
 * raise didMenuStateChange. UpdateInterface consumes that flag once per frame to re-check menu
 * pausing, and it also redraws panels flagged stale. SetTargetOverlayState picks the structure
 * overlay layer, and UpdateInterface then animates the camera, logic grid and per-layer visibility
 * toward it at a fixed rate. Awake must run before Instance is used, and InitDynamicMenus must run
 * before ResetToDefaultDisplayState, IsGameMenuVisible or AssessMenuPauseState, which use the
 * menus it creates without null checks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Awake overwrites the static instance, so the Menu that woke last is the one Instance returns.
/// Most static helpers go through Instance and need Awake to have run.
/// </summary>
public class Menu : MonoBehaviour
{
    /// <summary>
    /// Assigned only in Awake; static helpers read it either directly or through Instance.
    /// </summary>
    static Menu instance;
    public static Menu Instance { get { return instance; } }
    /// <summary>
    /// Read on every access, so it always reflects whatever CustomCursor.Instance holds at that
    /// moment.
    /// </summary>
    private CustomCursor cursor { get { return CustomCursor.Instance; } }
    public MenuPrefabManager menuPrefabManager;

    public RectTransform menuRectTransform;
    public GraphicRaycaster graphicRaycaster;
    public Canvas canvas;
    public CanvasScaler canvasScaler;
    public AudioSource audioSource;

    public SelectionPanel selectionPanel;
    public ActionButtonPanel actionButtonPanel;
    public BuildActionPanel buildActionPanel;
    public BuildMenu buildMenu;
    public InventoryPanel inventoryPanel;
    public BaseLevelPanel baseLevelPanel;
    public ResearchPanel researchPanel;
    public EconomyPanel economyPanel;
    public GoodsSupplyPanel goodsSupplyPanel;
    public HouseHappinessPanel houseHappinessPanel;
    public PlayerInventoryPanel playerInventoryPanel;
    public ContextInventoryPanel contextInventoryPanel;
    public CursorDisplay cursorDisplay;
    public NotificationPanel notificationPanel;
    public FilterConfigPanel filterConfigPanel;
    /// <summary>
    /// NonSerialized menus such as this one are never filled from the scene; they stay null until
    /// InitDynamicMenus instantiates them.
    /// </summary>
    [System.NonSerialized] public NumberInputPanel numberInputPanel;
    public PowerNetworkInspectorPanel powerNetworkInspectorPanel;
    public GameObject inspectorPanelParent;
    public GameObject agentAlertParent;
    public GameObject lineRendererParent;
    public PlayerMessagePanel playerMessagePanel;
    public GuideMenu guideMenu;
    [System.NonSerialized] public FileMenu fileMenu;
    public GameObject pauseParent;
    public PausePanel pausePanel;
    [System.NonSerialized] public ItemFilterPanel itemFilterPanel;
    public ItemSlotDetailPanel itemSlotDetailPanel;
    public DebugPanel debugPanel;
    public BasicMenu basicMenu;
    public HomePanel homePanel;
    public ModalMessagePanel modalMessagePanel;
    public ControlsMenu controlsMenu;
    public TutorialPanel tutorialPanel;
    public VictoryPanel victoryPanel;
    public TerrainGenMenu terrainGenMenu;
    public ItemPickerPanel itemPickerPanel;
    [System.NonSerialized] public CreateGameMenu createGameMenu;
    [System.NonSerialized] public EditRulesMenu editRulesMenu;
    public VideoPreferencesMenu videoPreferencesMenu;
    public ContextTipMenu contextTipMenu;
    public ItemTooltipPanel itemTooltipPanel;
    public HotbarPanel hotbarPanel;
    public AudioControlsPanel audioControlsPanel;
    public LinkedResourcePanel linkedResourcePanel;
    public RecipeSelectPanel recipeSelectPanel;
    [System.NonSerialized] public ResourceGenMenu resourceGenMenu;
    [System.NonSerialized] public ExportMenu exportMenu;
    public WorkerOverviewPanel workerOverviewPanel;
    public ProductionChartPanel productionChartPanel;
    public CreditsPanel creditsPanel;

    public Image selectionCursorImage;
    public RectTransform selectionCursorRect;
    public PopupMenu cursorPopupMenu;

    /// <summary>
    /// Built in Awake from the selection panel prefab and reset by HideDataOverlay.
    /// </summary>
    public DynamicPool<EntityHighlightPanel> entityHighlightPanelPool;

    ItemListMessagePanel itemListMessagePanel;

    public GameObject disclaimerPanel;
    public Text disclaimerLabel;

    /// <summary>
    /// Ordered bottom to top: the last element is the topmost modal panel. Within this class only
    /// ShowMenu adds to it and only HideMenu removes from it.
    /// </summary>
    public List<MenuPanel> modalMenuStack;

    // Prefabs
    public GameObject playerInventoryItemPrefab;
    public GameObject inhabitantGridItemPrefab;
    public GameObject costIconPrefab;
    public GameObject craftArrowPrefab;
    public GameObject cursorIconPrefab;
    public GameObject lockedIconPrefab;
    public GameObject entitySelectionPanelPrefab;
    public GameObject buttonAlertPrefab;
    public GameObject statusBarItemPrefab;
    public GameObject entityAlertPrefab;
    public GameObject temporaryAlertPrefab;
    public GameObject targetInventoryPanelPrefab;
    public GameObject terrainPurchasePanelPrefab;
    public GameObject itemListMessagePanelPrefab;
    public GameObject resourceGenMenuPrefab;
    public GameObject createGameMenuPrefab;
    public GameObject editRulesMenuPrefab;
    public GameObject popupMenuPrefab;
    public GameObject exportMenuPrefab;
    public GameObject fileMenuPrefab;
    public GameObject itemFilterPanelPrefab;
    public GameObject targetItemIconPrefab;
    public GameObject targetPanelRowPrefab;
    public GameObject happinessAlertPrefab;
    public GameObject entityHighlightIconPrefab;
    public GameObject itemIconPrefab;
    public GameObject verticalHoverPanelPrefab;

    public GameObject listSpacerPrefab;
    public GameObject textItemPrefab;
    public GameObject embeddedButtonPrefab;
    public GameObject embeddedButtonIconPrefab;
    public GameObject listButtonPrefab;
    public GameObject listButtonIconPrefab;
    public GameObject checkboxItemPrefab;
    public GameObject textInputPrefab;
    public GameObject textInputIconPrefab;
    public GameObject numberInputPanelPrefab;

    // Entity
    public EntityHighlightPanel entityHighlightPanel;
    public EntityHighlightPanel entitySelectionPanel;
    public EntityHighlightPanel entityTargetingPanel;
    public TargetInventoryPanel buildingInventoryTargetPanel;
    public TerrainPurchasePanel terrainPurchasePanel;
    public List<EntityHighlightPanel> debugPanels;

    /// <summary>
    /// The five layers that UpdateInterface animates each frame. The named fields below point at
    /// the same objects, so either handle reaches the same state.
    /// </summary>
    List<OverlayLayerState> overlayStates;
    public OverlayLayerState steamLayerState;
    public OverlayLayerState manaLayerState;
    public OverlayLayerState omniLayerState;
    public OverlayLayerState miningLayerState;
    public OverlayLayerState waterLayerState;

    LineRenderer agentTargetLine;

    VerticalHoverPanel verticalHoverPanel;
    public Image selectionCursor;

    public InventoryGridItem draggedInventoryItem;
    /// <summary>
    /// Written only through UpdateDropTarget in this class.
    /// </summary>
    public GameObject currentDropTarget;

    public InputField debugInput;
    /// <summary>
    /// Scratch list shared by every ClearGridExcept call; it is emptied after each use, so it never
    /// carries destroyed objects from one call to the next.
    /// </summary>
    static List<GameObject> tempDestroyObjectList = new List<GameObject>();

    /// <summary>
    /// The layer the interface is moving toward. Terrain is never stored here, because
    /// SetTargetOverlayState maps it to None.
    /// </summary>
    StructureOverlayLayer _targetOverlayState;
    /// <summary>
    /// Progress values from 0 (fully off) to 1 (fully on), advanced by UpdateInterface toward the
    /// current target layer.
    /// </summary>
    [System.NonSerialized] public float overheadCameraTransition;
    [System.NonSerialized] public float logicGridTransition;

    public Transform entityAlertRoot;
    public Transform pooledAlertRoot;
    public Transform modalMenuRoot;
    public Transform dynamicMenuRoot;

    /// <summary>
    /// Static so that code without a Menu reference can test it; refreshed by UpdateCursor.
    /// </summary>
    public static bool isCursorOverMenu;
    public bool isAltMenuVisible;
    /// <summary>
    /// Raised when a modal panel is shown or hidden, so the pause state is re-checked once in the
    /// next UpdateInterface rather than on every Show or Hide.
    /// </summary>
    bool didMenuStateChange;

    public MenuPanel TopModalPanel()
    {
        // Returns null on an empty stack, which ModalMenuState turns into MenuClassification.None.
        if (modalMenuStack.Count == 0)
            return null;
        return modalMenuStack[modalMenuStack.Count-1];
    }

    void Awake()
    {
        // Registered before anything else, so static helpers that go through Instance work from
        // this point on.
        instance = this;
        debugInput.gameObject.SetActive(false);
        debugPanels = new List<EntityHighlightPanel>();
        modalMenuStack = new List<MenuPanel>();
        playerMessagePanel.ShowMessage(null);
        selectionCursor.enabled = false;
        // Three standing panels for the hovered, selected and targeted entity. CalcEntityPanels
        // decides which of them is visible.
        entityHighlightPanel = AddHighlightPanel("Highlighted Entity");
        entitySelectionPanel = AddHighlightPanel("Selected Entity");
        entityTargetingPanel = AddHighlightPanel("Targeted Entity");
        temporaryAlertPool = new DynamicPool<TemporaryAlert>(temporaryAlertPrefab, 4, pooledAlertRoot, false);
        // Gives ToggleLogicPlane a layer to reopen before any overlay has been chosen: the plain
        // grid view.
        lastOverlayView = StructureOverlayLayer.Grid;
        debugPanel.Hide();
        buildActionPanel.Init();
        // Builds the disclaimer text from the current version string.
        disclaimerLabel.text = "Factory Town (Pre-Release Version " + ChangeNotes.VersionString + ") www.gamestudio.example";


        // The order of Add calls below is the order in which UpdateInterface animates each layer
        // and applies its visibility.
        overlayStates = new List<OverlayLayerState>();
        steamLayerState = new OverlayLayerState(StructureOverlayLayer.Steam);
        waterLayerState = new OverlayLayerState(StructureOverlayLayer.Water);
        manaLayerState = new OverlayLayerState(StructureOverlayLayer.Mana);
        omniLayerState = new OverlayLayerState(StructureOverlayLayer.Omni);
        miningLayerState = new OverlayLayerState(StructureOverlayLayer.Mining);

        overlayStates.Add(steamLayerState);
        overlayStates.Add(manaLayerState);
        overlayStates.Add(omniLayerState);
        overlayStates.Add(miningLayerState);
        overlayStates.Add(waterLayerState);

        entityHighlightPanelPool = new DynamicPool<EntityHighlightPanel>(entitySelectionPanelPrefab, 10, transform, false);

    }

    /// <summary>
    /// Instantiates each runtime-only modal menu under modalMenuRoot and deactivates it at once, so
    /// each stays hidden until shown. Calling this again creates a second set and repoints the
    /// fields at the new copies.
    /// </summary>
    public void InitDynamicMenus()
    {
        resourceGenMenu = Instantiate(resourceGenMenuPrefab, Instance.modalMenuRoot).GetComponent<ResourceGenMenu>();
        resourceGenMenu.gameObject.SetActive(false);

        exportMenu = Instantiate(exportMenuPrefab, Instance.modalMenuRoot).GetComponent<ExportMenu>();
        exportMenu.gameObject.SetActive(false);

        fileMenu = Instantiate(fileMenuPrefab, Instance.modalMenuRoot).GetComponent<FileMenu>();
        fileMenu.gameObject.SetActive(false);

        createGameMenu = Instantiate(createGameMenuPrefab, Instance.modalMenuRoot).GetComponent<CreateGameMenu>();
        createGameMenu.gameObject.SetActive(false);

        editRulesMenu = Instantiate(editRulesMenuPrefab, Instance.modalMenuRoot).GetComponent<EditRulesMenu>();
        editRulesMenu.gameObject.SetActive(false);

        itemFilterPanel = Instantiate(itemFilterPanelPrefab, Instance.modalMenuRoot).GetComponent<ItemFilterPanel>();
        itemFilterPanel.gameObject.SetActive(false);

        numberInputPanel = Instantiate(numberInputPanelPrefab, Instance.modalMenuRoot).GetComponent<NumberInputPanel>();
        numberInputPanel.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Hides the in-game panels and menus. fileMenu is null-checked but itemFilterPanel is not, so
    /// InitDynamicMenus must already have run.
    /// </summary>
    public void ResetToDefaultDisplayState()
    {
        hotbarPanel.Hide();
        researchPanel.Hide();
        buildMenu.Hide();
        guideMenu.Hide();
        notificationPanel.Hide();
        if (null != fileMenu) fileMenu.Hide();
        buildActionPanel.Hide();
        
        pauseParent.gameObject.SetActive(false);
        inventoryPanel.Hide();
        playerInventoryPanel.Hide();
        contextInventoryPanel.Hide();
        itemFilterPanel.Hide();
        filterConfigPanel.Hide();
        powerNetworkInspectorPanel.Hide();
        buildActionPanel.actionStatusBar.gameObject.SetActive(false);
        modalMessagePanel.Hide();
    }

    public bool IsShowingModalMenu()
    {
        // Only the topmost panel's classification counts; panels lower in the stack are not
        // consulted.
        return ModalMenuState() != MenuClassification.None;
    }

    public bool IsModalBlockingWorldCursor()
    {
        // Unlike ModalMenuState, this scans the whole stack. Any unpinned panel that is
        // ModalExclusivePermanent or sets blocksWorldCursor blocks the cursor, even with other
        // panels above it.
        foreach (MenuPanel panel in modalMenuStack)
        {
            if (panel.isPinned)
                continue;   // Pinned modal panels don't block interaction with the world
            MenuClassification modalState = panel.IsModal();
            if (modalState == MenuClassification.ModalExclusivePermanent)
                return true;
            if (panel.blocksWorldCursor)
                return true;
        }
        return false;
    }

    public MenuClassification ModalMenuState()
    {
        MenuPanel panel = TopModalPanel();
        if (null == panel)
            return MenuClassification.None;
        else 
            return panel.IsModal();
    }

    /// <summary>
    /// Hides every unpinned ModalOverlay or ModalExclusiveDismissable panel and returns whether
    /// there was at least one; ModalExclusivePermanent panels stay open. Example: a stack holding a
    /// pinned overlay and an unpinned dismissable panel hides only the second and returns true.
    /// </summary>
    public bool HideDismissableModalMenus()
    {
        // Targets are gathered first and hidden in a second pass. If Hide reaches HideMenu, which
        // removes panels from modalMenuStack, the stack is then not changed while it is being
        // enumerated.
        List<MenuPanel> panelsToHide = new List<MenuPanel>();
        foreach (MenuPanel panel in modalMenuStack)
        {
            MenuClassification modalState = panel.IsModal();
            if (modalState == MenuClassification.ModalOverlay ||
                modalState == MenuClassification.ModalExclusiveDismissable)
            {
                if (!panel.isPinned)
                    panelsToHide.Add(panel);
            }
        }
        bool foundDismissable = false;
        foreach (MenuPanel panel in panelsToHide)
        {
            foundDismissable = true;
            panel.Hide();
        }
        return foundDismissable;
    }

    /// <summary>
    /// Same two-pass pattern, but every unpinned panel is hidden regardless of classification,
    /// including ModalExclusivePermanent ones.
    /// </summary>
    public void HideAllModalPanels()
    {
        List<MenuPanel> panelsToHide = new List<MenuPanel>();
        foreach (MenuPanel panel in modalMenuStack)
        {
            if (panel.isPinned)
                continue;
            panelsToHide.Add(panel);
        }
        foreach (MenuPanel panel in panelsToHide)
        {
            panel.Hide();
        }
    }

    /// <summary>
    /// Creates a standalone highlight panel as a child of the menu and leaves it inactive. Becoming
    /// the first sibling makes it draw beneath the menu's other children.
    /// </summary>
    public EntityHighlightPanel AddHighlightPanel(string editorName)
    {
        GameObject newPanel = Instantiate(entitySelectionPanelPrefab);
        EntityHighlightPanel pScript = newPanel.GetComponent<EntityHighlightPanel>();
        pScript.transform.SetParent(transform);
        pScript.transform.SetAsFirstSibling();
        // SetParent keeps world scale by default, which can leave an odd localScale under a scaled
        // canvas; resetting it keeps the panel at its prefab size.
        pScript.rectTransform.localScale = Vector3.one;
        pScript.gameObject.SetActive(false);
        return pScript;
    }

    //Some menu elements animate in over time when opening/closing them;
    //this function progresses those animations, and tests if they are still progressing
    bool TryUpdateAnimation(ref float value, bool dir)
    {
        //If we're increasing value, but we've already hit the max, break
        if (dir == true && value >= 1f)
        {
            // Returning before any change tells callers that the value already sits at the end it
            // is heading for, so they skip work that matters only during a transition.
            return false;
        }

        //If we're decreasing value, but we've already hit the min, break
        if (dir == false && value <= 0f)
        {
            return false;
        }

        //Choose whether to be negative or positive indicates in/out
        float step = dir ? 3f : -3f;

        //Increment the animation
        value += TimeManager.deltaMenuTime * step;

        //Clamp the animation
        value = Mathf.Clamp01(value);

        // The rate is 3 per unit of TimeManager.deltaMenuTime, so a full 0-to-1 run takes a third
        // of a unit. Example: value 0.5 with deltaMenuTime 0.1 and dir true gives 0.8, and the
        // next 0.1 gives 1.1, clamped to 1. True is still returned on the step that reaches the
        // end, so callers get one last update at the final value.
        return true;
    }

    //Use this when you don't need to know if the animation did update
    void UpdateAnimation(ref float value, bool dir)
    {
        //See beginning of function above
        float step = dir ? 3f : -3f;
        // Same rate as TryUpdateAnimation but without the early exit; the clamp makes extra calls
        // at either end harmless.
        value += TimeManager.deltaMenuTime * step;
        value = Mathf.Clamp01(value);
    }

    public void UpdateCursor()
    {
        // IsPointerOverGameObject reports whether the pointer is over an object handled by the
        // current EventSystem, such as a UI element under a raycaster.
        isCursorOverMenu = EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>
    /// Per-frame driver. It advances transitions first, then runs the deferred pause check, then
    /// redraws panels whose isStale flag was raised, so several changes within one frame cost a
    /// single redraw.
    /// </summary>
    public void UpdateInterface()
    {
        // Captured before the logic grid advances, so the zero-crossing test below can compare the
        // old value with the new one.
        float lastLogicGridTransition = logicGridTransition;
        //Incrementing the logic layer
        if (TryUpdateAnimation(ref overheadCameraTransition, _targetOverlayState != StructureOverlayLayer.None))
        {
            // overheadCameraTransition heads toward 1 for every target except None, including
            // Grid. The camera projection is flagged for a rebuild only while the value is
            // actually changing.
            CameraManager.Instance.isProjectionMatrixStale = true;
        }
        // The logic grid animates in only for real overlay layers, because IsInOverlayState
        // excludes Grid.
        if (TryUpdateAnimation(ref logicGridTransition, IsInOverlayState()))
        {
            bool wasInPerspective = lastLogicGridTransition > 0f;
            MaterialManager.Instance.SetGridPlaneMaterialAnimation(logicGridTransition);
            bool isInPerspective = logicGridTransition > 0f;
            // SetLogicPlaneState runs only when the value leaves or returns to 0. Going from 0 to
            // 0.05 turns the plane on, 0.05 to 0.4 does nothing, and 0.02 to 0 turns it off.
            if (wasInPerspective != isInPerspective)
            {
                TerrainManager.SetLogicPlaneState(isInPerspective);
            }
        }

        foreach (OverlayLayerState overlayState in overlayStates)
        {
            // A layer's currentVisibilityState is pushed to the world only when its
            // UpdateAnimation returns true, which spares a pass over every structure definition on
            // other frames.
            if (overlayState.UpdateAnimation(_targetOverlayState))
            {
                UpdateOverlayStructureVisibility(overlayState.layer, overlayState.currentVisibilityState);
            }
        }

        if (didMenuStateChange)
        {
            AssessMenuPauseState();
            // Cleared after the check, so pausing is assessed once per frame however many panels
            // opened or closed.
            didMenuStateChange = false;
        }

        if (contextTipMenu.isStale)
        {
            contextTipMenu.ShowForCurrentCursor();
        }
        if (buildActionPanel.isStale)
        {
            buildActionPanel.UpdateDisplay();
        }
        // These panels must also be visible to redraw. This method leaves a hidden panel's stale
        // flag set, so the panel can catch up when it is shown.
        if (contextInventoryPanel.isStale && contextInventoryPanel.gameObject.activeInHierarchy)
        {
            contextInventoryPanel.UpdateDisplay();
        }
        if (inventoryPanel.isStale && inventoryPanel.IsVisible())
        {
            inventoryPanel.UpdateDisplay();
        }
        if (goodsSupplyPanel.isStale && goodsSupplyPanel.IsVisible())
        {
            goodsSupplyPanel.UpdateDisplay();
        }

        // Runs every frame, unlike the stale-gated updates above.
        buildActionPanel.UpdateNotificationDisplay();

        TileHighlightManager.Instance.UpdateInterface();
    }

    /// <summary>
    /// Applies one layer's visibility to every structure type and every pooled mana pipe item. For
    /// the mining layer it also applies to the meshes attached to underground item sources,
    /// skipping sources that have none.
    /// </summary>
    public void UpdateOverlayStructureVisibility(StructureOverlayLayer affectedLayer, bool visibilityState)
    {
        foreach (KeyValuePair<StructureType, StructureDef> kvp in Crafting.structureDefinitions)
        {
            BuildingManager.TestOverlayVisbility(kvp.Key, affectedLayer, visibilityState);
        }
        foreach (ManaPipeItem item in AgentManager.Instance.manaPipeItemPool)
        {
            item.SetEnabledLayer(affectedLayer, visibilityState);
        }
        if (affectedLayer == StructureOverlayLayer.Mining)
        {
            foreach (ItemSource underground in
                BuildingManager.Instance.undergroundItemSources)
            {
                if (null != underground.attachedMeshRender)
                {
                    underground.attachedMeshRender.SetActive(visibilityState);
                }
            }
        }

    }

    public void ToggleLogicPlane()
    {
        // With no overlay active, this opens the layer tied to the cursor's structure type, or
        // failing that lastOverlayView; any active overlay is closed. Example: holding a structure
        // whose OverlayLayer is Steam opens Steam even if Mana was used last.
        if (Instance.OverlayState() == StructureOverlayLayer.None)
        {
            StructureOverlayLayer layer = cursor.cursorStructureType.OverlayLayer();
            if (layer != StructureOverlayLayer.None)
            {
                SetTargetOverlayState(layer);
                return;
            }
            SetTargetOverlayState(lastOverlayView);
        }
        else
        {
            SetTargetOverlayState(StructureOverlayLayer.None);
        }
    }

    /// <summary>
    /// Tells whether a grid height belongs to the target layer. The first visibleOverlayLayers
    /// entry whose layer matches decides by exact gridY. If no entry matches, only heights below
    /// GridPos.minOverlayLayer count.
    /// </summary>
    public bool MatchesCurrentLayer(int gridHeight)
    {
        foreach (OverlayLayerConfig layer in Data.Instance.visibleOverlayLayers)
        {
            if (_targetOverlayState == layer.layer)
            {
                return gridHeight == layer.gridY;
            }
        }
        return gridHeight < GridPos.minOverlayLayer;
    }

    /// <summary>
    /// Hands out the single shared hover panel. An existing one is emptied and reactivated for
    /// reuse; otherwise one is created under dynamicMenuRoot on the first call. Callers fill it
    /// after it is returned.
    /// </summary>
    public static VerticalHoverPanel GetVerticalHoverPanel()
    {
        // Assume that only one such panel would exist at any time
        if (null != Instance.verticalHoverPanel)
        {
            // ClearGrid uses Destroy, which Unity completes at the end of the frame, so the old
            // rows still exist until then.
            ClearGrid(Instance.verticalHoverPanel.layoutGroup);
            Instance.verticalHoverPanel.gameObject.SetActive(true);
            return Instance.verticalHoverPanel;
        }
        Instance.verticalHoverPanel = InstantiatedMenuObject(Instance.verticalHoverPanelPrefab, Instance.dynamicMenuRoot)
            .GetComponent<VerticalHoverPanel>();
        return Instance.verticalHoverPanel;
    }

    public static void HideVerticalHoverPanel()
    {
        if (null != Instance.verticalHoverPanel)
        {
            Instance.verticalHoverPanel.Hide();
        }

    }

    /// <summary>
    /// Clears the cursor's selection first, then toggles: asking for the layer already targeted
    /// turns overlays off, and any other layer switches to it.
    /// </summary>
    public void ToggleLogicPlane(StructureOverlayLayer layer)
    {
        CustomCursor.Instance.ClearSelection();
        if (layer == _targetOverlayState)
        {
            SetTargetOverlayState(StructureOverlayLayer.None);
            return;
        }
        SetTargetOverlayState(layer);
    }

    public StructureOverlayLayer OverlayState()
    {
        return _targetOverlayState;
    }

    public bool IsInOverlayState()
    {
        // Grid counts as not being in an overlay: it is the plain grid view, not a structure
        // overlay.
        return _targetOverlayState != StructureOverlayLayer.None &&
            _targetOverlayState != StructureOverlayLayer.Grid;
    }

    /// <summary>
    /// Sets the layer UpdateInterface animates toward and immediately refreshes everything that
    /// depends on it.
    /// </summary>
    public void SetTargetOverlayState(StructureOverlayLayer layer)
    {
        StructureOverlayLayer targetLayer = layer;
        // Terrain is stored as None, but the unmapped layer is still used below to decide whether
        // alerts are visible.
        if (layer == StructureOverlayLayer.Terrain)
            targetLayer = StructureOverlayLayer.None;

        // Requesting the current layer does nothing, so none of the refreshes below run.
        // Requesting Terrain while at None also returns here.
        if (_targetOverlayState == targetLayer)
            return;

        _targetOverlayState = targetLayer;
        buildActionPanel.isStale = true;
        TerrainManager.SetLogicPlaneColliderState(IsInOverlayState());
        // Entity alerts are shown only in the plain views (Terrain, None, Grid) and hidden under
        // structure overlays.
        entityAlertRoot.gameObject.SetActive(layer == StructureOverlayLayer.Terrain || layer == StructureOverlayLayer.None ||
            layer == StructureOverlayLayer.Grid);
        // activeInHierarchy also needs every parent to be active, so alerts are refreshed only
        // when they can actually be seen.
        if (entityAlertRoot.gameObject.activeInHierarchy)
        {
            foreach (EntityAlert alert in entityAlertRoot.GetComponentsInChildren<EntityAlert>())
            {
                alert.UpdateDisplay();
            }
        }

        if (_targetOverlayState != StructureOverlayLayer.None)
        {
            // lastOverlayView keeps the most recent non-None layer, which may be Grid, so
            // ToggleLogicPlane can reopen it.
            lastOverlayView = _targetOverlayState;
        }
        TileHighlightManager.Instance.areOverlayHighlightsStale = true;
        // The cursor compatibility check is skipped when overlays are being turned off.
        if (StructureOverlayLayer.None != _targetOverlayState)
            cursor.CheckCompatibilityWithLayer(_targetOverlayState);
        cursor.cursorPreview.UpdatePreviewMaterialForOverlayState();
        MaterialManager.Instance.CalcInvertedPipes();
    }

    /// <summary>
    /// Shows a panel and keeps modalMenuStack in step with its classification. Exclusive panels
    /// first close every unpinned modal panel and drop the cursor's selection and highlight.
    /// Exclusive and overlay panels are then pushed, unless already on top, and pending camera-move
    /// flags are cleared. A null panel does nothing.
    /// </summary>
    public void ShowMenu(MenuPanel m)
    {
        if (null != m)
        {
            MenuClassification modalState = m.IsModal();
            if (modalState == MenuClassification.ModalExclusiveDismissable || 
                modalState == MenuClassification.ModalExclusivePermanent)
            {
                HideAllModalPanels();
                CustomCursor.Instance.ClearSelection();
                CustomCursor.Instance.ClearHighlight();
                // Only the top entry is compared, so showing the current top panel again does not
                // push a duplicate.
                if (m != TopModalPanel())
                    modalMenuStack.Add(m);
                CustomCursor.Instance.userInput.ClearCameraMoveFlags();
            }
            if (modalState == MenuClassification.ModalOverlay)
            {
                if (m != TopModalPanel())
                    modalMenuStack.Add(m);
                CustomCursor.Instance.userInput.ClearCameraMoveFlags();
            }
        }
        if (null != m)
        {
            // Activation follows the stack update whatever the classification; panels classified
            // None are simply turned on and not tracked.
            m.gameObject.SetActive(true);
            if (m.IsModal() != MenuClassification.None)
            {
                // Only panels with a modal classification trigger the deferred pause check in
                // UpdateInterface.
                didMenuStateChange = true;
                buildActionPanel.isStale = true;
            }
        }
    }

    public void ShowDataOverlay()
    {
        CustomCursor.Instance.ClearHighlight();
        CustomCursor.Instance.ClearSelection();   
        // The flag is set before the loops so that each CalcOverlayState call below sees the
        // overlay as on.
        isAltMenuVisible = true;
  
        // Every building, structure and rail cart recomputes its overlay state.
        foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building building in kvp.Value)
            {           
                building.CalcOverlayState();
            }
        }
        foreach (var kvp in BuildingManager.Instance.structures.dictionary)
        {
            foreach (Structure structure in kvp.Value)
            {
                structure.CalcOverlayState();
            }
        }
        foreach (RailCart railCart in AgentManager.Instance.railCarts)
        {
            railCart.CalcOverlayState();
        }
    }

    public void HideDataOverlay()
    {
        // Cleared before buildings recompute, so each one sees the overlay as off.
        isAltMenuVisible = false;
   
        foreach (var kvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building building in kvp.Value)
            {
                building.CalcOverlayState();
            }
        }

        // Resets the highlight panel pool once the buildings have been recomputed.
        entityHighlightPanelPool.Reset();
    }

    public void HideMenu(MenuPanel m)
    {
        // A null panel only logs a warning.
        if (null == m)
        {
            Debug.LogWarning("Can't hide null menu!");
            return;
        }
        // An already hidden panel returns here, so its stack entry, pin and position are left as
        // they are.
        if (!m.IsVisible())
            return;

        if (modalMenuStack.Contains(m))
        {
            // Leaving the stack unpins the panel and moves it back to localWakePosition, so it
            // reopens unpinned at its starting place.
            m.isPinned = false;
            m.transform.localPosition = m.localWakePosition;
            modalMenuStack.Remove(m);
        }

        m.gameObject.SetActive(false);
        if (m.IsModal() != MenuClassification.None)
        {
            didMenuStateChange = true;
            buildActionPanel.isStale = true;
        }
    }

    public static void ShowImmediateMessage(string message)
    {
        Instance.playerMessagePanel.ShowImmediateMessage(message);
    }

    public static void ShowTimedMessage(string message)
    {
        Instance.playerMessagePanel.ShowTimedMessage(message);
    }

    /// <summary>
    /// Only this variant checks Instance, so it can be called before Awake; the two methods above
    /// need Instance to exist.
    /// </summary>
    public static void ShowPlayerMessage(string message)
    {
        if (null != Instance)
            Instance.playerMessagePanel.ShowMessage(message);
    }

    public static void ClearGrid(LayoutGroup grid)
    {
        ClearGridExcept(grid, null);
    }

    /// <summary>
    /// Destroys every child of a layout group except excludeObject; passing null removes all
    /// children, since no child equals null. Children are collected before any is destroyed, so the
    /// transform is not changed while it is enumerated.
    /// </summary>
    public static void ClearGridExcept(LayoutGroup grid, GameObject excludeObject)
    {
        foreach (Transform child in grid.transform)
        {
            if (child.gameObject != excludeObject)
                tempDestroyObjectList.Add(child.gameObject);
        }
        tempDestroyObjectList.ForEach(delegate (GameObject child)
        {
            GameObject.Destroy(child);
        });
        tempDestroyObjectList.Clear();
    }

    /// <summary>
    /// Instantiate with a parent keeps the prefab's local values; the scale is forced to one so the
    /// object ignores any scale on the prefab root.
    /// </summary>
    public static GameObject InstantiatedMenuObject(GameObject prefab, Transform parent)
    {
        GameObject instance = Instantiate(prefab, parent);
        instance.transform.localScale = Vector3.one;
        return instance;
    }

    public static GridItem InstantiatedGridItem(GameObject prefab, StatusGroup parentStatusGroup)
    {
        return parentStatusGroup.AddGridItem(prefab);
    }

    public static PlayerInventoryItem AddPlayerInventoryGridItem(LayoutGroup parentGrid)
    {
        return InstantiatedMenuObject(Instance.playerInventoryItemPrefab, parentGrid.transform).GetComponent<PlayerInventoryItem>();
    }

    public void HideInterface()
    {
        inventoryPanel.Hide();
        hotbarPanel.Hide();
        buildActionPanel.Hide();
        disclaimerPanel.SetActive(false);
        pausePanel.Hide();
        entityAlertRoot.gameObject.SetActive(false);
    }
    public CostIcon AddCostIcon(Transform parentGrid)
    {
        // This instantiates without a parent and re-parents afterwards; the scale reset undoes the
        // change SetParent makes to preserve world scale.
        GameObject instance = Instantiate(Instance.costIconPrefab);
        instance.transform.SetParent(parentGrid);
        instance.transform.localScale = Vector3.one;
        return instance.GetComponent<CostIcon>();
    }
    public CostIcon AddCostIcon(Transform parentGrid, ItemCount costToDisplay)
    {
        CostIcon icon = AddCostIcon(parentGrid);
        icon.LoadCost(costToDisplay);
        return icon;
    }

    public CostIcon AddProductionTimeIcon(Transform parentGrid, float time)
    {
        // Reuses the cost icon prefab for a duration instead of calling LoadCost. It sets
        // loadedItem to UtilityProductionTime, uses the production-time sprite and formats the
        // label with TextDisplay.LabelForProductionTime.
        GameObject instance = Instantiate(Instance.costIconPrefab);
        instance.transform.SetParent(parentGrid);
        instance.transform.localScale = Vector3.one;
        CostIcon icon = instance.GetComponent<CostIcon>();
        icon.loadedItem = ItemType.UtilityProductionTime;
        icon.itemIcon.sprite = IconManager.Instance.productionTime;
        icon.textLabel.text = TextDisplay.LabelForProductionTime(time);

        return icon;
    }

    public InhabitantGridItem AddInhabitantGridItem(GridLayoutGroup parentGrid)
    {
        GameObject instance = Instantiate(Instance.inhabitantGridItemPrefab);
        instance.transform.SetParent(parentGrid.transform);
        instance.transform.localScale = Vector3.one;
        return instance.GetComponent<InhabitantGridItem>();
    }

    /// <summary>
    /// Converts a world position to menu canvas coordinates with the origin at the canvas centre.
    /// Pixels become fractions of the screen and are scaled by the canvas size: on a 1920-wide
    /// screen with a 1600-wide canvas, x 1440 gives 0.75, then 1600 × 0.25 = 400. z keeps the
    /// camera depth, which is negative behind the camera. Returns zero without a CameraManager.
    /// </summary>
    public static Vector3 GetScreenPosition(Vector3 worldPos)
    {
        CameraManager mngr = CameraManager.Instance;
        if (null == mngr)
            return Vector3.zero;

        Camera gameCamera = mngr.gameCamera;
        // Reads the static field directly, so Awake must have run.
        float canvasWidth = instance.menuRectTransform.sizeDelta.x;
        float canvasHeight = instance.menuRectTransform.sizeDelta.y;
        Vector3 screenPos = gameCamera.WorldToScreenPoint(worldPos);
        float percX = screenPos.x / Screen.width;
        float percY = screenPos.y / Screen.height;

        return new Vector3(
            (canvasWidth * (percX - 0.5f)),
            (canvasHeight * (percY - 0.5f)),
            screenPos.z);

    }

    /// <summary>
    /// Estimates how wide, in canvas units, a span of worldWidth at origin appears. Both ends are
    /// projected along the camera's right vector, and the pixel distance is divided by screen width
    /// and scaled by canvas width. Example: 192 pixels on a 1920 screen is 0.1, so a 1600-wide
    /// canvas gives 160. Returns the full canvas width without a CameraManager.
    /// </summary>
    public static float GetScreenSize(Vector3 origin, float worldWidth)
    {
        float canvasWidth = instance.menuRectTransform.sizeDelta.x;
        CameraManager mngr = CameraManager.Instance;
        if (null == mngr)
            return canvasWidth;

        Camera gameCamera = mngr.gameCamera;

        Vector3 offset = origin + gameCamera.transform.right * worldWidth;
        float proportionalSize = (gameCamera.WorldToScreenPoint(offset) - gameCamera.WorldToScreenPoint(origin)).magnitude
            / Screen.width;

        return canvasWidth * proportionalSize;
    }

    /// <summary>
    /// Decides what the selection and action button panels show, then refreshes the entity panels.
    /// The Move tool hides both panels. Otherwise the first match wins: a single selected
    /// primary-highlight entity, then a two-entity selection described below, then the highlighted
    /// target when it is a primary highlight object.
    /// </summary>
    public void TestSelectionPanel()
    {
        CustomCursor cursor = CustomCursor.Instance;
        if (cursor.cursorTool == CursorTool.Move)
        {
            selectionPanel.Hide();
            actionButtonPanel.Hide();
            CalcEntityPanels();
            return;
        }

        bool anyShowing = false;

        WorldEntity selectable = cursor.selectedWorldEntities.SingleSelectedEntity();
        if (null != selectable && selectable.IsPrimaryHighlightObject())
        {
            selectionPanel.Show(selectable);
            anyShowing = true;
        }
        else if (cursor.selectedWorldEntities.worldEntities.Count == 2)
        {
            // Each selected entity is checked. An ItemSource qualifies only if its block's
            // structure is also selected and is the type Item.RequiredPlantStructure gives for its
            // item; any other pair shows nothing from this branch.
            foreach (WorldEntity entity in cursor.selectedWorldEntities.worldEntities)
            {
                if (entity is ItemSource source &&
                    null != source.block.structure &&
                    cursor.selectedWorldEntities.worldEntities.Contains(source.block.structure) &&
                    source.block.structure.type == Item.RequiredPlantStructure(source.item)
                    )
                {
                    selectionPanel.Show(source);
                    anyShowing = true;
                }
            }
        }
        else if (cursor.highlightedTarget.IsTargetingPrimaryHighlightObject())
        {
            selectionPanel.Show(cursor.highlightedTarget);
            anyShowing= true;
        }
        if (!anyShowing)
        {
            selectionPanel.Hide();
        }
        // The action button panel follows only the single selected entity, whichever branch filled
        // the selection panel. It stays hidden when that entity does not display selection
        // details.
        if (null == selectable || !selectable.DisplaysSelectionDetails())
            actionButtonPanel.Hide();
        else
            actionButtonPanel.ShowTarget(selectable);

        CalcEntityPanels();
    }

    public static ItemIcon AddItemIcon(Transform t)
    {
        GameObject instance = Instantiate(Instance.itemIconPrefab, t);
        instance.transform.localScale = Vector3.one;
        return instance.GetComponent<ItemIcon>();
    }

    public void DisplayManaConsumerHighlight(StructureType cursorStructureType, GridPos p)
    {
    }

    /// <summary>
    /// One popup menu is created lazily under dynamicMenuRoot and reused; later calls clear its old
    /// contents before showing it again.
    /// </summary>
    public PopupMenu ShowPopupMenu()
    {
        if (null == cursorPopupMenu)
        {
            cursorPopupMenu = Instantiate(popupMenuPrefab, dynamicMenuRoot).GetComponent<PopupMenu>();
        }
        else cursorPopupMenu.Clear();
        cursorPopupMenu.Show();
        return cursorPopupMenu;
    }

    public void HidePopupMenu()
    {
        if (null != cursorPopupMenu)
        {
            cursorPopupMenu.Hide();
        }
    }

    public void ShowChuteItems()
    {
        // The chute item list panel is created on first use under modalMenuRoot and kept
        // afterwards.
        if (null == itemListMessagePanel)
        {
            GameObject instance = Instantiate(itemListMessagePanelPrefab, modalMenuRoot);
            itemListMessagePanel = instance.GetComponent<ItemListMessagePanel>();
        }
        itemListMessagePanel.ShowChuteItemList();
    }

    /// <summary>
    /// Updates the three standing entity panels and the two cursor-driven panels. The selection
    /// panel shows the single selected entity, and the targeting panel shows the behaviour start
    /// target.
    /// </summary>
    public void CalcEntityPanels()
    {
        CustomCursor cursor = CustomCursor.Instance;
        entitySelectionPanel.ShowObject(cursor.selectedWorldEntities.SingleSelectedEntity());
        entityTargetingPanel.Show(cursor.behaviorStartTarget);
        // The highlight panel is hidden whenever its target would duplicate what another panel
        // shows. Otherwise it changes only when not already on the hovered target, showing any
        // hovered entity if that target is a primary highlight object.
        if (entityHighlightPanel.IsShowingTarget(cursor.selectedWorldEntities.SingleSelectedEntity()) ||
            entitySelectionPanel.IsShowingTarget(cursor.highlightedTarget) ||
            entityHighlightPanel.IsShowingTarget(cursor.behaviorStartTarget) ||
            entityTargetingPanel.IsShowingTarget(cursor.highlightedTarget))
        {
            entityHighlightPanel.Hide();
        }
        else if (!entityHighlightPanel.IsShowingTarget(cursor.highlightedTarget))
        {
            if (cursor.highlightedTarget.IsTargetingPrimaryHighlightObject())
                entityHighlightPanel.ShowObject(cursor.highlightedWorldEntities.GetAnyEntity());
            else
                entityHighlightPanel.Hide();
        }
        // The building inventory and terrain purchase panels are created under this menu on first
        // use and kept afterwards.
        if (null == buildingInventoryTargetPanel)
        {
            GameObject instance = Instantiate(targetInventoryPanelPrefab, transform);
            buildingInventoryTargetPanel = instance.GetComponent<TargetInventoryPanel>();
        }
        // The inventory preview appears only when the selection includes a behaviour agent, the
        // cursor is over a building, no drag to a target is in progress and the Move tool is not
        // active.
        if (cursor.selectedWorldEntities.containsBehaviorAgent &&
            null != cursor.highlightedTarget.building &&
            !cursor.IsDraggingToTarget() &&
            cursor.cursorTool != CursorTool.Move)
        {
            buildingInventoryTargetPanel.LoadTarget(cursor.highlightedTarget.building);
        }
        else
        {
            buildingInventoryTargetPanel.Hide();
        }

        if (null == terrainPurchasePanel)
        {
            GameObject instance = Instantiate(terrainPurchasePanelPrefab, transform);
            terrainPurchasePanel = instance.GetComponent<TerrainPurchasePanel>();
        }

        if (IsHighlightingPurchaseableTerrain())
        {
            terrainPurchasePanel.gameObject.SetActive(true);
            terrainPurchasePanel.InitializeTrigger(cursor.highlightedTarget.terrainContainer);
        }
        else if (cursor.highlightedTarget.gameObject == Instance.terrainPurchasePanel.gameObject)
        {
            // When the cursor is over the purchase panel itself, the panel stays open and its
            // container is told it is still highlighted, so moving onto the panel does not close
            // it.
            terrainPurchasePanel.parentContainer.OnHighlightStateChanged(true);
        }
        else
        {
            terrainPurchasePanel.gameObject.SetActive(false);
        }
    }

    bool IsHighlightingPurchaseableTerrain()
    {
        // Purchasable terrain is recognised through the cursor's preview type rather than the
        // highlighted object.
        return cursor.displayedPreviewType == PreviewType.RevealTerrain;
    }

    public void ShowTooltip(string msg)
    {
        // A null or empty message hides the tooltip instead of showing an empty box.
        if (string.IsNullOrEmpty(msg))
        {
            HideTooltip();
        }
        else
        {
            cursorDisplay.tooltipAnchor.gameObject.SetActive(true);
            cursorDisplay.tooltipText.text = msg;
        }
    }

    public void HideTooltip()
    {
        cursorDisplay.tooltipAnchor.gameObject.SetActive(false);
    }

    public void UpdateDropTarget(GameObject currentDropTarget)
    {
        this.currentDropTarget = currentDropTarget;
    }

    public void OnResearchAdded()
    {
        // Research added while the panel is closed is not redrawn here.
        if (researchPanel.gameObject.activeInHierarchy)
        {
            researchPanel.Refresh();
        }
    }

    public void OnMainInventoryChanged()
    {
        // The action status bar is always updated. The build menu and terrain purchase panel are
        // updated only while showing, and the purchase panel may not exist yet, hence the null
        // check.
        buildActionPanel.actionStatusBar.costGrid.UpdatePlayerAffordability();
        if (buildMenu.IsVisible())
        {
            buildMenu.UpdateBuildAffordability();
        }
        if (null != terrainPurchasePanel && terrainPurchasePanel.gameObject.activeInHierarchy)
        {
            terrainPurchasePanel.UpdateAffordability();
        }
    }

    public void OnEnteredDebugCommand()
    {
        // Clears the text-input flag before running the command, then empties and hides the debug
        // field for next use.
        IsInTextInputField = false;
        DebugCommands.ExecuteCommand(debugInput.text);
        debugInput.text = string.Empty;
        debugInput.gameObject.SetActive(false);
    }

    /// <summary>
    /// Refreshes the panels currently showing target after its state changes. When the selection
    /// panel shows it, the entity selection, selection, action button and, if open, slot detail
    /// panels are refreshed too.
    /// </summary>
    public void TestForStateDisplayChange(WorldEntity target)
    {
        if (Instance.entityHighlightPanel.IsShowingTarget(target))
        {
            Instance.entityHighlightPanel.Refresh();
        }
        if (Instance.selectionPanel.IsShowing(target))
        {
            Instance.entitySelectionPanel.Refresh();
            Instance.selectionPanel.Refresh();
            Instance.actionButtonPanel.Refresh();
            if (Instance.itemSlotDetailPanel.IsVisible())
                Instance.itemSlotDetailPanel.UpdateDisplay();
        }
    }

    /// <summary>
    /// Showing is skipped entirely while a trailer is captured, although the pause icon is still
    /// updated. Hiding only hides pausePanel; pauseParent stays active.
    /// </summary>
    public static void DisplayPause(bool show)
    {
        if (show)
        {
            if (DebugCommands.isCapturingTrailer)
                return;
            Instance.pausePanel.Show();
            Instance.pauseParent.gameObject.SetActive(true);
        }
        else
            Instance.pausePanel.Hide();
        Instance.buildActionPanel.UpdatePauseIcon();
        Instance.buildActionPanel.isStale = true;
    }

    public void ShowCurrentDebug()
    {
        debugPanel.Toggle();
    }

    public void ShowWelcome()
    {
        // The previous state is kept so that the camera jumps to the welcome view only when
        // arriving from another state; reopening the welcome menu leaves the view alone.
        GameState lastState = GameManager.Instance.gameState;
        GameManager.Instance.gameState = GameState.LaunchMenus;
        ResetToDefaultDisplayState();
        if (lastState != GameState.LaunchMenus)
        {
            CameraManager.Instance.welcomeAnimation.JumpToState(true);
            CameraManager.Instance.ResetView();
        }
        basicMenu.ShowMenu(MenuFunction.Welcome);
        // Makes sure a map is displayed while on the welcome menu.
        if (!GameManager.Instance.isMapDisplayed)
            GameManager.Instance.CreateDummyMap();
        // The cloud particle emitter shape is recentred on the world origin and set to a 256 × 20
        // × 256 box.
        var shape = GameManager.Instance.cloudParticles.shape;
        shape.position = Vector3.zero;
        shape.scale = new Vector3(256f, 20f, 256f);
        Debug.Log("Welcome Menu Displayed");

    }
    
    public void ShowGameMenu()
    {
        SoundManager.PlayInterfaceSoundEffect(SoundEffectType.OpenMenu);
        basicMenu.ShowMenu(MenuFunction.GameMenu);
    }

    public static void BackToRoot()
    {
        // Any queued menu function is dropped. The in-game menu is shown while playing, and the
        // welcome screen otherwise.
        instance.basicMenu.queuedMenuFunction = MenuFunction.None;
        if (GameManager.Instance.gameState == GameState.InGame)
        {
            Instance.basicMenu.ShowMenu(MenuFunction.GameMenu);
        }
        else
        {
            Instance.ShowWelcome();
        }
    }
    public bool IsGameMenuVisible()
    {
        // fileMenu is used without a null check, so this requires InitDynamicMenus to have run.
        return basicMenu.IsVisible() ||
            audioControlsPanel.IsVisible() || controlsMenu.IsVisible() ||
            guideMenu.IsVisible() || videoPreferencesMenu.IsVisible() ||
            fileMenu.IsVisible();
    }

    /// <summary>
    /// Hides launch-time menus and sets up the HUD for nextState. Clouds stay on except in the map
    /// editor.
    /// </summary>
    public void SetInGameState(GameState nextState)
    {
        basicMenu.Hide();
        modalMessagePanel.Hide();
        pausePanel.Hide();
        tutorialPanel.Hide();
        GameManager.Instance.cloudParticles.gameObject.SetActive(nextState != GameState.MapEditor);

        if (nextState == GameState.InGame)
        {
            homePanel.Hide();

            
            inventoryPanel.Show();
            buildActionPanel.Show();
            playerMessagePanel.gameObject.SetActive(true);
            // While a trailer is captured, the HUD just shown is hidden again.
            if (DebugCommands.isCapturingTrailer)
            {
                Instance.HideInterface();
            }
        }
        else
        {
            hotbarPanel.Hide();
            inventoryPanel.Hide();
            buildActionPanel.Hide();
            playerMessagePanel.gameObject.SetActive(false);
        }
    }


    //Dispatched via inspection of the type of the selected building, and then query of the
    //state of the relevant building panel (can happen with marketplaces and houses)
    public void CalcHappinessDisplayState(InteractiveMenuElement sender)
    {
        // Only a single selected House or Market is handled; anything else returns unchanged. A
        // summary item selected in the selection panel pins the detail panel and opens it on that
        // item's category, reloading only when the category differs. Otherwise a pinned panel
        // stays shown and an unpinned one follows sender. In that case sender must be a non-null
        // HappinessSummaryItem, since the direct cast throws for any other type. The panel is
        // shown for its category while sender is highlighted, and hidden otherwise.
        Building building = CustomCursor.Instance.selectedWorldEntities.SingleBuilding();
        if (null == building)
            return;
        GridItem selectedItem = Instance.selectionPanel.SelectedGridItem();
        //Manage house happiness panel
        if (building is House)
        {
            if (null != selectedItem && selectedItem is HappinessSummaryItem summaryItem)
            {
                //Selected item is the summary type
                houseHappinessPanel.isOverlayPanelPinned = true;
                //Open or reload the panel on the summary item
                if (summaryItem.displayCategory != houseHappinessPanel.currentDisplayGroup)
                {
                    houseHappinessPanel.ShowForHouse((House)building, summaryItem.displayCategory);
                }
                else
                {
                    houseHappinessPanel.Show();
                }
            }
            else
            {
                //Selected item is not the summary type
                if (houseHappinessPanel.isOverlayPanelPinned)
                {
                    //Panel is pinned, keep showing it
                    houseHappinessPanel.Show();
                }
                else
                {
                    //Not pinned, reload to value in the "sender" parameter if it's active, else hide
                    HappinessSummaryItem typedSender = (HappinessSummaryItem)sender;
                    if (typedSender.isHighlighted)
                    {
                        houseHappinessPanel.ShowForHouse((House)building, typedSender.displayCategory);
                    }
                    else
                    {
                        houseHappinessPanel.Hide();
                    }
                }
            }
        }

        //Manage market marketplace panel
        else if (building is Market)
        {
            // Same rules as for houses, applied to goodsSupplyPanel and its filterDisplayCategory.
            if (null != selectedItem && selectedItem is HappinessSummaryItem summaryItem)
            {
                //Selected item is the summary type
                goodsSupplyPanel.isOverlayPanelPinned = true;
                //Open or reload the panel on the summary item
                if (summaryItem.displayCategory != goodsSupplyPanel.filterDisplayCategory)
                {
                    goodsSupplyPanel.ShowMarket((Market)building, summaryItem.displayCategory);
                }
                else
                {
                    goodsSupplyPanel.Show();
                }
            }
            else
            {
                //Selected item is not the summary type
                if (goodsSupplyPanel.isOverlayPanelPinned)
                {
                    //Panel is pinned, keep showing it
                    goodsSupplyPanel.Show();
                }
                else
                {
                    //Not pinned, reload to value in the "sender" parameter if it's active, else hide
                    HappinessSummaryItem typedSender = (HappinessSummaryItem)sender;
                    if (typedSender.isHighlighted)
                    {
                        goodsSupplyPanel.ShowMarket((Market)building, typedSender.displayCategory);
                    }
                    else
                    {
                        goodsSupplyPanel.Hide();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Resets per-game UI: the temporary alert pool is reset and every entity alert under
    /// entityAlertRoot is destroyed at frame end.
    /// </summary>
    public void Clear()
    {
        temporaryAlertPool.Reset();
        inventoryPanel.isShowingStarsInsteadOfBase = false;
        foreach (Transform child in entityAlertRoot) Destroy(child.gameObject);
    }

    /// <summary>
    /// Alerts are created under entityAlertRoot, so they hide with it under structure overlays and
    /// are removed by Clear.
    /// </summary>
    public static T GetAlert<T>(GameObject prefab)
    {
        GameObject instance = Instantiate(prefab, Instance.entityAlertRoot);
        return instance.GetComponent<T>();
    }

    /// <summary>
    /// Menu pause is on while any listed menu is visible or a save is running, but only during
    /// InGame. Example: opening the audio panel in game sets isMenuPaused, while opening it from
    /// the launch menus does not.
    /// </summary>
    public void AssessMenuPauseState()
    {
        bool pause = victoryPanel.IsVisible() ||
            basicMenu.IsVisible() || fileMenu.IsVisible() || 
            notificationPanel.IsVisible() || audioControlsPanel.IsVisible() ||
            videoPreferencesMenu.IsVisible() || guideMenu.IsVisible() ||
            controlsMenu.IsVisible() || FileManager.isSaving;

        if (GameManager.Instance.gameState != GameState.InGame)
            pause = false;

        // The display changes only on a transition, and it is given TimeManager.isPaused rather
        // than the menu flag, so it shows the overall pause state that TimeManager reports.
        if (pause != TimeManager.isMenuPaused)
        {
            TimeManager.isMenuPaused = pause;
            DisplayPause(TimeManager.isPaused);
        }
    }

    public void JumpToIdleWorker()
    {
        workerOverviewPanel.Show();
    }

    public static void SetFocusOnInputField(InputField field)
    {
        //Set input field of current selection to specified field
        EventSystem.current.SetSelectedGameObject(field.gameObject);

        //Invoke event just as if the user had clicked on it
        field.OnPointerClick(new PointerEventData(EventSystem.current));

        // Selecting the object alone does not start editing, so a synthetic pointer click is sent
        // as well. The flag raised here is cleared again by OnEnteredDebugCommand.
        IsInTextInputField = true;
    }

    public static bool IsInTextInputField;
    public static bool DidExitTextInputField;

    private bool hasAppliedLatePrefs;
    [System.NonSerialized] public bool hideHotbarOnDragEnd;

    /// <summary>
    /// Created in Awake with the temporary alert prefab under pooledAlertRoot and reset by Clear.
    /// </summary>
    public DynamicPool<TemporaryAlert> temporaryAlertPool;

    /// <summary>
    /// Set to Grid in Awake and afterwards updated by SetTargetOverlayState to the last non-None
    /// layer.
    /// </summary>
    [System.NonSerialized] public StructureOverlayLayer lastOverlayView;

    public void ShowEditorFunctions()
    {
        basicMenu.ShowMenu(MenuFunction.Editor);
    }

    public delegate void OnSelected();
}
