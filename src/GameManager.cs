/*
 * Central singleton that holds game-wide state: the player, research and shared inventories,
 * population and happiness totals, start conditions and rule sets. Map setup clears the world
 * through ClearMap and sets loadState to LoadingMap. It then builds terrain, applies start
 * conditions and rule sets, and ends in OnGameObjectsLoaded, which sets loadState to Loaded and
 * gameState to InGame. Loaded saves reach the same end through OnLoadResultSaveFile. Inventory
 * changes set isSharedInventoryStale, and Update rebuilds the shared totals once per frame. Costs
 * are routed by kind: currencies go to _playerInventory, population and happiness are checked
 * against counters, and other items come from storage buildings that use the shared inventory.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Invoked by ModifyPlayerResource with the research item whose count changed, after the
    /// research inventory has been updated.
    /// </summary>
    public delegate void OnResearchChanged(ItemType researchItem);
    public delegate void OnOmniExpChanged();

    /// <summary>
    /// Set in Awake; Instance and every static helper here (CanPlayerAfford, SpendRecipe, ClearMap,
    /// ForceDummyResources) read it, so they need Awake to have run first.
    /// </summary>
    static GameManager instance;
    /// <summary>
    /// Backing field for the gameState property; assigning it directly skips the menu notification
    /// and the snapshot-countdown reset that the property setter performs.
    /// </summary>
    public GameState _gameState;
    public bool useLogs;

    public ParticleSystem cloudParticles;

    public int gold;

    /// <summary>
    /// Upgrade level of the displayed base, written by CalcPopulationMetadata; 0 when there is no
    /// base, and read by CalcPopulationMax.
    /// </summary>
    public int baseLevel;
    /// <summary>
    /// Lodge limit from MaxForBuildingType; -1 means no limit (creative mode or no maxCount data),
    /// and 0 means there is no base yet.
    /// </summary>
    public int houseMax;
    public int houseCurrent;
    /// <summary>
    /// Capacity that CanPlayerAfford compares against for UtilityPopulationSize costs; recomputed
    /// by CalcPopulationMax.
    /// </summary>
    public int populationMax;
    /// <summary>
    /// Sum of agent population costs, workers in active buildings and rail-cart costs, rebuilt from
    /// scratch by CalculatePopulation.
    /// </summary>
    public int populationCurrent;
    public int buildingPopulation;
    /// <summary>
    /// Total of currentHappinessProvided over all houses; CalcHappinessMetadata recomputes it and
    /// feeds it to CalculateHappinessModifier.
    /// </summary>
    public int happinessProvided;
    public float happinessProductionModifier;
    public bool worldEditingMode;

    /// <summary>
    /// Switched on in Awake when DebugCommands.noRes is set.
    /// </summary>
    public bool ignoreResearchRequirements;
    public int specifiedRandomSeed;
    public StartConditions startConditions;
    public RuleSet ruleSet;
    public Crafting crafting;
    public bool hasSpawnedRailCart;

    /// <summary>
    /// Compile-time constants, so branches on them are fixed at build time.
    /// </summary>
    public const bool 
        useMarketRebalance = true,
        housesRequireEverything = true,
        useMiningRework = true;

    /// <summary>
    /// Static switches shared by the whole session; ClearGameState does not reset them. CanAfford
    /// and SpendRecipe read allUpgradesUseCommonInventory and allAgentsUseCommonInventory to send
    /// upgrade and agent costs through the shared inventory instead of the target building.
    /// </summary>
    public static bool
        useConstructionPits = false,
        allUpgradesUseCommonInventory = true,
        allAgentsUseCommonInventory = true,
        addGoldCostToCrafting = false,
        allowWaterPower = false,
        allowFilterOverflow = true,
        disableEarlyResearch = true,
        onlyPlantOnTerrain = true,
        useSimpleWater = true,
        useDragAutoPath = true,
        housesAffectMarketDecay = true,
        enableBuildTemples = true,
        enableOmniPipes = true,
        addMinHouseRequirements = true,
        useCircularResourceLinkRange = false,
        allowTrains = true,
        moveOneTrainCarAtATime = true,
        allowBuildingWithoutPopulation = true,
        allowPasteAppending = false,
        useFilterSellable = true;

    public static float
        maxWorldY = 1000f,
        minWorldY = -1000f;

    public static int maxBaseLevel = 10;

    /// <summary>
    /// IsObsoleteResearchFlagged is raised when research finishes or is pushed past completion; the
    /// next Update calls RemoveObsoleteResearch, which lowers it.
    /// </summary>
    public static bool 
        showButtonAlerts = false,
        IsObsoleteResearchFlagged = false;

    /// <summary>
    /// Research item types that no longer need producing; added to by ModifyPlayerResource and
    /// OnCompletedResearch, and read by IsObsoleteResearch and RemoveObsoleteResearch.
    /// </summary>
    List<ItemType> obsoleteResearchList;

    /// <summary>
    /// The player's base building; AddToShared and the starting-resource setup put physical items
    /// into its inventory, and while it is null those deposits do not happen.
    /// </summary>
    public Building baseToDisplay;
    /// <summary>
    /// Holds currencies and every other item passed with a positive count to ModifyPlayerResource;
    /// only its currency counts are copied into sharedInventory.
    /// </summary>
    public ItemList _playerInventory;
    /// <summary>
    /// Progress counts for research items, plus Stars, which ModifyPlayerResource also records
    /// here.
    /// </summary>
    public ItemList researchInventory;
    /// <summary>
    /// Cached totals across storage buildings plus player currencies; only RecalcSharedInventory
    /// rebuilds it, so direct edits are lost on the next rebuild.
    /// </summary>
    public ItemList sharedInventory;
    /// <summary>
    /// Seeded from the clock in Awake; CreateDummyMap draws its terrain seed from it.
    /// </summary>
    public System.Random rng;

    /// <summary>
    /// Scene parents created in Awake so terrain, navigation nodes, item sources and structures are
    /// grouped under named objects.
    /// </summary>
    public Transform terrainParent;
    public Transform nodeParent;
    public Transform itemSourceParent;
    public Transform structureParent;
    
    public float mapCreateVersion;
    public float lastSavedVersion;
    public bool allowTerrainPurchases;
    public Recipe recipeToDisplay;
    [NonSerialized]
    public TutorialManager tutorialManager;
    public Data data;
    /// <summary>
    /// Static load phase: ClearMap sets Clearing and then None, map setup sets LoadingMap,
    /// FinalizeCreatedMapAndBeginGame sets PostProcessingMap, and OnGameObjectsLoaded sets Loaded.
    /// </summary>
    public static LoadState loadState;

    public bool isMapDisplayed;

    public EconomyTracker economyTracker;
    public PowerNetworkManager powerNetworkManager;

    /// <summary>
    /// Dirty flag set after inventory changes; Update rebuilds sharedInventory at most once per
    /// frame, so many changes in one frame cost a single rebuild.
    /// </summary>
    public bool isSharedInventoryStale;
    /// <summary>
    /// When set, Update calls CalcHappinessMetadata, which clears it again.
    /// </summary>
    public bool isHappinessStale;

    public static int maxPipeDirs = 6;

    public float debugDuration;

    // indicates that the current level was loaded from a file
    // as opposed to restored from an autosave
    public FileSource currentFileSource;
    public string currentFileName;
    public FileType currentFileType;
    /// <summary>
    /// OnGameObjectsLoaded requests file info for each of these ids when the platform is a
    /// PlatformSteam.
    /// </summary>
    public List<string> associatedFileIds = new List<string>();
    public string primaryAssociatedFileId;
    /// <summary>
    /// When true, OnLoadResultSaveFile keeps the existing currentFileName instead of taking the
    /// loaded file's display name.
    /// </summary>
    public bool isRestoredFromAutosave;

    /// <summary>
    /// Counts down in menu time; while a modal menu is open Update holds it at 2, and when it drops
    /// to 0 or below the tutorial state is assessed once.
    /// </summary>
    public float tutorialAssessCountdown;
    public string loadErrorMessage;
    /// <summary>
    /// Set by every unpaused frame in Update and by building, upgrade and victory events.
    /// </summary>
    public bool isSaveFileStale;

    /// <summary>
    /// Item types shown in the inventory hotbar; OnGameObjectsLoaded pads the list with
    /// ItemType.None up to InventoryPanel.InventoryHotbarSize.
    /// </summary>
    public List<ItemType> inventoryHotbarItems;
    /// <summary>
    /// Action hotbar layouts; InitDefaultActionHotbar numbers their assignedSlot from 1, and
    /// ClearGameState empties the list.
    /// </summary>
    public List<HotbarConfigRecord> hotbarConfigRecords;
    public List<ItemType> researchPurchased;
    public ItemList researchCompleted;
    public ItemList refundItemList;

    public OnResearchChanged onResearchChangedDelegate;
    public OnOmniExpChanged onOmniExpChangedDelegate;

    /// <summary>
    /// Game-time countdown to the next economy snapshot; the gameState setter zeroes it so the
    /// first unpaused InGame frame takes a snapshot at once.
    /// </summary>
    public float snapshotCountdown;

    public HashSet<GridPos> tempReusablePositionSet;

    /// <summary>
    /// Mirrors whether pausedItemList is non-empty, so HasPausedResourcesForRecipe can return early
    /// without scanning the set.
    /// </summary>
    public bool isAnyItemPaused;
    /// <summary>
    /// Built with ItemEqualityComparer in Awake, so membership uses that comparer's equality rules.
    /// </summary>
    public HashSet<ItemType> pausedItemList;

    public static GameManager Instance
    {
        get
        {
            return instance;
        }
    }
    
    static BlockManager bm
    {
        get
        {
            return BlockManager.Instance;
        }
    }

    /// <summary>
    /// Reads through to ruleSet, so loading a different rule-set preset changes this value at once.
    /// </summary>
    public bool creativeMode
    {
        get
        {
            return ruleSet.creativeMode;
        }
    }

    public bool infiniteMarkets
    {
        get
        {
            return ruleSet.infiniteMarkets;
        }
    }

    public static bool isClearing
    {
        get
        {
            return loadState == LoadState.Clearing;
        }
    }

    public static bool isLoading
    {
        get
        {
            return loadState == LoadState.LoadingMap;
        }
    }

    /// <summary>
    /// Set at the end of the first OnGameObjectsLoaded and not reset by clearing, so the launch tip
    /// appears only on the first map load of the session.
    /// </summary>
    bool hasLoadedGameMap;

    /// <summary>
    /// Creates every container that other methods use without null checks. tutorialManager is not
    /// created here; ApplyStartConditions creates it, which is why several callers use the ?.
    /// operator on it.
    /// </summary>
    void Awake()
    {
        Debug.Log("Game Manager Awake");

        currentFileName = null;

        instance = this;
        rng = new System.Random();

        refundItemList = new ItemList();

        hotbarConfigRecords = new List<HotbarConfigRecord>();
        inventoryHotbarItems = new List<ItemType>();
        tempReusablePositionSet = new HashSet<GridPos>();
        pausedItemList = new HashSet<ItemType>(new ItemEqualityComparer());

        data = new Data();
        // The power network manager lives on its own new GameObject, outside this component's
        // hierarchy.
        this.powerNetworkManager = new GameObject().AddComponent<PowerNetworkManager>();
        powerNetworkManager.gameObject.name = "Power Network Manager";
        if (DebugCommands.noRes)
            ignoreResearchRequirements = true;

        sharedInventory = new ItemList();
        PrefabManager.Instance.LoadItemPrefabs();
        crafting = new Crafting();
        this.economyTracker = new EconomyTracker();

        startConditions = new StartConditions(0);
        ruleSet = new RuleSet();

        _playerInventory = new ItemList();
        researchInventory = new ItemList();

        var _terrainParent = new GameObject();
        _terrainParent.name = "Terrain";
        terrainParent = _terrainParent.transform;

        var _nodeParent = new GameObject();
        _nodeParent.name = "Navigation Nodes";
        nodeParent = _nodeParent.transform;

        var _itemSourceParent = new GameObject();
        _itemSourceParent.name = "Item Sources";
        itemSourceParent = _itemSourceParent.transform;

        var _structureParent = new GameObject();
        _structureParent.name = "Structures";
        structureParent = _structureParent.transform;

        researchPurchased = new List<ItemType>();
        researchCompleted = new ItemList();

        obsoleteResearchList = new List<ItemType>();
    }

    /// <summary>
    /// The stale rebuilds, the tutorial countdown and obsolete-research cleanup run before the
    /// pause check, so they still happen while the game is paused; only save staleness and economy
    /// snapshots stop.
    /// </summary>
    void Update()
    {
        if (isSharedInventoryStale)
        {
            RecalcSharedInventory();
        }

        if (tutorialAssessCountdown > 0)
        {
            // Resetting to 2 each frame while a modal is open means assessment happens 2 seconds
            // after the last modal closes.
            if (Menu.Instance.IsShowingModalMenu())
                tutorialAssessCountdown = 2f;
            else
            {
                tutorialAssessCountdown -= TimeManager.deltaMenuTime;
                if (tutorialAssessCountdown <= 0)
                    tutorialManager.AssessState();
            }
        }

        if (isHappinessStale)
            CalcHappinessMetadata();

        if (IsObsoleteResearchFlagged)
            RemoveObsoleteResearch();

        if (TimeManager.isPaused)
            return;

        // Any unpaused frame counts as a change that needs saving.
        isSaveFileStale = true;

        if (gameState == GameState.InGame)
        {
            snapshotCountdown -= TimeManager.deltaGameTime;
            if (snapshotCountdown <= 0)
            {
                // Adding the interval instead of assigning it keeps the cadence when a frame
                // overshoots: with an interval of 10 and a countdown of -0.3, the next snapshot is
                // due in 9.7.
                snapshotCountdown += EconomyTracker.SnapshotInterval;
                EconomyTracker.TakeSnapshotAndAdvance();
                if (Menu.Instance.productionChartPanel.IsVisible())
                {
                    Menu.Instance.productionChartPanel.UpdateProductionDisplay();
                }
            }
        }
    }

    /// <summary>
    /// Setting the state notifies the menu and zeroes snapshotCountdown; ShowCreateScreen and
    /// OnGameObjectsLoaded both change state through this setter.
    /// </summary>
    public GameState gameState
    {
        get
        {
            return this._gameState;
        }
        set
        {
            _gameState = value;
            Menu.Instance.SetInGameState(value);
            snapshotCountdown = 0;
        }
    }

    /// <summary>
    /// Only currency entries with a positive count are added to _playerInventory, logged under
    /// target 0; non-currency items and zero or negative counts are ignored.
    /// </summary>
    public void EarnCurrencyFromList(ItemList costList)
    {
        foreach (KeyValuePair<ItemType, int> pair in costList.items)
        {
            if (Item.IsCurrency(pair.Key))
            {
                if (pair.Value > 0)
                {
                    ModifyPlayerResource(0, pair.Key, pair.Value);
                    isSharedInventoryStale = true;
                }
            }
        }
    }
    /// <summary>
    /// Mirror of EarnCurrencyFromList that removes positive currency counts under target 0; unlike
    /// the overload below, creative mode does not skip it.
    /// </summary>
    public void SpendCurrencyFromList(ItemList costList)
    {
        foreach (KeyValuePair<ItemType, int> pair in costList.items)
        {
            if (Item.IsCurrency(pair.Key))
            {
                if (pair.Value > 0)
                {
                    ModifyPlayerResource(0, pair.Key, -pair.Value);
                    isSharedInventoryStale = true;
                }
            }
        }
    }
    /// <summary>
    /// Logs spending under the given target id, and returns without spending anything in creative
    /// mode.
    /// </summary>
    public void SpendCurrencyFromList(uint target, List<ItemCount> costList)
    {
        if (Instance.creativeMode)
            return;

        foreach (ItemCount pair in costList)
        {
            if (Item.IsCurrency(pair.itemType))
            {
                if (pair.count > 0)
                {
                    ModifyPlayerResource(target, pair.itemType, -pair.count);
                    isSharedInventoryStale = true;
                }
            }
        }
    }

    /// <summary>
    /// Adds to result the cost of every upgrade level a building holds. For a type with cached
    /// levels, level n adds entries 0 to n-1; for example, level 3 with only 2 cached entries adds
    /// entries 0 and 1. Without cached levels, the base recipe's inputs are added n times. result
    /// is appended to and not cleared, and creative mode adds nothing.
    /// </summary>
    public void RefundUpgrades(Building b, ItemList result)
    {
        if (b.upgradeList == null)
            return;

        if (Instance.creativeMode)
            return;

        foreach (var ikvp in b.upgradeList)
        {
            var type = ikvp.Key;
            List<ItemList> upgradeCosts;
            if (Crafting.upgradeLevels.TryGetValue(type, out upgradeCosts))
            {
                // Getting cached cost
                for (int i = 0; i < ikvp.Value; i++)
                {
                    if (i < upgradeCosts.Count)
                    {
                        result.AddList(upgradeCosts[i]);
                    }
                }
            }
            else{
                Recipe recipe = Crafting.GetRecipe(ikvp.Key);
                if (recipe == null)
                {
                    Debug.LogWarning("Could not find base recipe " + ikvp.Key);
                }
                else
                {
                    // Scaling the original cost
                    for (int i = 0; i < ikvp.Value; i++)
                    {
                        result.AddList(recipe.inputs);
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// Currencies go to _playerInventory through EarnCurrencyFromList. Currency, filter, utility,
    /// research and upgrade entries are skipped, and each remaining item is added to the base
    /// inventory when a base exists. The refresh runs whenever any such item was listed, even
    /// without a base.
    /// </summary>
    public void AddToShared(ItemList costList)
    {
        EarnCurrencyFromList(costList);
        bool needsUpdate = false;
        foreach (KeyValuePair<ItemType, int> pair in costList.items)
        {
            ItemType type = pair.Key;
            if (Item.IsCurrency(type) || Item.IsFilter(type) || Item.IsUtility(type) || Item.IsResearch(type)
            || Item.IsUpgrade(type))
            {
                continue;
            }
            if (null != baseToDisplay)
            {
                baseToDisplay.inventory.AddItem(type, pair.Value, SlotFilter.None);
            }
            needsUpdate = true;
        }
        if (needsUpdate)
        {
            DidAddToPlayerInventory();
        }
    }

    // Callers make the change and should call this method to perform updates
    public void DidAddToPlayerInventory()
    {
        if (null != baseToDisplay)
        {
            baseToDisplay.OnInventoryChanged(InventoryChangeMode.Add);
        }

        isSharedInventoryStale = true;
    }

    /// <summary>
    /// Spends currency first, then collects the remaining physical needs into leftoverItemList.
    /// Storage buildings are walked in dictionary order, and each gives up min(needed, held) of
    /// every item. For example, 5 planks needed, with building A holding 3 and B holding 4: 3 come
    /// from A and 2 from B. A shortfall left after every building is not removed anywhere;
    /// CanAfford checks the shared total beforehand.
    /// </summary>
    public void SubtractFromShared(ItemList costList)
    {
        SpendCurrencyFromList(costList);
        ItemList leftoverItemList = new ItemList();
        var removedPairs = new List<ItemCount>();
        bool hasNonCurrencyItem = false;
        foreach (KeyValuePair<ItemType, int> pair in costList.items)
        {
            // Population is a computed counter, not a stored item, so it has nothing to remove.
            if (Item.IsCurrency(pair.Key) || pair.Key == ItemType.UtilityPopulationSize)
            {
                continue;
            }

            hasNonCurrencyItem = true;

            leftoverItemList.AddItem(pair.Key, pair.Value);
        }

        // A currency-only cost skips the building scan; SpendCurrencyFromList has already marked
        // the shared inventory stale for any currency it removed.
        if (!hasNonCurrencyItem)
            return;

        var buildingsToUpdate = new List<Building>();

        foreach (KeyValuePair<BuildingType, HashSet<Building>> ikvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in ikvp.Value)
            {
                if (!b.inventory.usesSharedInventory)
                {
                    continue;
                }

                foreach (KeyValuePair<ItemType, int> pair in leftoverItemList.items)
                {
                    // Items already fully taken from earlier buildings stay in the list with a
                    // zero count and are skipped here.
                    if (pair.Value == 0)
                        continue;

                    int removeCount = Mathf.Min(pair.Value, b.inventory.Count(pair.Key));
                    if (removeCount > 0)
                    {
                        b.inventory.RemoveItem(pair.Key, removeCount);
                        removedPairs.Add(new ItemCount(pair.Key, removeCount));
                    }
                }

                // Removals are recorded in removedPairs and applied to leftoverItemList only after
                // the inner loop, because changing that list while enumerating it would break the
                // foreach.
                if (removedPairs.Count > 0)
                {
                    foreach (var pair in removedPairs)
                    {
                        leftoverItemList.RemoveItem(pair.itemType, pair.count);
                    }
                    removedPairs.Clear();
                    if (!buildingsToUpdate.Contains(b))
                    {
                        buildingsToUpdate.Add(b);
                    }
                }
            }
        }

        // Change notifications are held until every removal is done, so each building is notified
        // once.
        foreach (var b in buildingsToUpdate)
        {
            b.OnInventoryChanged(InventoryChangeMode.Remove);
        }
        isSharedInventoryStale = true;
    }

    /// <summary>
    /// Rebuilds the shared totals from scratch by summing the filled slots of every building that
    /// uses the shared inventory, then adding player currency counts. It marks three inventory
    /// panels stale, clears the dirty flag and recomputes the base's alert state.
    /// </summary>
    public void RecalcSharedInventory()
    {
        sharedInventory.Clear();

        foreach (KeyValuePair<BuildingType, HashSet<Building>> ikvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in ikvp.Value)
            {
                if (!b.inventory.usesSharedInventory)
                {
                    continue;
                }

                // Counts come from item slots with a positive count, so empty slots add nothing.
                foreach (ItemSlot slot in b.slotInventory.itemSlotList.itemSlots)
                {
                    if (slot.itemCount > 0)
                    {
                        sharedInventory.AddItem(slot.filledItemType, slot.itemCount);
                    }
                }
            }
        }
        // Currencies are tracked independently - they're uncapped and they tend to
        // get deposited with unpredictable timing
        foreach (ItemType type in Crafting.currencies)
        {
            sharedInventory.AddItem(type, _playerInventory.Count(type));
        }

        Menu.Instance.inventoryPanel.isStale = true;
        Menu.Instance.playerInventoryPanel.isStale = true;
        Menu.Instance.contextInventoryPanel.isStale = true;

        isSharedInventoryStale = false;

        // The tutorial is told only once the map is fully loaded, so rebuilds during clearing and
        // loading, including the one in OnGameObjectsLoaded, do not count.
        if (loadState == LoadState.Loaded)
            tutorialManager.OnSharedInventoryChanged();

        if (null != baseToDisplay)
        {
            baseToDisplay.CalcEntityAlertState();
        }
    }

    /// <summary>
    /// Three paths depending on item type. Infinite research is clamped to its remaining capacity.
    /// Finite research is added one unit at a time until it completes. Every other item changes
    /// _playerInventory. Both research paths return early, so only the last path reaches the
    /// economy log and the panel refresh at the end.
    /// </summary>
    public void ModifyPlayerResource(uint target, ItemType type, int count)
    {
        if (count == 0)
            return;

        if (Item.IsInfiniteResearch(type))
        {
            // Example: max 10, held 7, count 5 gives amtToAdd 3 and actualAdd 3; the count reaches
            // 10, so the research is marked complete and reported with its researchCompleted
            // level. A negative count makes actualAdd not positive, so nothing happens.
            int amtToAdd = Research.MaxCountForResearchType(type) - researchInventory.Count(type);
            int actualAdd = Mathf.Min(count, amtToAdd);
            if (actualAdd > 0)
            {
                researchInventory.AddItem(type, actualAdd);
                if (researchInventory.Count(type) >= Research.MaxCountForResearchType(type))
                {
                    Research.SetCompleted(type);
                    OnCompletedResearch(type, researchCompleted.Count(type));
                }
                Menu.Instance.OnResearchAdded();
                if (onResearchChangedDelegate != null)
                    onResearchChangedDelegate(type);
            }
            return;
        }
        else if (Item.IsResearch(type))
        {
            bool removedItems = false;

            // Example: max 3, held 2, count 4 adds one unit, completes the research and stops; the
            // other 3 units are not stored. Completion is reported with level 1.
            while (count > 0 && !Research.IsCompleted(type))
            {
                removedItems = true;
                researchInventory.AddItem(type, 1);
                if (researchInventory.Count(type) >= Research.MaxCountForResearchType(type))
                {
                    Research.SetCompleted(type);
                    OnCompletedResearch(type, 1);
                }

                count--;
            }

            if (removedItems)
            {
                Menu.Instance.OnResearchAdded();
                if (onResearchChangedDelegate != null)
                    onResearchChangedDelegate(type);
            }
            else if (Research.IsCompleted(type))
            {
                Debug.LogWarning("Tried to increment obsolete research!");
                obsoleteResearchList.Add(type);
                IsObsoleteResearchFlagged = true;
            }
            return;
        }
        else
        {
            // Stars are recorded in researchInventory and also fall through to _playerInventory
            // below, and the inventory panel switches to showing stars.
            if (type == ItemType.Star && count > 0)
            {
                researchInventory.AddItem(type, count);
                Menu.Instance.inventoryPanel.isShowingStarsInsteadOfBase = true;
            }
            
            if (count > 0)
            {
                _playerInventory.AddItem(type, count);

                // Would prefer to have delayed UI update here, but it seems to
                // stop pending crafts from running.
                BuildingManager.Instance.CheckForExternalRecipeActivation();
                // Earnings stats are skipped while a map is loading, so restoring a save does not
                // count coins a second time.
                if (Item.IsCurrency(type) && !isLoading)
                {
                    if (type == ItemType.Gold)
                    {
                        Platform.Instance.AddStat(StatType.YellowCoinsEarned, count);
                    }
                    else if (type == ItemType.RedCoin)
                    {
                        Platform.Instance.AddStat(StatType.RedCoinsEarned, count);
                    }
                    else if (type == ItemType.BlueCoin)
                    {
                        Platform.Instance.AddStat(StatType.BlueCoinsEarned, count);
                    }
                    else if (type == ItemType.PurpleCoin)
                    {
                        Platform.Instance.AddStat(StatType.PurpleCoinsEarned, count);
                    }
                }
            }
            else if (count < 0)
            {
                _playerInventory.RemoveItem(type, -count);
            }
        }

        EconomyTracker.Log(target, type, count);
        isSharedInventoryStale = true;

        Menu.Instance.inventoryPanel.isStale = true;
        Menu.Instance.OnMainInventoryChanged();

        // The base-level progress panel refreshes only when the displayed recipe uses this item.
        if (null != recipeToDisplay && recipeToDisplay.uniqueInputs.Contains(type))
        {
            Menu.Instance.baseLevelPanel.UpdateProgress();
        }
    }

    public void LoadDisplayRecipe()
    {
        recipeToDisplay = null;
    }

    /// <summary>
    /// Reopens the file recorded by OnLoadResultSaveFile in PlayerPrefs; an unparsable stored type
    /// falls back to SaveFile. The path is the type's folder combined with the name plus the type's
    /// extension. loadState is set to LoadingMap before TryLoad, and the outcome goes to
    /// resultDelegate.
    /// </summary>
    public void LoadDefault(FileManager.OnResult resultDelegate)
    {
        Menu.Instance.homePanel.Hide();
        Menu.Instance.ResetToDefaultDisplayState();
        Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
        BlockManager.Instance.ClearTerrainGeneratorProperties();
        ClearMap();
        
        string filename = PlayerPrefs.GetString("LastSavedGame");
        FileType fileType;
        if (!Data.TryParse<FileType>(PlayerPrefs.GetString("LastSavedFileType", FileType.SaveFile.ToString()), out fileType))
            fileType = FileType.SaveFile;

        Debug.Log("Loading default '" + filename + "' type " + fileType);

        // Set after ClearMap, which leaves loadState at None, so code running during the load sees
        // isLoading as true.
        loadState = LoadState.LoadingMap;

        var source = Platform.Instance.GetFileSource();

        var fileExtension = FileManager.ExtensionForType(fileType);

        var fileMetadata = new FileMetadata(filename + fileExtension, source, fileType);
        fileMetadata.localFilePath = Path.Combine(FileManager.FolderForType(fileType), fileMetadata.name);

        FileManager.TryLoad(fileMetadata, resultDelegate, LoadFlags.Full);
    }

    /// <summary>
    /// Rebuilds a fresh map from the current generator settings. The seed and the TerrainGenData
    /// snapshot are captured before ClearTerrainGeneratorProperties and ClearMap wipe them, and are
    /// pushed back afterwards. Temples are turned off when the primary biome is empty.
    /// </summary>
    public void ResetToDefault()
    {
        var spawnTempleSetting = SpawnTempleSetting.On;
        if (bm.optionalPrimaryBiome != null && bm.optionalPrimaryBiome.isEmpty)
        {
            spawnTempleSetting = SpawnTempleSetting.Off;
        }

        // Record current values so we can return to this state
        specifiedRandomSeed = bm.randomSeed;

        TerrainGenData genData = new TerrainGenData();
        genData.StoreCurrentGameState();

        // Clear current data
        BlockManager.Instance.ClearTerrainGeneratorProperties();
        ClearMap();

        Menu.Instance.inventoryPanel.isStale = true;

        loadState = LoadState.LoadingMap;

        // Apply recorded values to generator
        genData.PushToGameState();
        bm.spawnTemples = spawnTempleSetting;

        // Biome choice: an explicit optional primary biome wins, then the indexed random biome
        // when the index is in range; otherwise an error is logged and a default Biome is used.
        Biome biomeToUse;
        if (bm.optionalPrimaryBiome != null)
        {
            biomeToUse = bm.optionalPrimaryBiome;
        }
        else if (bm.primaryBiomeIndex >= 0 && bm.primaryBiomeIndex < bm.randomlyAvailableBiomes.Count)
        {
            biomeToUse = bm.randomlyAvailableBiomes[bm.primaryBiomeIndex];
        }
        else
        {
            Debug.LogError("Unable to generate starting biome");
            biomeToUse = new Biome();
        }

        // Build and distribute terrain
        bm.RandomizeAndBuildTerrain(biomeToUse, bm.randomlyAvailableBiomes, bm.maxChunkRadius);
        // Load generator from default config
        BlockManager.Instance.LoadGenDataReferences();

        startConditions.LoadPreset(StartState.Default);
        ApplyStartConditions();
        // Must follow ApplyStartConditions, which replaces tutorialManager with a new instance;
        // set earlier, this flag would be lost.
        tutorialManager.hasCompletedTutorial = true;

        ApplyAllRuleSets();

        CalcPopulationMetadata();
        TerrainManager.Instance.FinalizePreviewTerrain();

        FinalizeCreatedMapAndBeginGame();
    }

    public void ShowCreateScreen()
    {
        Menu.Instance.createGameMenu.ShowInitial();

        CameraManager.Instance.ShowInitialCreate();

        // Goes through the gameState setter, so the menu switches to the editor state and the
        // snapshot countdown resets.
        instance.gameState = GameState.MapEditor;
    }

    /// <summary>
    /// Builds the standard starting map. Creative mode uses an empty biome, infinite size, no
    /// temples and the Creative rule-set preset. Otherwise the first scenario's biomes are used,
    /// with the first as primary, on a medium map. The rule-set preset is loaded before
    /// ApplyAllRuleSets applies it, and the tutorial is marked complete only for creative.
    /// </summary>
    public void CreateAndLoadDefaultStartingMap(
        bool isCreative)
    {
        BlockManager.Instance.ClearTerrainGeneratorProperties();
        ClearMap();

        loadState = LoadState.LoadingMap;

        // Set before terrain generation so chunks are built at the default chunk size.
        TerrainManager.terrainSize = Data.DefaultChunkSize;

        bm.flattenOrigin = true;
        bm.generateMapWithBaseRegion = true;
        bm.increaseResourcesNearBase = false;
        bm.increaseCottonNearBase = true;
        bm.decreaseDistantCrops = true;
        bm.spawnTemples = isCreative ? SpawnTempleSetting.Off : SpawnTempleSetting.On;

        startConditions.LoadPreset(StartState.Default);
        if (isCreative)
        {
            ruleSet.LoadPreset(RuleSetPreset.Creative);
        }
        else
        {
            ruleSet.LoadPreset(RuleSetPreset.Default);
        }

        Biome primaryBiome;
        MapSizeType terrainDistribution;

        var availableBiomes = new List<Biome>();
        if (isCreative)
        {
            primaryBiome = new Biome(TerrainGenFunctionLoader.GetStackEmpty());
            primaryBiome.isEmpty = true;
            terrainDistribution = MapSizeType.Infinite;
        }
        else
        {
            terrainDistribution = MapSizeType.Medium;
            availableBiomes.AddRange(Data.Instance.scenarios[0].availableBiomes);
            primaryBiome = availableBiomes[0];
        }

        // Resources are randomized with the same seed as the terrain, from the first resource
        // configuration.
        var res = Data.Instance.resourceConfigurations[0];
        BlockManager.Instance.RandomizeAndBuildTerrain(primaryBiome, availableBiomes, BlockManager.MaxChunkRadiusForMapSizeType(terrainDistribution));
        ResourceConfig.RandomizeAndLoad(res.resourceGenRecords, BlockManager.Instance.cachedResourceConfig, BlockManager.Instance.randomSeed);
        BlockManager.Instance.LoadGenDataReferences();

        ApplyStartConditions();
        ApplyAllRuleSets();

        CalcPopulationMetadata();
        TerrainManager.Instance.FinalizePreviewTerrain();

        // Set after ApplyStartConditions has created the new TutorialManager, so the value sticks.
        tutorialManager.hasCompletedTutorial = isCreative;
        FinalizeCreatedMapAndBeginGame();
        CameraManager.Instance.AnimateInstantMap();
    }

    /// <summary>
    /// Builds a throwaway preview map with a random seed: small, plains and rivers, no base region,
    /// drawn with dummy resources. It does not change loadState or gameState, and it does not go
    /// through FinalizeCreatedMapAndBeginGame.
    /// </summary>
    public void CreateDummyMap()
    {
        bm.generateMapWithBaseRegion = false;
        bm.flattenOrigin = false;
        var biome = new Biome(TerrainGenFunctionLoader.GetStackPlainsAndRivers());

        // Next(Int32.MaxValue) yields a seed from 0 to Int32.MaxValue - 1.
        specifiedRandomSeed = rng.Next(Int32.MaxValue);
        BlockManager.Instance.InitializeRandomSeed(specifiedRandomSeed);
        BlockManager.Instance.RandomizeAndBuildTerrain(biome, null, BlockManager.MaxChunkRadiusForMapSizeType(MapSizeType.Small));
        ResourceConfig.RandomizeAndLoad(Data.Instance.resourceConfigurations[0].resourceGenRecords, BlockManager.Instance.cachedResourceConfig, BlockManager.Instance.randomSeed);
        BlockManager.Instance.LoadGenDataReferences();

        TerrainManager.Instance.AssignAllContainerStates(TerrainDisplayType.PreviewWithDummyResources);

        foreach (var ikvp in TerrainManager.Instance.terrainDictionary)
        {
            ikvp.Value.LoadOrGenerateTerrainEntities();
            ikvp.Value.DrawProceduralGrass();
            ikvp.Value.DrawProceduralTerrainTextures();
        }

        TerrainManager.SetWaterPlaneState(true);
    }

    /// <summary>
    /// Shared end of new-map creation. It stamps the file type and creation version, builds
    /// metadata and meshes, enters PostProcessingMap, and places a base only if the generator
    /// reserved a base region and none exists yet. It then sets up default hotbars and hands off to
    /// OnGameObjectsLoaded.
    /// </summary>
    public void FinalizeCreatedMapAndBeginGame()
    {
        currentFileType = FileType.SaveFile;
        allowTerrainPurchases = true;
        mapCreateVersion = ChangeNotes.GameVersionFloat;

        AutoMover.CalcBeltSpeed();

        BlockManager.Instance.CalculateAllMetadataAndMeshes();

        loadState = LoadState.PostProcessingMap;

        if (BlockManager.Instance.generateMapWithBaseRegion && BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base) == 0)
        {
            BlockManager.Instance.CreateBuildingFromCursor(BuildingType.Base, BlockManager.Instance.baseOrigin, 0);
        }

        InitDefaultInventoryHotbar();
        InitDefaultActionHotbar();
        Menu.Instance.hotbarPanel.visibilityState = true;

        // Setting post-build for now, trying to remedy particle emission with delay
        OnGameObjectsLoaded();
    }

    /// <summary>
    /// Thirteen default items; OnGameObjectsLoaded pads the rest of the bar with ItemType.None.
    /// </summary>
    public void InitDefaultInventoryHotbar()
    {
        inventoryHotbarItems.Clear();
        inventoryHotbarItems.Add(ItemType.Wood);
        inventoryHotbarItems.Add(ItemType.Plank);
        inventoryHotbarItems.Add(ItemType.Stone);
        inventoryHotbarItems.Add(ItemType.StoneSlab);
        inventoryHotbarItems.Add(ItemType.IronPlate);
        inventoryHotbarItems.Add(ItemType.ReinforcedPlank);
        inventoryHotbarItems.Add(ItemType.Cloth);
        inventoryHotbarItems.Add(ItemType.Leather);
        inventoryHotbarItems.Add(ItemType.WoodWheel);
        inventoryHotbarItems.Add(ItemType.IronWheel);
        inventoryHotbarItems.Add(ItemType.Gear);
        inventoryHotbarItems.Add(ItemType.EnchantedIronPlate);
        inventoryHotbarItems.Add(ItemType.Omnistone);
    }

    /// <summary>
    /// Appends four default layouts and loads the first into the hotbar panel. Because it appends,
    /// it relies on ClearGameState having emptied the list; otherwise the slot numbers continue
    /// past 4.
    /// </summary>
    public void InitDefaultActionHotbar()
    {
        // Default Action Bar
        hotbarConfigRecords.Add(new HotbarConfigRecord(
            ItemType.Worker,
            StructureType.FootPath,
            StructureType.Road,
            StructureType.Chute,
            StructureType.ConveyorBeltCloth,
            StructureType.SupportHalf,
            StructureType.HalfSupportRamp,
            StructureType.SupportWalkable,
            StructureType.PillarScaffold,
            StructureType.StoneWall,
            BuildingType.Lodge,
            BuildingType.Barn,
            BuildingType.Silo,
            BuildingType.LumberMill,
            BuildingType.Market,
            CursorTool.BlockUp,
            CursorTool.BlockDown,
            CursorTool.RemoveBlockFilter,
            CursorTool.RemoveResource,
            CursorTool.PickUpItem
        ));
        // Default Action Bar 2
        hotbarConfigRecords.Add(new HotbarConfigRecord(
            BuildingType.LumberMill,
            BuildingType.GrainMill,
            BuildingType.Workshop,
            BuildingType.Barn,
            BuildingType.Silo,
            BuildingType.Farm,
            BuildingType.Forester,
            BuildingType.Pasture,
            BuildingType.Fishery,
            BuildingType.Mine,
            BuildingType.Bakery,
            BuildingType.Forge,
            StructureType.FarmTile,
            StructureType.TreePlanter,
            StructureType.MineShaft,
            BuildingType.Market,
            BuildingType.GeneralGoods,
            BuildingType.FancyFoods,
            BuildingType.Hospital,
            BuildingType.SpecialtyGoods
        ));
        // Default Action Bar 3
        hotbarConfigRecords.Add(new HotbarConfigRecord(
            StructureType.ConveyorBeltCloth,
            StructureType.ConveyorBelt,
            StructureType.ConveyorBeltMagic,
            StructureType.Rail,
            StructureType.RailMagic,
            StructureType.RailStop,
            StructureType.SupportHalf,
            StructureType.HalfSupportRamp,
            StructureType.SupportWalkable,
            StructureType.PillarScaffold,
            StructureType.Grabber,
            StructureType.Splitter,
            StructureType.Pusher,
            StructureType.Sorter,
            StructureType.Blocker,
            StructureType.Filter,
            StructureType.OneWay,
            StructureType.WaterPipe,
            StructureType.SteamPipe,
            StructureType.ManaPipe
        ));
        // Default Action Bar 4
        hotbarConfigRecords.Add(new HotbarConfigRecord(
            BuildingType.Crusher,
            BuildingType.EnchantedForge,
            BuildingType.Extractor,
            BuildingType.Diffuser,
            BuildingType.Recharger,
            StructureType.SteamPipe,
            StructureType.ManaPipe,
            StructureType.OmniPipe,
            StructureType.ConveyorBeltMagic,
            StructureType.RailMagic
        ));

        // With the four records added above, slots are numbered 1, 2, 3 and 4 in order.
        for (int i = 0; i < hotbarConfigRecords.Count; i++)
        {
            hotbarConfigRecords[i].assignedSlot = i + 1;
        }
        Menu.Instance.hotbarPanel.LoadConfigRecord(hotbarConfigRecords[0]);
    }

    /// <summary>
    /// Recounts population after an agent is crafted, announces any new unlocks, and reports the
    /// spawn to the tutorial except while loading.
    /// </summary>
    public void OnCraftedAgent(ItemType unitType)
    {
        CalculatePopulation();

        var newNotifications = tutorialManager.NewUnlockNotifications();
        if (newNotifications != null)
        {
            Notification n = new Notification(TextDisplay.Text("MessageNewUnlocksAvailable"));
            n.subNotifications = newNotifications;
            Menu.Instance.notificationPanel.PlayOrQueueNotification(n);
        }

        if (!isLoading)
        {
            Instance.tutorialManager.OnSpawnedAgent(unitType);
        }
    }

    public void OnRemoveAgent(ItemAgent agent)
    {
        CalculatePopulation();
    }

    // Game is over and the player won
    public void DeclareVictory()
    {
        Menu.Instance.victoryPanel.Show();

        isSaveFileStale = true;
    }

    /// <summary>
    /// Population is recalculated before happiness; a happiness change can then recompute every
    /// building's static production modifier.
    /// </summary>
    public void OnPlayerUpgradedBuilding(Building b)
    {
        CalcPopulationMetadata();
        CalcHappinessMetadata();

        Menu.Instance.inventoryPanel.isStale = true;
        Menu.Instance.selectionPanel.Refresh();

        var newNotifications = tutorialManager.NewUnlockNotifications();
        if (newNotifications != null)
        {
            Notification n = new Notification(TextDisplay.Text("MessageNewUnlocksAvailable"));
            n.subNotifications = newNotifications;
            Menu.Instance.notificationPanel.PlayOrQueueNotification(n);
        }

        BlockManager.Instance.PlayTargetingParticles(b);

        isSaveFileStale = true;

        if (!isLoading)
        {
            tutorialManager.OnUpgradedBuilding(b.type);
        }
    }

    /// <summary>
    /// Handles a newly placed building. For a base, it becomes the displayed base, and a worker
    /// spawns in each of four directions where navigation data exists, with the worker's cost
    /// refunded otherwise. The start level is applied, starting items are deposited and shared
    /// totals are rebuilt at once. Every building type then refreshes population, happiness,
    /// panels, notifications and the tutorial.
    /// </summary>
    public void OnPlayerCreatedBuilding(Building b)
    {
        isSaveFileStale = true;

        if (b.type == BuildingType.Base)
        {
            // Must come first so the worker refunds and starting items below land in this base's
            // inventory.
            SetDisplayBase(b);

            // Each of i = 0 to 3 is used as a direction for Offset, applied three times to the
            // base position, and for the worker's rotation.
            for (int i = 0; i < 4; i++)
            {
                GridPos p = b.block.Position;
                p = p.Offset(i);
                p = p.Offset(i);
                p = p.Offset(i);
                NavData d = NavManager.Instance.GetData(p);
                if (d != null)
                {
                    AgentManager.Instance.CreateAgent(ItemType.Worker, d).transform.rotation = GridData.RotationForDir(i);
                }
                else
                {
                    // When there is no navigation data, the worker's conveyor cost goes back
                    // through AddToShared instead.
                    AddToShared(Crafting.GetCachedItemConveyorCost(ItemType.Worker));
                }
            }
            b.SetUpgrade(RecipeType.UpgradeBase, startConditions.baseLevel);

            // QOL additions - assign starting resources to the storage hut
            // Could just make all the starting resources show up in the base inventory, and
            // that might be simpler to work with for the player.
            foreach (var ikvp in startConditions.startingResources.items)
            {
                if (Item.IsDefaultPhysicalItem(ikvp.Key) && ikvp.Value > 0)
                {
                    baseToDisplay.inventory.AddItem(ikvp.Key, ikvp.Value, SlotFilter.None);
                }
            }
            // Called directly instead of waiting for Update, so the inventory panel shown next has
            // current totals.
            RecalcSharedInventory();

            Menu.Instance.inventoryPanel.Show();
        }
        else if (Building.IsHouse(b.type))
        {
            // Houses only mark the house network for recomputation here.
            BuildingManager.isHouseNetworkMetadataStale = true;
        }
        CalcPopulationMetadata();
        CalcHappinessMetadata();

        if (Building.IsHouse(b.type) || b.type == BuildingType.Base)
        {
            Menu.Instance.inventoryPanel.isStale = true;
            Menu.Instance.buildActionPanel.isStale = true;
            Menu.Instance.baseLevelPanel.UpdateProgress();
        }

        var newNotifications = tutorialManager.NewUnlockNotifications();
        if (newNotifications != null)
        {
            Notification n = new Notification(TextDisplay.Text("MessageNewUnlocksAvailable"));
            n.subNotifications = newNotifications;
            Menu.Instance.notificationPanel.PlayOrQueueNotification(n);
        }

        if (!isLoading)
        {
            tutorialManager.OnCreatedBuilding(b.type);
        }

        LoadDisplayRecipe();

        // Placing the base or any of the four temple types triggers the build panel's select
        // action.
        if (b.type == BuildingType.Base || b.type == BuildingType.FireTemple 
            || b.type == BuildingType.WaterTemple || b.type == BuildingType.EarthTemple
            || b.type == BuildingType.AirTemple)
        {
            Menu.Instance.buildActionPanel.OnSelectPressed();
        }
        CustomCursor.Instance.forceTargetRefresh = true;
    }

    public void OnPlayerRemovedBuilding(Building b)
    {
        CalcPopulationMetadata();
        CalcHappinessMetadata();

        Menu.Instance.inventoryPanel.isStale = true;
    }

    /// <summary>
    /// Sums house happiness and recomputes the modifier. Every building's static modifier is
    /// recalculated only when the modifier actually changed. tutorialManager may still be null
    /// before ApplyStartConditions has run.
    /// </summary>
    public void CalcHappinessMetadata()
    {
        happinessProvided = 0;
        foreach (var b in BuildingManager.Houses())
        {
            happinessProvided += b.currentHappinessProvided;
        }
        var previous = happinessProductionModifier;
        CalculateHappinessModifier();
        if (happinessProductionModifier != previous)
        {
            CalcAllStaticProductionModifiers();
        }
        isHappinessStale = false;
        Menu.Instance.inventoryPanel.isStale = true;
        Menu.Instance.goodsSupplyPanel.isStale = true;
        tutorialManager?.OnHappinessChanged();
    }

    void CalcAllStaticProductionModifiers()
    {
        foreach (KeyValuePair<BuildingType, HashSet<Building>> ikvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in ikvp.Value)
            {
                b.CalcStaticProductionModifier();
            }
        }
    }

    /// <summary>
    /// Example: three agents whose conveyor cost holds 1 UtilityPopulationSize each, active
    /// buildings with 2 workers, an inactive one with 4, and one cart costing 1. This gives
    /// buildingPopulation 2 and populationCurrent 3 + 2 + 1 = 6.
    /// </summary>
    void CalculatePopulation()
    {
        populationCurrent = 0;
        buildingPopulation = 0;
        foreach (ItemAgent a in AgentManager.Instance.agents)
        {
            populationCurrent += Crafting.GetCachedItemConveyorCost(a.type).Count(ItemType.UtilityPopulationSize);
        }
        foreach (KeyValuePair<BuildingType, HashSet<Building>> ikvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in ikvp.Value)
            {
                if (b.isInactive)
                {
                    continue;
                }
                buildingPopulation += b.workersAssigned;
            }
        }
        populationCurrent += buildingPopulation;
        foreach (var r in AgentManager.Instance.railCarts)
        {
            populationCurrent += Crafting.GetCachedItemConveyorCost(r.type).Count(ItemType.UtilityPopulationSize);
        }

        Menu.Instance.inventoryPanel.isStale = true;
    }

    /// <summary>
    /// Walks happinessRewards in order and stops at the first threshold above happinessProvided,
    /// keeping the reward of the last threshold passed. With rewards (100, 0.1) and (500, 0.2), a
    /// happiness of 300 gives 0.1. Only when every threshold is passed does the extra term apply,
    /// using integer division: at 7400, diff 2400 / 1000 = 2, adding 0.4; at 4000, diff -1000 gives
    /// -0.2.
    /// </summary>
    public void CalculateHappinessModifier()
    {
        happinessProductionModifier = 0f;
        float rewardBonus = 0;

        for (int i = 0; i < Data.Instance.happinessRewards.Count; i++)
        {
            var ikvp = Data.Instance.happinessRewards[i];
            if (happinessProvided < ikvp.Key)
            {
                happinessProductionModifier = rewardBonus;
                return;
            }

            rewardBonus = ikvp.Value;
        }

        happinessProductionModifier = rewardBonus;
        var diff = happinessProvided - 5000;
        happinessProductionModifier += (diff / 1000) * 0.2f;
    }

    /// <summary>
    /// -1 from MaxForBuildingType means no lodge limit.
    /// </summary>
    public void CalcHouseMax()
    {
        if (null == baseToDisplay)
        {
            houseMax = 0;
        }
        else
        {
            houseMax = MaxForBuildingType(BuildingType.Lodge);
        }
    }

    /// <summary>
    /// Base is always limited to 1 and creative mode returns -1 (no limit). Otherwise the base
    /// upgrade level indexes the building's maxCount array, clamped to the last entry, and Lodge
    /// adds the house-max knowledge level times Data.HouseMaxResearchBonus. For example, maxCount
    /// [2, 4, 6] at level 5 gives 6 plus the bonus. Missing or empty maxCount, or a negative level,
    /// returns -1.
    /// </summary>
    public int MaxForBuildingType(BuildingType b)
    {
        if (b == BuildingType.Base)
            return 1;

        if (creativeMode)
            return -1;

        int level = 0;
        if (null != baseToDisplay)
        {
            level = baseToDisplay.LevelOfUpgrade(RecipeType.UpgradeBase);    
        }
        
        if (level >= 0)
        {
            var maximums = Crafting.GetCachedBuildingDef(b).maxCount;
            if (null == maximums || maximums.Length == 0)
                return -1;
            
            int bonuses = 0;
            if (b == BuildingType.Lodge)
            {
                bonuses = Research.LevelOfKnowledge(ItemType.KnowledgeHouseMax) * Data.HouseMaxResearchBonus;
            }

            if (level >= maximums.Length)
                return maximums[maximums.Length - 1] + bonuses;
            else
                return maximums[level] + bonuses;
        }
        else
        {
            return -1;
        }
    }

    public void CalcHouseCurrent()
    {
        houseCurrent = BuildingManager.Instance.NumBuildingsOfType(BuildingType.Lodge);
    }

    /// <summary>
    /// Starts from the baseline capacity, which drops to 0 at base level 9 or higher, then adds
    /// each lodge's capacity. The foreach casts each lodge to House, so a lodge that is not a House
    /// would throw InvalidCastException.
    /// </summary>
    public void CalcPopulationMax()
    {
        populationMax = Data.BaselineWorkerCapacity;
        if (baseLevel >= 9)
        {
            populationMax = 0;
        }


        var houseSet = BuildingManager.Instance.buildings.GetList(BuildingType.Lodge);

        if (null != houseSet)
        {
            foreach (House h in houseSet)
            {
                populationMax += h.CalcCapacity();
            }
        }
    }

    // These methods don't have side effects
    public static CraftResult CanAfford(Recipe r, BehaviorTarget b)
    {
        foreach (ItemCount pair in r.cachedInput)
        {
            if (Item.IsCurrency(pair.itemType))
            {
                if (!CanPlayerAfford(pair))
                    return CraftResult.NotEnoughGold;
            }
            else if (pair.itemType == ItemType.UtilityPopulationSize)
            {
                if (!CanPlayerAfford(pair))
                    return CraftResult.NotEnoughHouses;
            }
            else if (pair.itemType == ItemType.UtilityHappiness)
            {
                if (!CanPlayerAfford(pair))
                    return CraftResult.NotEnoughHappiness;
            }
            else
            {
                if (r.category == RecipeCategory.Upgrade && allUpgradesUseCommonInventory)
                {
                    if (!CanPlayerAfford(pair))
                        return CraftResult.MissingPlayerItems;
                }
                else if (r.category == RecipeCategory.Agent && allAgentsUseCommonInventory)
                {
                    if (!CanPlayerAfford(pair))
                        return CraftResult.MissingPlayerItems;
                }
                else if (null == b)
                {
                    if (!CanPlayerAfford(pair))
                        return CraftResult.MissingPlayerItems;
                }
                else if (!b.CanAfford(pair.itemType, pair.count))
                {
                    return CraftResult.MissingBuildingItems;
                }
            }

        }
        return CraftResult.Valid;
    }

    /// <summary>
    /// Creative mode or an empty cost returns true; otherwise the first entry the player cannot
    /// cover returns false.
    /// </summary>
    public static bool CanPlayerAfford(ItemList cost)
    {
        if (instance.creativeMode)
            return true;
        
        foreach (var ikvp in cost.items)
        {
            if (!CanPlayerAfford(new ItemCount(ikvp.Key, ikvp.Value)))
            {
                return false;
            }
        }
        return true;
    }
    public static bool CanPlayerAfford(ItemCount itemCount)
    {
        return CanPlayerAfford(itemCount.itemType, itemCount.count);
    }

    /// <summary>
    /// Population fits when current + count &lt;= max: current 8, max 10 passes for count 2 and
    /// fails for count 3. Other physical items are checked against the cached shared totals from
    /// the last RecalcSharedInventory.
    /// </summary>
    public static bool CanPlayerAfford(ItemType itemType, int count)
    {
        if (instance.creativeMode)
            return true;
        
        if (Item.IsCurrency(itemType))
        {
            return instance._playerInventory.Count(itemType) >= count;
        }
        else if (itemType == ItemType.UtilityPopulationSize)
        {
            return Instance.populationCurrent + count <= Instance.populationMax;
        }
        else if (itemType == ItemType.UtilityHappiness)
        {
            return Instance.happinessProvided >= count;
        }
        else
        {
            return Instance.sharedInventory.CountFilter(itemType) >= count;
        }
    }

    /// <summary>
    /// Pays a recipe in priority order: nothing in creative mode; shared storage when there is no
    /// target or for agent and upgrade recipes under their switches; the target's trigger items for
    /// Trigger recipes. Otherwise each input is paid separately: currency is charged to the player
    /// under the target's id, population is skipped and other items come from the target's
    /// inventory.
    /// </summary>
    public static void SpendRecipe(Recipe recipe, BehaviorTarget sourceInventoryTarget)
    {
        // Worker not target, cost from storage building network
        if (instance.creativeMode)
            return;

        if (null == sourceInventoryTarget)
        {
            Instance.SubtractFromShared(recipe.inputs);
            return;
        }

        if (recipe.category == RecipeCategory.Agent && allAgentsUseCommonInventory)
        {
            Instance.SubtractFromShared(recipe.inputs);
            return;
        }
        if (recipe.category == RecipeCategory.Upgrade && allUpgradesUseCommonInventory)
        {
            Instance.SubtractFromShared(recipe.inputs);
            return;
        }
        if (recipe.category == RecipeCategory.Trigger)
        {
            sourceInventoryTarget.SpendTriggerItems(recipe.inputs);
            return;
        }

        foreach (var pair in recipe.cachedInput)
        {
            if (Item.IsCurrency(pair.itemType))
            {
                Instance.ModifyPlayerResource(sourceInventoryTarget.targetID, pair.itemType, -pair.count);
            }
            else if (pair.itemType == ItemType.UtilityPopulationSize)
            {
                // Nothing to spend
            }
            else
            {
                sourceInventoryTarget.inventory.RemoveItem(pair.itemType, pair.count);
            }

        }
    }

    /// <summary>
    /// Static teardown through the singleton. loadState is Clearing while managers, menus, the
    /// economy tracker and per-map state are reset and selections and highlights are emptied. It
    /// ends at None with the map marked as not displayed.
    /// </summary>
    public static void ClearMap()
    {
        loadState = LoadState.Clearing;

        RenderManager.Instance.Reset();
        BlockManager.Instance.ClearGridData();
        BuildingManager.Instance.ClearAll();
        AgentManager.Instance.ClearAll();
        NavManager.Instance.ClearAll();
        TargetManager.Instance.Reset();
        ProcessQueue.Clear();
        Menu.Instance.Clear();
        instance.cloudParticles.Stop();
        instance.cloudParticles.gameObject.SetActive(false);
        EconomyTracker.Instance?.Clear();

        Instance.ClearGameState();

        if (TileHighlightManager.Instance.secondaryHighlights.Count > 0)
        {
            TileHighlightManager.Instance.secondaryHighlights.Clear();
        }

        if (CustomCursor.Instance.selectedWorldEntities.worldEntities.Count > 0)
        {
            CustomCursor.Instance.selectedWorldEntities.worldEntities.Clear();
        }

        if (CustomCursor.Instance.highlightedWorldEntities.worldEntities.Count > 0)
        {
            CustomCursor.Instance.highlightedWorldEntities.worldEntities.Clear();
        }

        loadState = LoadState.None;
        instance.isMapDisplayed = false;
    }

    public void SetDisplayBase(Building b)
    {
        baseToDisplay = b;
    }

    /// <summary>
    /// Resets per-map data: file ids, hotbars, paused items, inventories, research, terrain
    /// purchases, the pause flags and the power network. ruleSet, startConditions and the static
    /// switches are left as they are.
    /// </summary>
    public void ClearGameState()
    {
        primaryAssociatedFileId = null;
        associatedFileIds.Clear();
        hotbarConfigRecords.Clear();
        pausedItemList.Clear();

        SetDisplayBase(null);
        baseToDisplay = null;
        populationMax = 0;
        populationCurrent = 0;
        happinessProvided = 0;

        TimeManager.isMenuPaused = false;
        TimeManager.isManuallyPaused = false;

        allowTerrainPurchases = true;
        TerrainManager.Instance.purchasedCoords.Clear();
        TerrainManager.Instance.chunksPurchased = 0;

        tutorialManager?.Reset();
        _playerInventory.Clear();
        researchInventory.Clear();
        sharedInventory.Clear();
        currentFileSource = FileSource.None;
        Instance.currentFileName = null;
        isRestoredFromAutosave = false;
        powerNetworkManager.Clear();
        researchPurchased.Clear();
        researchCompleted.Clear();
    }

    /// <summary>
    /// Restores Crafting's defaults, applies the current rule set on top, then rebuilds derived
    /// data, so each call starts again from the defaults instead of layering overrides.
    /// </summary>
    public void ApplyAllRuleSets()
    {
        Crafting.LoadDefaults();

        ApplyRuleSet(ruleSet);

        Crafting.LoadDerivedData();
    }

    /// <summary>
    /// Global multipliers are set only for keys present in globalRules; missing keys leave
    /// Crafting's current values. Each override then edits the definition for its entity type.
    /// Custom entities get a new definition registered in the matching cache, and existing ones are
    /// looked up. An enabled state is always written, while costs and other fields are replaced
    /// only when the record supplies them.
    /// </summary>
    public static void ApplyRuleSet(RuleSet ruleSet)
    {
        // multipliers
        if (null != ruleSet.globalRules)
        {
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.OverallProductionMultiplier))
            {
                Crafting.globalProductionMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.OverallProductionMultiplier);
            }
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.ResearchSpeedMultiplier))
            {
                Crafting.researchSpeedMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.ResearchSpeedMultiplier);
            }
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.ResearchCostMultiplier))
            {
                Crafting.researchCostMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.ResearchCostMultiplier);
            }
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.HappinessDecayMultiplier))
            {
                Crafting.happinessDecayMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.HappinessDecayMultiplier);
            }
            if (ruleSet.globalRules.ContainsKey(CreateGameProperty.ConsumptionSpeedMultiplier))
            {
                Crafting.consumptionSpeedMultiplier = ruleSet.DerivedMultiplier(CreateGameProperty.ConsumptionSpeedMultiplier);
            }
        }
        
        // overrides
        foreach (var kvp in ruleSet.overrides)
        {
            var record = kvp.Value;
            EntityType recordType = record.entityId.type;

            // Cost override
            switch (recordType)
            {
                case EntityType.Building:
                    if (kvp.Key.TryAsBuilding(out var building))
                    {
                        var buildingDef = Crafting.GetCachedBuildingDef(building);
                        if (record.cost != null)
                        {
                            buildingDef.cost.Clear();
                            buildingDef.cost.AddList(record.cost);
                        }
                        buildingDef.enabled = record.isEnabled;
                        if (null != record.recipes)
                        {
                            // The building's potential recipe list is emptied and refilled from
                            // the record, so it ends up holding exactly the listed recipe types.
                            var bannedRecipes = Crafting.PotentialRecipeTypesForBuilding(building);
                            bannedRecipes.Clear();
                            foreach (var e in record.recipes)
                            {
                                bannedRecipes.Add((RecipeType)e);
                            }
                            
                        }
                        if (record.TryGetEntityRule(CreateGameProperty.ObjectPropertyMaxCount, out object rightValueObject))
                        {
                            if (rightValueObject is int[] intArray)
                            {
                                // The arrays are copied into new ones so the definition does not
                                // share storage with the rule record.
                                buildingDef.maxCount = new int[intArray.Length];
                                Array.Copy(intArray, buildingDef.maxCount, intArray.Length);
                            }
                        }
                        if (record.TryGetEntityRule(CreateGameProperty.ObjectPropertyPopulationProvided, out object rightValueObject2))
                        {
                            if (rightValueObject2 is int[] intArray)
                            {
                                buildingDef.populationProvided = new int[intArray.Length];
                                Array.Copy(intArray, buildingDef.populationProvided, intArray.Length);
                            }
                        }
                        if (record.TryGetEntityRule(CreateGameProperty.ObjectPropertyMaxWorkers, out object rightValueObject3))
                        {
                            // Each rule is applied only when its boxed value is exactly the
                            // expected type; a pattern such as "is int" does not convert other
                            // numeric types, so those values are skipped.
                            if (rightValueObject3 is int max)
                            {
                                buildingDef.maxWorkerCount = max;
                            }
                        }
                        if (record.TryGetEntityRule(CreateGameProperty.ObjectPropertyWorkerBonus, out object rightValueObject4))
                        {
                            if (rightValueObject4 is int max)
                            {
                                buildingDef.bonusPerWorker = max;
                            }
                        }
                    }
                    break;
                case EntityType.Item:
                    if (kvp.Key.TryAsItem(out var item))
                    {
                        ItemDef itemDef;
                        // Custom items get a fresh ItemDef in cachedItemDefs and, when they are
                        // physical, are also added to physicalItemTypes.
                        if (kvp.Key.isCustom)
                        {
                            itemDef = new ItemDef(item);
                            Crafting.cachedItemDefs[item] = itemDef;
                            if (Item.IsDefaultPhysicalItem(item))
                            {
                                Crafting.physicalItemTypes.Add(item);
                            }
                            
                        }
                        else
                        {
                            itemDef = Crafting.cachedItemDefs[item];
                        }
                        if (itemDef != null)
                        {
                            itemDef.enabled = record.isEnabled;
                            if (record.iconTextureBytes != null)
                            {
                                
                                // The icon sprite is rebuilt from the stored bytes when it is
                                // missing or marked stale.
                                if (null == record.sprite || record.isIconSpriteStale)
                                {
                                    record.LoadIconSpriteFromTextureBytes();
                                }
                                itemDef.sprite = record.sprite;
                                Item.LoadItemDefImageData(itemDef, Crafting.cachedItemDefs);
                            }

                            // sell values and conditions
                            if (record.sellValue != null)
                            {
                                var sellData = Crafting.GetOrCreateSellData(item);
                                // Only the first entry of sellValue is used; the loop breaks after
                                // one. For example, {RedCoin: 5} sets coinType RedCoin and
                                // goldValue 5.
                                foreach (var kvpItem in record.sellValue.items)
                                {
                                    sellData.coinType = kvpItem.Key;
                                    sellData.goldValue = kvpItem.Value;
                                    break;
                                }
                            }
                            if (record.rules != null)
                            {
                                if (record.rules.TryGetValue(CreateGameProperty.ObjectPropertySellMinHouseLevel, out object rightValueObject))
                                {
                                    if (rightValueObject is int min)
                                    {
                                        Crafting.GetOrCreateSellData(item).minHouseLevel = min;
                                    }
                                }
                                if (record.rules.TryGetValue(CreateGameProperty.ObjectPropertyHappinessDuration, out object rightValueObject2))
                                {
                                    // The durations must be boxed floats; a boxed int here fails
                                    // the "is float" test and is ignored.
                                    if (rightValueObject2 is float min)
                                    {
                                        Crafting.GetOrCreateSellData(item).happinessDuration = min;
                                    }
                                }
                                if (record.rules.TryGetValue(CreateGameProperty.ObjectPropertyConsumptionTime, out object rightValueObject3))
                                {
                                    if (rightValueObject3 is float min)
                                    {
                                        Crafting.GetOrCreateSellData(item).consumptionDuration = min;
                                    }
                                }
                                if (record.rules.TryGetValue(CreateGameProperty.ObjectPropertySatisfactionCategory, out object rightValueObject4))
                                {
                                    if (rightValueObject4 is int min)
                                    {
                                        Crafting.GetOrCreateSellData(item).satisfactionCategory = (ItemType)min;
                                    }
                                }
                                if (record.rules.TryGetValue(CreateGameProperty.ObjectPropertySellCategory, out object rightValueObject5))
                                {
                                    if (rightValueObject5 is int min)
                                    {
                                        Crafting.GetOrCreateSellData(item).SetSellCategory((ItemType)min);
                                    }
                                }

                            }
                        }
                    }

                    break;
                case EntityType.Recipe:
                    if (kvp.Key.TryAsRecipe(out var recipe))
                    {
                        Recipe recipeDef;
                        if (kvp.Key.isCustom)
                        {
                            recipeDef = new Recipe(recipe);
                            Crafting.recipeCache[recipe] = recipeDef;
                        }
                        else
                        {
                            recipeDef = Crafting.GetRecipe(recipe);
                        }
                        if (recipeDef != null)
                        {
                            recipeDef.enabled = record.isEnabled;
                            if (record.inputs != null)
                            {
                                recipeDef.inputs.Clear();
                                recipeDef.inputs.AddList(record.inputs);
                            }
                            if (record.outputs != null)
                            {
                                recipeDef.outputs.Clear();
                                recipeDef.outputs.AddList(record.outputs);
                            }
                            if (record.productionTime != null)
                            {
                                recipeDef.craftingTime = record.productionTime.value;
                            }
                            // When this rule exists, the natural-resource inputs are cleared even
                            // if the value is not an ItemList, and are refilled only when it is
                            // one.
                            if (record.TryGetEntityRule(CreateGameProperty.ObjectPropertyNaturalResourceInput, out object rightValueObject))
                            {
                                recipeDef.externallyRequiredResources.Clear();
                                if (rightValueObject is ItemList m)
                                {
                                    recipeDef.externallyRequiredResources.AddList(m);
                                }
                            }
                            // Runs after all edits to the recipe definition above.
                            recipeDef.FinalizeMetadata();
                        }
                    }
                    break;
                case EntityType.Structure:
                    if (kvp.Key.TryAsStructure(out var structure))
                    {
                        var structureDef = Crafting.GetCachedStructureDef(structure);
                        if (record.cost != null)
                        {
                            structureDef.cost.Clear();
                            structureDef.cost.AddList(record.cost);
                        }
                        structureDef.enabled = kvp.Value.isEnabled;
                    }
                    break;
                case EntityType.CursorTool:
                    if (kvp.Key.TryAsCursorTool(out var tool))
                    {
                        CursorToolDef toolDef;
                        if (kvp.Key.isCustom)
                        {
                            toolDef = new CursorToolDef(tool);
                            Crafting.cursorToolCache[tool] = toolDef;
                        }
                        else
                        {
                            toolDef = Crafting.GetCachedCursorTool(tool);
                        }
                        if (toolDef != null)
                        {
                            toolDef.enabled = record.isEnabled;
                            if (record.cost != null)
                            {
                                toolDef.cost.Clear();
                                toolDef.cost.AddList(record.cost);
                            }
                        }
                    }
                    break;
                case EntityType.FarmingAction:
                    if (kvp.Key.TryAsFarmingAction(out var farmingAction))
                    {
                        FarmingActionDef toolDef;
                        if (kvp.Key.isCustom)
                        {
                            toolDef = new FarmingActionDef(farmingAction);
                            Crafting.farmingActionCache[farmingAction] = toolDef;
                        }
                        else
                        {
                            toolDef = Crafting.farmingActionCache[farmingAction];
                        }
                        if (toolDef != null)
                        {
                            toolDef.enabled = record.isEnabled;
                            if (record.cost != null)
                            {
                                toolDef.cost.Clear();
                                toolDef.cost.AddList(record.cost);
                            }
                        }
                    }
                    break;
                case EntityType.ItemConveyor:
                    if (kvp.Key.TryAsConveyor(out var conveyor))
                    {
                        AgentDefinition toolDef;
                        if (kvp.Key.isCustom)
                        {
                            toolDef = new AgentDefinition(conveyor);
                            Crafting.agentDefinitionCache[conveyor] = toolDef;
                        }
                        else
                        {
                            toolDef = Crafting.agentDefinitionCache[conveyor];
                        }
                        if (toolDef != null)
                        {
                            toolDef.enabled = record.isEnabled;
                            if (record.cost != null)
                            {
                                toolDef.cost.Clear();
                                toolDef.cost.AddList(record.cost);
                            }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Creates a new TutorialManager, rebuilds completed research from entries with positive
    /// counts, and resets player currency to the starting amounts. When a base already exists, it
    /// sets the base's starting level and replaces its inventory with the starting physical items.
    /// Terrain purchases come from the start conditions when any are listed, otherwise from the
    /// default purchase state.
    /// </summary>
    public void ApplyStartConditions()
    {
        researchCompleted.Clear();
        tutorialManager = new TutorialManager();

        // starting items
        foreach (var pair in startConditions.startingResearch.items)
        {
            if (pair.Value > 0)
            {
                researchCompleted.AddItem(pair.Key, pair.Value);
            }
        }

        _playerInventory.Clear();
        // Only currencies are earned here; physical starting items go into the base, either below
        // or in OnPlayerCreatedBuilding when the base is placed later.
        EarnCurrencyFromList(startConditions.startingResources);

        if (null != baseToDisplay)
        {
            baseToDisplay.SetUpgrade(RecipeType.UpgradeBase, startConditions.baseLevel);

            // QOL additions - assign starting resources to the storage hut
            // Could just make all the starting resources show up in the base inventory, and
            // that might be simpler to work with for the player.
            baseToDisplay.inventory.Clear();
            foreach (var ikvp in startConditions.startingResources.items)
            {
                if (Item.IsDefaultPhysicalItem(ikvp.Key) && ikvp.Value > 0)
                {
                    baseToDisplay.inventory.AddItem(ikvp.Key, ikvp.Value, SlotFilter.None);
                }
            }
        }

        if (startConditions.purchasedCoords.Count > 0)
        {
            TerrainManager.Instance.purchasedCoords.Clear();
            foreach (var c in startConditions.purchasedCoords)
            {
                TerrainManager.Instance.purchasedCoords.Add(c);
            }
        }
        else
        {
            TerrainManager.Instance.SetDefaultPurchaseState();
        }
    }

    public bool IsObsoleteResearch(RecipeInstance recipeInstance)
    {
        foreach (var kvp in recipeInstance.outputs)
        {
            if (obsoleteResearchList.Contains(kvp.itemType))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Deactivates every school recipe that produces a listed research type and redraws open action
    /// panels for them. The flag is cleared even when there are no schools; the list itself stays
    /// as it is.
    /// </summary>
    public void RemoveObsoleteResearch()
    {
        var schools = BuildingManager.Instance.buildings.GetList(BuildingType.School);
        if (schools != null)
        {
            foreach (var researchType in obsoleteResearchList)
            {
                RecipeType recipeType = Research.ResearchTypeForKnowledgeItem(researchType);
                foreach (var school in schools)
                {
                    if (school.IsRecipeTypeAssigned(recipeType))
                    {
                        school.SetActiveRecipe(recipeType, false);
                        Menu.Instance.actionButtonPanel.RedrawIfDisplaying(school);
                    }
                }
            }
        }
        IsObsoleteResearchFlagged = false;
    }

    void ShowResearchCompleteMessage()
    {
    }

    /// <summary>
    /// Infinite research recomputes every static production modifier and then the speed or capacity
    /// tied to its type. Finite research is listed as obsolete so schools stop making it. Every
    /// completion then rescans mining for deep mining, shows a notification with any new unlocks,
    /// records the stat, refreshes open research views and informs the tutorial.
    /// </summary>
    public void OnCompletedResearch(ItemType type, int level)
    {
        if (Item.IsInfiniteResearch(type))
        {
            // Some values are more efficiently calculated
            CalcAllStaticProductionModifiers();
            // Belt-speed research recalculates the belt speed, refreshes all three belt types and
            // recomputes the speed of each active pooled item mover.
            if (type == ItemType.KnowledgeBeltSpeed)
            {
                AutoMover.CalcBeltSpeed();
                if (type == ItemType.KnowledgeBeltSpeed)
                {
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBeltCloth);
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBelt);
                    BuildingManager.RecalcBeltType(StructureType.ConveyorBeltMagic);
                }
                foreach (PhysicalItemMover m in AgentManager.Instance.physicalMoverPool)
                {
                    if (m.gameObject.activeInHierarchy)
                    {
                        m.RecalcSpeed();
                    }
                }
                
            }
            else if (type == ItemType.KnowledgeManaPipeSpeed)
            {
                AutoMover.CalcBeltSpeed();
                foreach (ManaPipeItem m in AgentManager.Instance.manaPipeItemPool)
                {
                    if (m.gameObject.activeInHierarchy)
                    {
                        m.RecalcSpeed();
                    }
                }
            }
            else if (type == ItemType.KnowledgeOmniPipeSpeed)
            {
                AutoMover.CalcBeltSpeed();
            }
            else if (type == ItemType.KnowledgeHouseMax)
            {
                CalcPopulationMetadata();
            }
        }
        else
        {
            obsoleteResearchList.Add(type);
            IsObsoleteResearchFlagged = true;
        }

        var recipeType = Research.ResearchTypeForKnowledgeItem(type);
        if (recipeType == RecipeType.ResearchDeepMining)
        {
            BuildingManager.ScanStaleMiningNetworks(true);
        }
        string tutorialHint = TextDisplay.DescriptionForItem(type);
        string displayLabel;
        // Infinite research labels include the current knowledge level; finite research uses the
        // recipe's completion message.
        if (Item.IsInfiniteResearch(type))
        {
            int leveledCount = Research.LevelOfKnowledge(type);
            displayLabel = TextDisplay.LabelForLeveledKnowledge(type, leveledCount);
        }
        else
        {
            displayLabel = TextDisplay.ResearchCompletionMessage(recipeType);

            tutorialHint = TextDisplay.DescriptionForItem(type);
        }

        var not = new Notification(
            displayLabel,
            IconManager.SpriteForItem(type));
        not.tutorialText = tutorialHint;
        var subNotifications = tutorialManager.NewUnlockNotifications();
        if (subNotifications != null)
        {
            not.subNotifications = subNotifications;
        }

        Menu.Instance.notificationPanel.PlayOrQueueNotification(not);
        Platform.Instance.AddStat(StatType.ResearchCompleted, 1);

        if (Menu.Instance.researchPanel.IsVisible())
        {
            Menu.Instance.researchPanel.Refresh();
        }

        tutorialManager.OnResearchCompleted(type);

        // These tips appear only when the informational-popups preference is on, and each one is
        // tied to a single research item.
        if (Preferences.GetBoolValue("PrefInterfaceKeyInformationalPopups"))
        {
            if (type == ItemType.KnowledgeFarming)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Farming, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeMagicTransmission)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.ManaTransmission, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeManaPower)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.ManaPower, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeLogicBasic)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Belts, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeLogicIntermediate)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Logistics, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeRailway)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.Rails, NotificationPresentationMode.SinglePopup);
            }
            else if (type == ItemType.KnowledgeDeepMining)
            {
                Menu.Instance.notificationPanel.PlayOrQueueNotification(ProTip.MineShafts, NotificationPresentationMode.SinglePopup);
            }
        }

        if (Menu.Instance.actionButtonPanel.IsShowingResearch())
        {
            Menu.Instance.actionButtonPanel.Redraw();
        }
    }

    /// <summary>
    /// baseLevel is set first because CalcPopulationMax reads it; after that come house limits, the
    /// lodge count, capacity and current population.
    /// </summary>
    public void CalcPopulationMetadata()
    {
        if (null == baseToDisplay)
        {
            baseLevel = 0;
        }
        else
        {
            baseLevel = baseToDisplay.LevelOfUpgrade(RecipeType.UpgradeBase);
        }

        CalcHouseMax();
        CalcHouseCurrent();
        CalcPopulationMax();
        CalculatePopulation();
    }

    /// <summary>
    /// Common final step for new maps and loaded saves. It shows water and unpurchased terrain,
    /// rebuilds house and happiness data, overlays and tutorial locks, and computes alert states
    /// for every building and structure. After padding the hotbar it rebuilds shared totals, then
    /// sets Loaded and InGame and sets up the camera, cursor, panels, music and launch tips.
    /// </summary>
    public void OnGameObjectsLoaded()
    {
        TerrainManager.SetWaterPlaneState(true);

        if (allowTerrainPurchases)
        {
            TerrainManager.Instance.DisplayUnpurchasedTerrain();
        }

        BuildingManager.CalcHouseNetworkMetadata();
        CalcHappinessMetadata();

        Menu.Instance.inventoryPanel.isStale = true;
        Menu.Instance.buildActionPanel.isStale = true;

        LoadDisplayRecipe();
        Menu.Instance.baseLevelPanel.UpdateProgress();

        Menu.Instance.SetTargetOverlayState(StructureOverlayLayer.Terrain);

        foreach (var config in Data.Instance.visibleOverlayLayers)
        {
            Menu.Instance.UpdateOverlayStructureVisibility(config.layer, false);
        }

        tutorialManager?.LoadCurrentLockedState();

        foreach (KeyValuePair<BuildingType, HashSet<Building>> ikvp in BuildingManager.Instance.buildings.dictionary)
        {
            foreach (Building b in ikvp.Value)
            {
                b.CalcEntityAlertState();
            }
        }

        foreach (KeyValuePair<StructureType, HashSet<Structure>> ikvp in BuildingManager.Instance.structures.dictionary)
        {
            foreach (Structure b in ikvp.Value)
            {
                b.CalcEntityAlertState();
            }
        }

        // Example: the 13 default items grow by None entries until the count reaches
        // InventoryPanel.InventoryHotbarSize.
        while (inventoryHotbarItems.Count < InventoryPanel.InventoryHotbarSize)
        {
            inventoryHotbarItems.Add(ItemType.None);
        }
        // Runs while loadState is not yet Loaded, so this rebuild does not notify the tutorial.
        RecalcSharedInventory();

        loadState = LoadState.Loaded;
        gameState = GameState.InGame;
        CameraManager.Instance.welcomeAnimation.JumpToState(false);
        CameraManager.Instance.CalculateCameraBounds();
        Menu.DisplayPause(TimeManager.isPaused);

        CustomCursor.Instance.Initialize();

        tutorialManager?.AssessFlagsFromGameState();
        // Update assesses the tutorial once 2 seconds of menu time pass without a modal open.
        tutorialAssessCountdown = 2f;

        tutorialManager?.AssessActionButtons();

        Menu.Instance.inventoryPanel.isShowingStarsInsteadOfBase = researchInventory.Count(ItemType.Star) > 0;

        if (BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base) > 0)
        {
            Menu.Instance.inventoryPanel.Show();
        }
        else
        {
            Menu.Instance.inventoryPanel.Hide();
        }

        if (Menu.Instance.hotbarPanel.visibilityState)
        {
            Menu.Instance.hotbarPanel.Show();
        }
        else
        {
            Menu.Instance.hotbarPanel.Hide();
        }

        MusicPlayer.Instance.TryFadeOutTitleSong();

        // The next tip follows the last shown index saved in PlayerPrefs, or is the Welcome tip
        // when none is saved.
        if (Preferences.GetBoolValue("PrefInterfaceKeyLaunchTips") && !hasLoadedGameMap)
        {
            ProTip nextTip = ProTip.Welcome;
            if (PlayerPrefs.HasKey("LastProTipIndex"))
            {
                nextTip = TutorialManager.NextProTip((ProTip)PlayerPrefs.GetInt("LastProTipIndex"));
            }

            Menu.Instance.notificationPanel.PlayOrQueueNotification(nextTip, NotificationPresentationMode.FirstLaunchPopup);
        }
        hasLoadedGameMap = true;

        if (DebugCommands.customGrass)
        {
            BlockManager.Instance.LoadDefaultGrass();
        }

        // Only a PlatformSteam instance downloads info for the associated file ids.
        if (Platform.Instance is PlatformSteam steam)
        {
            foreach (var id in associatedFileIds)
            {
                steam.DownloadFileInfo(id);
            }
        }
    }

    /// <summary>
    /// Fixed table for levels 1 to 10, where level 3 gives 120; any other level, including 0 or 11,
    /// returns 1.
    /// </summary>
    public static int ExpForTownLevel(int level)
    {
        switch (level)
        {
            case 1:
                return 20;
            case 2:
                return 50;
            case 3: 
                return 120;
            case 4:
                return 200;
            case 5:
                return 400;
            case 6:
                return 1000;
            case 7:
                return 2500;
            case 8:
                return 5000;
            case 9:
                return 10000;
            case 10:
                return 25000;
            default:
                return 1;
        }
    }

    /// <summary>
    /// Returns true when any recipe input is paused; it exits early when nothing is paused.
    /// </summary>
    public bool HasPausedResourcesForRecipe(RecipeInstance recipeInstance)
    {
        if (!isAnyItemPaused)
        {
            return false;
        }
        foreach (var k in recipeInstance.inputs)
        {
            if (pausedItemList.Contains(k.itemType))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Example: an omni-upgrade knowledge level of 2 gives 3 times Data.OmnistoneUpgradeBonus.
    /// </summary>
    public float BonusPerOmnistoneLevel()
    {
        return Data.OmnistoneUpgradeBonus * (1 + Research.LevelOfKnowledge(ItemType.KnowledgeOmniUpgradePower));
    }

    /// <summary>
    /// Unpausing removes the item, recomputes the flag and rescans buildings in the
    /// SharedInputPaused state; pausing only adds the item and sets the flag, without a scan.
    /// </summary>
    public void ToggleItemConsumptionPause(ItemType itemType)
    {
        if (pausedItemList.Contains(itemType))
        {
            pausedItemList.Remove(itemType);
            isAnyItemPaused = pausedItemList.Count > 0;
            BuildingManager.ScanAllBuildingsForState(ProductionState.SharedInputPaused);
            return;
        }

        pausedItemList.Add(itemType);
        isAnyItemPaused = true;
    }

    /// <summary>
    /// True when the game is not InGame and no map is loading; for example, in the map editor
    /// during the create screen it is true, and during a load it is false.
    /// </summary>
    public static bool ForceDummyResources()
    {
        return (instance.gameState != GameState.InGame && 
            !(loadState == LoadState.LoadingMap));
    }

    /// <summary>
    /// Only currency inputs are checked, and against _playerInventory; physical inputs are not
    /// considered here. Creative mode always passes.
    /// </summary>
    public bool HasSharedResourcesForRecipe(RecipeInstance recipeInstance)
    {
        if (Instance.creativeMode)
        {
            return true;
        }

        foreach (ItemCount requiredItem in recipeInstance.inputs)
        {
            if (!Item.IsCurrency(requiredItem.itemType))
                continue;
            
            if (!HasSharedResource(requiredItem.itemType, requiredItem.count))
                return false;
        }
        return true;
    }

    public bool HasSharedResource(ItemType currencyType, int costAmount)
    {
        return instance._playerInventory.Count(currencyType) >= costAmount;
    }

    /// <summary>
    /// Because of the Conditional attribute, calls to these methods and the evaluation of their
    /// arguments are removed unless LOG_GAME_MANAGER is defined.
    /// </summary>
    [System.Diagnostics.Conditional("LOG_GAME_MANAGER")]
    public void Log(string s)
    {

    }

    [System.Diagnostics.Conditional("LOG_GAME_MANAGER")]
    public void Log(string s, bool print)
    {
        if (print)
        {
            Debug.Log("DEVLOG:" + s);
        }
    }

    /// <summary>
    /// Switching the mode redraws all terrain containers in full display.
    /// </summary>
    public void SetWorldEditingMode(bool mode)
    {
        worldEditingMode = mode;
        TerrainManager.Instance.AssignAllContainerStates(TerrainDisplayType.Full);
    }

    /// <summary>
    /// Rule-set files reapply all rule sets; every successful load then refreshes every rule effect
    /// and closes the modal message. Failures are only logged.
    /// </summary>
    public void OnLoadResultMiscFile(LoadResult result)
    {
        if (result.status == LoadResultStatus.OK)
        {
            if (result.fileType == FileType.RuleSet)
            {
                ApplyAllRuleSets();
            }
            RefreshRuleEffects(true, CreateGameProperty.None);
            Menu.Instance.modalMessagePanel.ShowConfirmMessage();
            Menu.Instance.modalMessagePanel.Hide();
        }
        else
        {
            Debug.LogError("Error loading: " + result.status);
        }
    }

    /// <summary>
    /// On success it keeps the autosave name or takes the display name, and resolves
    /// PlatformStorage to the platform's own source. Workshop files get no current name. It stores
    /// the name and type for LoadDefault, reapplies rule sets and finishes through
    /// OnGameObjectsLoaded. A missing file shows a message; other errors clear the map, open the
    /// persistent data folder and show an error.
    /// </summary>
    public void OnLoadResultSaveFile(LoadResult result)
    {
        if (result.status == LoadResultStatus.OK)
        {
            if (!Instance.isRestoredFromAutosave)
            {
                currentFileName = result.displayName;
            }

            FileSource usedSource;
            if (result.fileSource == FileSource.PlatformStorage)
            {
                usedSource = Platform.Instance.GetFileSource();
            }
            else
            {
                usedSource = result.fileSource;
            }

            if (result.fileSource == FileSource.WorkshopSubscribed || result.fileSource == FileSource.UserCreatedWorkshopFiles)
            {
                Instance.currentFileName = null;
            }

            currentFileSource = usedSource;
            currentFileType = result.fileType;

            PlayerPrefs.SetString("LastSavedGame", currentFileName);
            PlayerPrefs.SetString("LastSavedFileType", result.fileType.ToString());

            ApplyAllRuleSets();
            OnGameObjectsLoaded();
        }
        else
        {
            if (result.status == LoadResultStatus.NoSaveFileFound)
            {
                Menu.Instance.modalMessagePanel.ShowOKMessage("No save file found", MenuFunction.Load);
            }
            else
            {
                BlockManager.Instance.ClearTerrainGeneratorProperties();
                ClearMap();
                Application.OpenURL(Application.persistentDataPath);
                Menu.Instance.modalMessagePanel.ShowOKMessage("Error loading game - please send output_log to developer", MenuFunction.Load);
            }
        }
    }

    /// <summary>
    /// Population metadata is always recalculated. House consumers are reconfigured for a full
    /// refresh or a satisfaction-category change, and rail carts reapply gravity for a full refresh
    /// or a minecart-gravity change.
    /// </summary>
    public void RefreshRuleEffects(bool refreshAll, CreateGameProperty affectedCategory)
    {
        CalcPopulationMetadata();
        if (null != Menu.Instance.houseHappinessPanel)
        {
            Menu.Instance.houseHappinessPanel.isStale = true;    
        }

        if (refreshAll || affectedCategory == CreateGameProperty.ObjectPropertySatisfactionCategory)
        {
            foreach (var h in BuildingManager.Houses())
            {
                if (h is House eh && null != eh.itemConsumer)
                {
                    eh.itemConsumer.ConfigureHouse();
                }
            }
        }

        // Reconfigure minecarts to use new gravity
        if (refreshAll || affectedCategory == CreateGameProperty.MinecartsUseGravity)
        {
            foreach (var c in AgentManager.Instance.railCarts)
            {
                c.ApplyGravityRule();
            }
        }
    }
}
