/*
 * Drives the new-game setup screen: a nested category menu whose switches build list entries,
 * react to selections and feed the chosen scenario, biomes, map size, resource settings, start
 * conditions and rule set into the game manager and terrain generator. Most setting changes only
 * raise flags, and Update polls isMapReadyForRegeneration each frame to run the GradualRegen
 * coroutine. That coroutine rebuilds the heightmap only when isTerrainHeightmapStale is set;
 * otherwise it just re-renders and re-places resources. File loads go through the shared file menu
 * and come back through OnLoadResult, and OnCreatePressed commits the settings and starts the
 * game.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Entries are keyed by CreateGameProperty: category rows carry one in loadedObject, and
/// selectedProperty tells OnSelectedItem which setting a pressed list entry belongs to.
/// </summary>
public class CreateGameMenu : NestedMenu
{
    /// <summary>
    /// Biome passed first to the terrain builder and shown on the Biome row; a non-null empty biome
    /// here turns temple spawning off in ApplyBuiltInScenario.
    /// </summary>
    Biome primaryBiome;
    /// <summary>
    /// Created in ShowInitial and afterwards only cleared and refilled, so list highlights and the
    /// terrain builder always work on the same list instance.
    /// </summary>
    List<Biome> availableBiomes;
    /// <summary>
    /// Chooses the chunk radius for terrain building and for the StartingTerritory grid; Infinite
    /// hides that grid entirely.
    /// </summary>
    MapSizeType currentMapSize;
    /// <summary>
    /// Each assignment in this class takes a GetCopy() of a preset, so sliders and randomizing
    /// change this copy and not the entries in Data.Instance.resourceConfigurations.
    /// </summary>
    public ResourceConfig currentResourceConfig;

    // CreateGameProperty checkboxes
    bool autoPositionBase;
    /// <summary>
    /// Unlike the other checkbox settings, this one is not read from or written to PlayerPrefs, so
    /// it lives only in memory.
    /// </summary>
    bool flattenOrigin;
    bool increaseResourcesNearBase;
    bool increaseCottonNearBase;
    bool decreaseDistantCrops;
    /// <summary>
    /// Set only by ApplyBuiltInScenario from the primary biome, and copied to BlockManager by
    /// ApplyTerrainGeneratorParameters.
    /// </summary>
    SpawnTempleSetting spawnTempleSetting;
    
    // Regen 
    bool isTerrainHeightmapStale;
    /// <summary>
    /// Request flag polled by Update; isTerrainHeightmapStale decides whether that request rebuilds
    /// terrain from the seed or only redraws it and re-places resources. Both regeneration paths
    /// clear this flag when they finish.
    /// </summary>
    bool isMapReadyForRegeneration;
    /// <summary>
    /// True while a regeneration runs; Update uses it to stop a running GradualRegen before
    /// starting another, so the newest settings win instead of queuing.
    /// </summary>
    bool isRegenerating;


    // UI Configurations
    public GameObject editBiomeButton;
    public GameObject resourceSliderPrefab;
    public GameObject dropDownPrefab;
    bool flagRestartRegen;

    // StartingMap
    StartingMapType startingMapType;
    /// <summary>
    /// Display name of the chosen preset map. Null means none chosen yet, which makes the Preset
    /// row open the file browser and label its button Load... instead of the name.
    /// </summary>
    string specifiedStartingMap;
    /// <summary>
    /// Kept so the Preset row can reload the same file without reopening the browser.
    /// </summary>
    FileMetadata specifiedStartingMapFile;

    // Reference to a properly localized scenario
    // Does not have to actually exist for vanilla game
    Scenario currentScenario;

    /// <summary>
    /// Text-backed properties created once in Show; their change callbacks parse the text into game
    /// manager values.
    /// </summary>
    PropertyItem<string> randomSeedString;
    PropertyItem<string> baseLevelString;
    /// <summary>
    /// Default row of the StartingTerritory list, kept so coordinate toggles can switch its
    /// highlight on and off.
    /// </summary>
    ListButton defaultCoordsItem;
    /// <summary>
    /// Dropdown at the top of the Resources list. It is reset to null at the start of every list
    /// rebuild, so it only refers to a live element while Resources is shown.
    /// </summary>
    ListButton defaultResourceConfigItem;
    ListButton builtInScenarioItem;
    /// <summary>
    /// The Random and Preset rows of the StartingMap list, kept so choosing one can unhighlight the
    /// other.
    /// </summary>
    EmbeddedButton randomMapItem;
    EmbeddedButton loadMapItem;
    EmbeddedButton scenariosItemBuiltIn;
    EmbeddedButton scenariosItemCustom;
    EmbeddedButton customStartStateButton;
    Coroutine activeMapGenRoutine;

    /// <summary>
    /// Starts the coroutine by name so that StopCoroutine with the same string can cancel it;
    /// Unity's string StopCoroutine only stops routines started through the string overload. A
    /// request arriving mid-run therefore restarts generation with the newest settings.
    /// </summary>
    protected void Update()
    {
        // If flag set, regerate terrain
        if(isMapReadyForRegeneration)
        {
            if(isRegenerating)
            {
                StopCoroutine("GradualRegen");
            }
            // Cleared before starting, so the next frame does not restart the routine again.
            isMapReadyForRegeneration = false;
            activeMapGenRoutine = StartCoroutine("GradualRegen");
        }
    }

    /// <summary>
    /// Creates the two text properties on first show only, so the values survive hiding and
    /// reshowing the menu; the seed text starts from the game manager's current seed.
    /// </summary>
    public override void Show()
    {
        if (randomSeedString == null)
        {
            randomSeedString = new PropertyItem<string>(OnRandomPropertyChanged);
            randomSeedString.InitializeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.specifiedRandomSeed));
        }

        if (baseLevelString == null)
        {
            baseLevelString = new PropertyItem<string>(OnBaseLevelChanged);           
        }
        base.Show();
    }

    /// <summary>
    /// Each key is a parent category and its list is the child rows shown under it; None is the
    /// root page. StartingMap has no child rows because ShowListItemsForCategory builds its Random
    /// and Preset rows itself, and StartingMapRandom and StartStateCustom are reached through Edit
    /// buttons via PushRootCategory.
    /// </summary>
    protected override void LoadPropertyDictionary()
    {
        base.LoadPropertyDictionary();

        propertyDictionary[CreateGameProperty.None] = new List<CreateGameProperty>
        {
            CreateGameProperty.Scenario,
            CreateGameProperty.StartingMap,
            CreateGameProperty.RuleSet,
            CreateGameProperty.StartState,
        };

        propertyDictionary[CreateGameProperty.StartingMap] = new List<CreateGameProperty>
        {
        };

        propertyDictionary[CreateGameProperty.StartingMapRandom] = new List<CreateGameProperty>
        {
            CreateGameProperty.Biome,
            CreateGameProperty.AvailableBiomes,
            CreateGameProperty.MapSize,
            CreateGameProperty.Resources,

            CreateGameProperty.FlattenOrigin,
            CreateGameProperty.AutoBase,
            
            CreateGameProperty.RandomSeed,
        };

        propertyDictionary[CreateGameProperty.StartStateCustom] = new List<CreateGameProperty>
        {
            CreateGameProperty.CompletedResearch,
            CreateGameProperty.StartingResources,
            CreateGameProperty.StartingTerritory,
            CreateGameProperty.BaseLevel,
        };
    }

    /// <summary>
    /// Fired when the seed field is edited; pushes the text into the property, whose callback
    /// OnRandomPropertyChanged does the parsing.
    /// </summary>
    void ParseRandomSeedFromInputField(InteractiveMenuElement sender)
    {
        var te = sender as TextElement;
        if (te != null)
        {
            randomSeedString.ChangeValue(te.inputField.text);
        }
    }

    /// <summary>
    /// Same pattern as the seed field: the text goes into the property, and OnBaseLevelChanged
    /// parses it.
    /// </summary>
    void ParseBaseLevelFromInputField(InteractiveMenuElement sender)
    {
        var te = sender as TextElement;
        if (te != null)
        {
            baseLevelString.ChangeValue(te.inputField.text);
        }
    }

    /// <summary>
    /// Turns the one-based level the player types into the zero-based stored level and clamps it to
    /// 0–9: typing 3 stores 2, typing 15 stores 9 (shown again as 10), typing 0 or a negative
    /// stores 0.
    /// </summary>
    void OnBaseLevelChanged()
    {
        var enteredLevel = 0;
        if(int.TryParse(baseLevelString.value, out enteredLevel))
        {
            // Base level string begins at 1, in data is 0
            MenuPanel.gm.startConditions.baseLevel = Mathf.Clamp(enteredLevel - 1, 0, 9);
        }
        else
        {
            // Unparsable text stores level 0 and rewrites the field to "0".
            MenuPanel.gm.startConditions.baseLevel = 0;
            baseLevelString.ChangeValue("0");            
        }
        // Allow starting baselevel >1 in scenario
        MenuPanel.gm.startConditions.SetAsCustom();
    }

    /// <summary>
    /// int.TryParse writes straight into the game manager's seed field and sets it to 0 on failure;
    /// the field text is then reset to "0" and no regeneration is requested. Only a valid number
    /// reloads the categories and requests a full rebuild.
    /// </summary>
    void OnRandomPropertyChanged()
    {
        if (!int.TryParse(randomSeedString.value, out MenuPanel.gm.specifiedRandomSeed))
        {
            MenuPanel.gm.specifiedRandomSeed = 0;
            randomSeedString.ChangeValue("0");
        }
        else
        {
            OnRandomSeedChanged();
        }        
    }

    /// <summary>
    /// Both flags are needed: the stale flag forces new terrain from the seed rather than a redraw,
    /// and the ready flag lets Update start that rebuild on the next frame.
    /// </summary>
    void OnRandomSeedChanged()
    {
        ReloadAllCategories();        
        isTerrainHeightmapStale = true;
        isMapReadyForRegeneration = true;
    }

    /// <summary>
    /// Entry point that resets the menu to the first built-in scenario and builds the first preview
    /// synchronously before showing. A seed of 0 counts as unset and is replaced with a random one.
    /// PlayerPrefs defaults: auto-positioning, cotton and distant-crop options default to on,
    /// increased resources near the base to off.
    /// </summary>
    public void ShowInitial()
    {
        if(availableBiomes == null)
        {
            availableBiomes = new List<Biome>();
        }

        if(GameManager.Instance.specifiedRandomSeed == 0)
        {
            GameManager.Instance.specifiedRandomSeed = GameManager.Instance.rng.Next(0, int.MaxValue);
        }

        // Applying the scenario sets isMapReadyForRegeneration, but OnRegeneratePressed below
        // clears that flag when it finishes, so Update does not build the same map a second time.
        ApplyBuiltInScenario(Data.Instance.scenarios[0]);
        TerrainManager.terrainSize = Data.DefaultChunkSize;

        // Load prefs
        autoPositionBase = PlayerPrefs.GetInt("autoPositionBase", 1) == 1;
        increaseResourcesNearBase = PlayerPrefs.GetInt("increaseResourcesNearBase") == 1;

        decreaseDistantCrops = PlayerPrefs.GetInt("decreaseDistantCrops", 1) == 1;
        increaseCottonNearBase = PlayerPrefs.GetInt("increaseCottonNearBase", 1) == 1;

        // Forces a random map even if a preset was chosen on an earlier visit, and forgets the
        // preset's name.
        startingMapType = StartingMapType.Random;
        specifiedStartingMap = null;

        // Marked stale so OnRegeneratePressed builds terrain for the new scenario instead of
        // redrawing the old terrain.
        isTerrainHeightmapStale = true;
        OnRegeneratePressed();

        Show();
    }

    /// <summary>
    /// Rebuilds the whole preview after the biome editor, which had the map rebuilt from one biome
    /// (see OnMapEditPressed).
    /// </summary>
    public void ReturnFromBiomeEditing()
    {
        isTerrainHeightmapStale = true;
        OnRegeneratePressed();
        Show();
    }

    /// <summary>
    /// Copies a scenario's biomes, start conditions, rule set, resource preset and size limit into
    /// this menu and the game manager, resets the starting map to Random and requests a full
    /// terrain rebuild. Start conditions come from the scenario's explicit data when it has any,
    /// otherwise from its named preset.
    /// </summary>
    void ApplyBuiltInScenario(Scenario s)
    {
        currentScenario = s;
        primaryBiome = s.primaryBiome;
        if(s.startConditions != null)
        {
            MenuPanel.gm.startConditions.LoadFromData(s.startConditions);
        } else
        {
            MenuPanel.gm.startConditions.LoadPreset(s.startState);
        }
        MenuPanel.gm.ruleSet.LoadFromData(s.ruleSet);

        // Copied so later slider edits do not change the scenario's own resource configuration.
        currentResourceConfig = s.resourceConfig.GetCopy();
        currentMapSize = s.sizeLimit;
        availableBiomes.Clear();
        availableBiomes.AddRange(s.availableBiomes);
        isTerrainHeightmapStale = true;
        isMapReadyForRegeneration = true;
        startingMapType = StartingMapType.Random;

        // categoryItems is null on the first call from ShowInitial, before the category list
        // exists; later calls refresh the rows whose values just changed.
        if(categoryItems != null)
        {
            RefreshCategoryDisplay(CreateGameProperty.StartState);
            RefreshCategoryDisplay(CreateGameProperty.StartingMap);
            RefreshCategoryDisplay(CreateGameProperty.RuleSet);

        }



        // A null primary biome leaves temples on; only a non-null empty biome turns them off.
        if(primaryBiome != null && primaryBiome.isEmpty)
        {
            spawnTempleSetting = SpawnTempleSetting.Off;
        }
        else
        {
            spawnTempleSetting = SpawnTempleSetting.On;
        }
        MenuPanel.gm.ApplyAllRuleSets();
    }

    /* Continued from base implementation */

    protected override void ConfigureCategoryItem(CreateGameCategoryItem categoryItem)
    {
        // Fills a category row's label and its value text from current state; rows that open a
        // sub-list show >>> instead of a value.
        CreateGameProperty c = (CreateGameProperty)categoryItem.loadedObject;

        categoryItem.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(c);

        switch (c)
        {
            case CreateGameProperty.AutoBase:
                categoryItem.valueLabel.text = TextDisplay.LabelForBoolActiveState(autoPositionBase);
                break;
            case CreateGameProperty.IncreaseResourcesNearBase:
                categoryItem.valueLabel.text = TextDisplay.LabelForBoolActiveState(increaseResourcesNearBase);
                break;
            case CreateGameProperty.IncreaseCottonNearBase:
                categoryItem.valueLabel.text = TextDisplay.LabelForBoolActiveState(increaseCottonNearBase);
                break;
            case CreateGameProperty.DecreaseDistantCrops:
                categoryItem.valueLabel.text = TextDisplay.LabelForBoolActiveState(decreaseDistantCrops);
                break;
            case CreateGameProperty.FlattenOrigin:
                categoryItem.valueLabel.text = TextDisplay.LabelForBoolActiveState(flattenOrigin);
                break;
            case CreateGameProperty.RandomSeed:
                categoryItem.valueLabel.text = TextDisplay.LocalizedNumber(MenuPanel.gm.specifiedRandomSeed);
                break;
            case CreateGameProperty.Biome:
                categoryItem.valueLabel.text = TextDisplay.LabelForBiome(primaryBiome);
                break;
            case CreateGameProperty.AvailableBiomes:
                categoryItem.valueLabel.text = ">>>";
                break;
            case CreateGameProperty.Resources:
                categoryItem.valueLabel.text = TextDisplay.Text(currentResourceConfig.localizationKey);
                break;
            case CreateGameProperty.StartState:
                categoryItem.valueLabel.text = TextDisplay.Text(MenuPanel.gm.startConditions.localizationKey);
                break;
            case CreateGameProperty.RuleSet:
                categoryItem.valueLabel.text = TextDisplay.Text(MenuPanel.gm.ruleSet.localizationKey);
                break;
            case CreateGameProperty.MapSize:
                categoryItem.valueLabel.text = TextDisplay.GetLabel(currentMapSize);
                break;
            case CreateGameProperty.Scenario:
                categoryItem.valueLabel.text = TextDisplay.Text(currentScenario.localizationKey);
                break;
            case CreateGameProperty.StartingMap:
                // Scenario-loaded maps show Custom, preset files show their display name, and
                // anything else shows Random.
                if(startingMapType == StartingMapType.FromScenario)
                {
                    categoryItem.valueLabel.text = TextDisplay.Text("Custom");
                } else if(startingMapType == StartingMapType.FromSpecifiedFile)
                {
                    categoryItem.valueLabel.text = specifiedStartingMap;
                } else
                {
                    categoryItem.valueLabel.text = TextDisplay.Text("Random");
                }              
                break;
            case CreateGameProperty.CompletedResearch:
                // Shows None only when no research is preset; any preset research shows >>>.
                if(MenuPanel.gm.startConditions.startingResearch.items.Count == 0)
                {
                    categoryItem.valueLabel.text = TextDisplay.Text("None");
                } else
                {
                    categoryItem.valueLabel.text = ">>>";
                }
                break;
            case CreateGameProperty.StartingResources:
                categoryItem.valueLabel.text = ">>>";
                break;
            case CreateGameProperty.StartingTerritory:
                // A null or empty coordinate list means the default starting territory.
                if (MenuPanel.gm.startConditions.purchasedCoords == null || MenuPanel.gm.startConditions.purchasedCoords.Count == 0)
                {
                    categoryItem.valueLabel.text = TextDisplay.Text("Default");
                }
                else
                {
                    categoryItem.valueLabel.text = ">>>";
                }
                break;
            case CreateGameProperty.BaseLevel:
                // The stored level is zero-based; the +1 matches what the player types in
                // OnBaseLevelChanged.
                categoryItem.valueLabel.text = TextDisplay.LocalizedNumber(MenuPanel.gm.startConditions.baseLevel + 1);
                break;
        }        
    }

    /// <summary>
    /// All three loaders share BackFromLoadMenu for cancel and OnSelectedFileToLoad for a pick,
    /// which branches on the file's type.
    /// </summary>
    void OnLoadRuleSetPressed( InteractiveMenuElement sender)
    {
        Menu.Instance.fileMenu.ShowLoad(FileType.RuleSet, BackFromLoadMenu, OnSelectedFileToLoad);
    }

    void OnLoadCustomScenarioPressed(InteractiveMenuElement sender)
    {
        Menu.Instance.fileMenu.ShowLoad(FileType.Scenario, BackFromLoadMenu, OnSelectedFileToLoad);
    }

    void ShowStartingMapLoad()
    {
        Menu.Instance.fileMenu.ShowLoad(FileType.StartingMap, BackFromLoadMenu, OnSelectedFileToLoad);
    }


    /// <summary>
    /// Does nothing when the preset map is already in use. Otherwise it opens the file browser if
    /// no preset was ever chosen, or reloads the remembered file.
    /// </summary>
    void OnUseSpecifiedMapItemPressed(InteractiveMenuElement sender)
    {
        if(startingMapType != StartingMapType.FromSpecifiedFile)
        {
            if (specifiedStartingMap == null)
            {
                ShowStartingMapLoad();
            }
            else
            {
                OnSelectedFileToLoad(specifiedStartingMapFile);
            }
        }
    }

    /// <summary>
    /// The embedded button always opens the browser, so the player can replace a previously chosen
    /// preset.
    /// </summary>
    void OnSelectSpecificMapPressed(InteractiveMenuElement sender)
    {
        ShowStartingMapLoad();
    }

    /// <summary>
    /// Switching back to random rebuilds the preview synchronously from the seed and current
    /// settings, then moves the highlight from Preset to Random.
    /// </summary>
    void OnRandomMapItemPressed(InteractiveMenuElement sender)
    {
        if(startingMapType != StartingMapType.Random)
        {
            startingMapType = StartingMapType.Random;
            isTerrainHeightmapStale = true;
            OnRegeneratePressed();
            randomMapItem.SetSelectionState(true);
            loadMapItem.SetSelectionState(false);
        }
    }

    /// <summary>
    /// Starting maps and scenarios set loadState to LoadingMap and reset the menu display before
    /// loading; rule sets only show the loading message. Every branch reports to OnLoadResult, and
    /// any other file type is ignored.
    /// </summary>
    void OnSelectedFileToLoad(FileMetadata file)
    {
        if (file.fileType == FileType.StartingMap)
        {
            specifiedStartingMapFile = file;
            GameManager.loadState = LoadState.LoadingMap;
            Menu.Instance.ResetToDefaultDisplayState();
            Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
            FileManager.ClearAndLoadCurrent(file, OnLoadResult, LoadFlags.StartingMapInitial);
        }
        else if (file.fileType == FileType.RuleSet)
        {
            Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));
            FileManager.ClearAndLoadCurrent(file, OnLoadResult, LoadFlags.Full);
        }
        else if (file.fileType == FileType.Scenario)
        {
            GameManager.loadState = LoadState.LoadingMap;
            Menu.Instance.ResetToDefaultDisplayState();
            Menu.Instance.modalMessagePanel.ShowMessage(TextDisplay.Ellipsis("Loading"));

            LoadFlags flags = new LoadFlags(LoadMethod.ScenarioInitial);

            FileManager.ClearAndLoadCurrent(file, OnLoadResult, flags);
        }
    }


    /// <summary>
    /// On failure the status text is shown with an OK button. On success, a scenario rebuilds start
    /// conditions from the loaded game state, a starting map records its name and type, and a rule
    /// set gets id -2, the id the Preset rule-set row checks for its highlight.
    /// </summary>
    public void OnLoadResult(LoadResult result)
    {
        if (result.status != LoadResult.Status.success)
        {
            Menu.Instance.modalMessagePanel.ShowOKMessage(TextDisplay.LabelForLoadResult(result.status), DismissBackToLoadMenu);
        }
        else if (result.fileType == FileType.Scenario)
        {
            // The new Scenario carries only the file's display name, which the Scenario row shows
            // through localizationKey.
            currentScenario = new Scenario();
            currentScenario.localizationKey = result.displayName;
            specifiedStartingMap = null;
            startingMapType = StartingMapType.FromScenario;
            RefreshCategoryDisplay(CreateGameProperty.StartingMap);

            // Start conditions are rebuilt from the loaded state: player inventory plus the
            // displayed base's slot inventory if there is a base, completed research, base level
            // and purchased chunks.
            MenuPanel.gm.startConditions.Reset();
            MenuPanel.gm.startConditions.startingResources.AddList(MenuPanel.gm._playerInventory);
            if (null != MenuPanel.gm.baseToDisplay)
            {
                MenuPanel.gm.startConditions.startingResources.AddList(MenuPanel.gm.baseToDisplay.slotInventory.itemList);
            }
            MenuPanel.gm.startConditions.startingResearch.AddList(MenuPanel.gm.researchCompleted);

            // Baselevel
            MenuPanel.gm.startConditions.baseLevel = MenuPanel.gm.baseLevel;

            // Purchased Chunks
            MenuPanel.gm.startConditions.purchasedCoords.AddRange(TerrainManager.Instance.purchasedCoords);
            // If exactly four chunks are owned and each one is an initially purchased chunk, the
            // list is cleared so the territory shows as Default rather than as a custom set of
            // those same chunks.
            if(MenuPanel.gm.startConditions.purchasedCoords.Count == 4)
            {
                bool purchasedChunksForStarting = true;
                foreach(Coord coord in MenuPanel.gm.startConditions.purchasedCoords)
                {
                    if(!TerrainManager.Instance.IsInitiallyPurchased(coord))
                    {
                        purchasedChunksForStarting = false;
                        break;
                    }
                }
                if(purchasedChunksForStarting)
                {
                    MenuPanel.gm.startConditions.purchasedCoords.Clear();
                }
            }
            RefreshCategoryDisplay(CreateGameProperty.StartState);
            RefreshCategoryDisplay(CreateGameProperty.RuleSet);

            // The scenario load changes the map, so the generator flags are pushed to BlockManager
            // again from this menu's checkbox settings.
            ApplyTerrainGeneratorParameters();
        } else if(result.fileType == FileType.StartingMap)
        {
            specifiedStartingMap = result.displayName;
            startingMapType = StartingMapType.FromSpecifiedFile;
        } else if (result.fileType == FileType.RuleSet)
        {
            // Marks the current rule set as loaded from a file, so the Preset row is highlighted
            // in the RuleSet list.
            MenuPanel.gm.ruleSet.id = -2;
        }

        // Reached after every branch, the failure branch included, so the file menu is hidden and
        // this menu shown each time.
        BackFromLoadMenu();
    }

    /// <summary>
    /// OK handler for the failure message; it hides the file menu and reshows this menu.
    /// </summary>
    void DismissBackToLoadMenu(InteractiveMenuElement sender)
    {
        BackFromLoadMenu();
    }

    void BackFromLoadMenu()
    {
        Menu.Instance.fileMenu.Hide();
        Show();
    }

    /// <summary>
    /// Opens the random-map settings page (biomes, size, resources, flattening, base placement,
    /// seed) as a new root category.
    /// </summary>
    void OnRandomMapEditPressed(InteractiveMenuElement sender)
    {
        PushRootCategory(CreateGameProperty.StartingMapRandom);
    }

    public void OnCloseButtonPressed()
    {
        Menu.Instance.basicMenu.ShowMenu(MenuFunction.CreateGameTopLevel);
    }

    /// <summary>
    /// Builds the list entries for a category. Most entries carry their option object in
    /// loadedObject, which OnSelectedItem reads back; text inputs and embedded buttons wire their
    /// own callbacks instead. ResetBounds runs once after every case.
    /// </summary>
    protected override void ShowListItemsForCategory(CreateGameProperty type)
    {
        if(listItems == null)
        {
            listItems = new List<InteractiveMenuElement>();
        }

        // Reset on each rebuild so the resource-config code only sees the dropdown while the
        // Resources list is shown.
        defaultResourceConfigItem = null;

        switch (type)
        {
            case CreateGameProperty.MapSize:
                AddItem(MapSizeType.Small);
                AddItem(MapSizeType.Medium);
                AddItem(MapSizeType.Large);
                AddItem(MapSizeType.Infinite);
                SelectItemWithObject(currentMapSize);
                break;
            case CreateGameProperty.Biome:
                foreach (Biome biome in Data.Instance.biomeTemplateCache)
                {
                    AddBiome(biome);
                }
                SelectItemWithObject(primaryBiome);
                break;
            case CreateGameProperty.AvailableBiomes:
                // The None and All strings act as bulk actions in OnSelectedItem;
                // SelectAvailableBiomes only highlights Biome rows.
                AddItem("None");
                AddItem("All");
                foreach (Biome biome in Data.Instance.biomeTemplateCache)
                {
                    AddBiome(biome);
                }
                SelectAvailableBiomes();
                break;
            case CreateGameProperty.StartingMap:
              
                randomMapItem = GetMenuElement<EmbeddedButton>(Menu.Instance.embeddedButtonPrefab, listItemGrid.transform);
                randomMapItem.buttonText.text = TextDisplay.Text("Random");
                randomMapItem.onSelectedDelegate += OnRandomMapItemPressed;
                randomMapItem.embeddedButtonElement.onSelectedDelegate += OnRandomMapEditPressed;
                randomMapItem.embeddedButtonElement.buttonText.text = TextDisplay.Ellipsis("Edit");

                // The Random row is highlighted only while the map type is Random; the Preset row
                // below only for a specified file, so a scenario-loaded map highlights neither.
                randomMapItem.SetSelectionState(startingMapType == StartingMapType.Random);

                loadMapItem = GetMenuElement<EmbeddedButton>(Menu.Instance.embeddedButtonPrefab, listItemGrid.transform);
                loadMapItem.buttonText.text = TextDisplay.Text("Preset");
                loadMapItem.onSelectedDelegate += OnUseSpecifiedMapItemPressed;
                loadMapItem.embeddedButtonElement.onSelectedDelegate += OnSelectSpecificMapPressed;

                if(specifiedStartingMap == null)
                {
                    loadMapItem.embeddedButtonElement.buttonText.text = TextDisplay.LabelForMenuFunction(MenuFunction.Load) + "...";
                }
                else
                {
                    loadMapItem.embeddedButtonElement.buttonText.text = specifiedStartingMap;
                }
                loadMapItem.SetSelectionState(startingMapType == StartingMapType.FromSpecifiedFile);
                break;
            case CreateGameProperty.Resources:
                defaultResourceConfigItem = AddDropDown();
                defaultResourceConfigItem.buttonText.text = TextDisplay.Text(currentResourceConfig.localizationKey);
                defaultResourceConfigItem.onSelectedDelegate += ShowResourceConfigOptions;

                AddSpacer(TextDisplay.Text("ResourceSpread") + "  /  " + TextDisplay.Text("ResourceCapacity"));
                // Water gets no slider, so its settings only change through presets or
                // randomizing.
                foreach (ItemType resourceType in Crafting.naturalResources)
                {
                    if(resourceType != ItemType.Water)
                    {
                        AddResourceConfigSlider(resourceType);
                    }
                }
                break;
            case CreateGameProperty.StartState:
                // One entry per preset start condition, highlighted when its id matches the
                // current one, then a Custom row whose Edit button opens StartStateCustom. Custom
                // is highlighted when the current start conditions' id is 5.
                foreach (var startCondition in Data.Instance.startConditions)
                {
                    AddItem(startCondition.Value).SetSelectionState(MenuPanel.gm.startConditions.id == startCondition.Value.id);
                }
                customStartStateButton = GetMenuElement<EmbeddedButton>(Menu.Instance.embeddedButtonPrefab, listItemGrid.transform);
                customStartStateButton.buttonText.text = TextDisplay.Text("Custom");
                // Only the embedded Edit button reacts; the row itself is not selectable.
                customStartStateButton.isClickable = false; 
                customStartStateButton.embeddedButtonElement.onSelectedDelegate += OnEditStartStatePressed;
                customStartStateButton.embeddedButtonElement.buttonText.text = TextDisplay.Ellipsis("Edit");
                customStartStateButton.SetSelectionState(MenuPanel.gm.startConditions.id == 5);
                break;
            // Preset rule sets, then Custom (id -1, opens the rule editor) and Preset (id -2,
            // loads a rule-set file).
            case CreateGameProperty.RuleSet:
                foreach (var ruleset in Data.Instance.ruleSets)
                {
                    AddItem(ruleset.Value).SetSelectionState(MenuPanel.gm.ruleSet.id == ruleset.Value.id);
                }
                EmbeddedButton customRulesetButton = GetMenuElement<EmbeddedButton>(Menu.Instance.embeddedButtonPrefab, listItemGrid.transform);
                customRulesetButton.buttonText.text = TextDisplay.Text("Custom");
                customRulesetButton.isClickable = false;
                customRulesetButton.embeddedButtonElement.onSelectedDelegate += OnEditRuleSetPressed;
                customRulesetButton.embeddedButtonElement.buttonText.text = TextDisplay.Ellipsis("Edit");
                customRulesetButton.SetSelectionState(MenuPanel.gm.ruleSet.id == -1);

                EmbeddedButton loadRulesetButton = GetMenuElement<EmbeddedButton>(Menu.Instance.embeddedButtonPrefab, listItemGrid.transform);
                loadRulesetButton.buttonText.text = TextDisplay.Text("Preset");
                loadRulesetButton.isClickable = false;
                loadRulesetButton.embeddedButtonElement.onSelectedDelegate += OnLoadRuleSetPressed;
                loadRulesetButton.embeddedButtonElement.buttonText.text = TextDisplay.LabelForMenuFunction(MenuFunction.Load) + "...";
                loadRulesetButton.SetSelectionState(MenuPanel.gm.ruleSet.id == -2);
                break;
            case CreateGameProperty.BaseLevel:
                {
                    // Reinitialized from stored data every time the list is built, so the field
                    // shows the clamped level rather than the raw text typed earlier.
                    baseLevelString.InitializeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.startConditions.baseLevel + 1));
                    TextElement textElement = AddTextInput(baseLevelString);
                    textElement.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.BaseLevel);
                    textElement.inputField.contentType = InputField.ContentType.IntegerNumber;
                    textElement.isClickable = false;
                    textElement.onEditedText += ParseBaseLevelFromInputField;
                }
                break;
            case CreateGameProperty.CompletedResearch:
                foreach (RecipeType key in Data.Instance.researchRecipes)
                {
                    if (Data.IsResearchEnabled(key))
                    {
                        // Both selecting the row and toggling its checkbox mark the start
                        // conditions as custom.
                        AddResearchItem(key).onSelectedDelegate += OnSelectedStartStateItem;
                    }
                }
                break;
            case CreateGameProperty.StartingResources:
                foreach (ItemType coin in Crafting.currencies)
                {
                    AddStartingResourceItem(coin);
                }
                foreach(ItemType i in Crafting.physicalItemTypes)
                {
                    AddStartingResourceItem(i);
                }
                break;
            case CreateGameProperty.StartingTerritory:
                {
                    // For finite maps, lists every chunk in a 2r by 2r square with x and z from -r
                    // to r-1: radius 2 gives 16 entries, from (-2,-2) to (1,1). Infinite maps only
                    // offer Default.
                    int chunkRadius = BlockManager.MaxChunkRadiusForMapSizeType(currentMapSize);
                    ListButton b = GetListItem();
                    defaultCoordsItem = b;
                    b.loadedObject = "Default";
                    b.buttonText.text = TextDisplay.Text("Default");

                    b.SetSelectionState(MenuPanel.gm.startConditions.purchasedCoords == null || MenuPanel.gm.startConditions.purchasedCoords.Count == 0);

                    if (currentMapSize != MapSizeType.Infinite)
                    {
                        for (int x = -chunkRadius; x < chunkRadius; x++)
                        {
                            for (int z = -chunkRadius; z < chunkRadius; z++)
                            {
                                Coord coord = new Coord(x, z);

                                ListButton button = AddCoord(coord);
                                button.SetSelectionState(MenuPanel.gm.startConditions.HasPurchasedChunk(coord));
                            }
                        }
                    }
                }
                break;
            case CreateGameProperty.AutoBase:
                // OnSelectedItem reads these choices back by comparing loadedObject with the
                // string On.
                AddItem("On");
                AddItem("Off");
                SelectItemWithObject(Preferences.StringValueForBool(autoPositionBase));
                break;
            case CreateGameProperty.IncreaseResourcesNearBase:
                AddItem("On");
                AddItem("Off");
                SelectItemWithObject(Preferences.StringValueForBool(increaseResourcesNearBase));
                break;
            case CreateGameProperty.IncreaseCottonNearBase:
                AddItem("On");
                AddItem("Off");
                SelectItemWithObject(Preferences.StringValueForBool(increaseCottonNearBase));
                break;
            case CreateGameProperty.DecreaseDistantCrops:
                AddItem("On");
                AddItem("Off");
                SelectItemWithObject(Preferences.StringValueForBool(decreaseDistantCrops));
                break;
            case CreateGameProperty.FlattenOrigin:
                AddItem("On");
                AddItem("Off");
                SelectItemWithObject(Preferences.StringValueForBool(flattenOrigin));
                break;
            case CreateGameProperty.RandomSeed:
                {
                    // A text field for typing a seed, plus a Randomize button that draws a new
                    // one.
                    TextElement seedTextElement = AddTextInput(randomSeedString);
                    seedTextElement.buttonText.text = TextDisplay.GetLabelForCreateGameProperty(CreateGameProperty.RandomSeed);
                    seedTextElement.inputField.contentType = InputField.ContentType.IntegerNumber;
                    seedTextElement.isClickable = false;
                    seedTextElement.onEditedText += ParseRandomSeedFromInputField;

                    LabelButton randomizeSeedItem = GetMenuElement<LabelButton>(Menu.Instance.listButtonPrefab, listItemGrid.transform);
                    listItems.Add(randomizeSeedItem);
                    randomizeSeedItem.onSelectedDelegate += OnRandomizeSeedPressed;
                    randomizeSeedItem.label.text = TextDisplay.Text("Randomize");
                }
                break;
            case CreateGameProperty.Scenario:

                // No scenario is highlighted; selecting one applies it at once. The Custom row's
                // Load... button opens the scenario file browser.
                foreach(Scenario scenario in Data.Instance.scenarios)
                {
                    AddScenario(scenario).SetSelectionState(false);

                }

                EmbeddedButton customScenarioButton = GetMenuElement<EmbeddedButton>(Menu.Instance.embeddedButtonPrefab, listItemGrid.transform);
                customScenarioButton.buttonText.text = TextDisplay.Text("Custom");
                customScenarioButton.isClickable = false;
                customScenarioButton.embeddedButtonElement.onSelectedDelegate += OnLoadCustomScenarioPressed;
                customScenarioButton.embeddedButtonElement.buttonText.text = TextDisplay.LabelForMenuFunction(MenuFunction.Load) + "...";
                break;
        }
        ResetBounds();
    }

    /// <summary>
    /// Opens a popup at the mouse listing the first five entries of
    /// Data.Instance.resourceConfigurations in fixed order, then two randomize options, the +
    /// variant using wider ranges. Only ListButton senders open it.
    /// </summary>
    void ShowResourceConfigOptions(InteractiveMenuElement pressedElement)
    {
        if (pressedElement is ListButton)
        {
            PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
            popupMenu.rootTransform.position = Input.mousePosition;

            LabelButton defaultConfig = popupMenu.AddLabelButton(TextDisplay.Text("ResourcesDefault"));
            defaultConfig.loadedObject = Data.Instance.resourceConfigurations[0];
            defaultConfig.onSelectedDelegate += OnResourceConfigSelected;

            LabelButton sparseConfig = popupMenu.AddLabelButton(TextDisplay.Text("ResourcesSparse"));
            sparseConfig.loadedObject = Data.Instance.resourceConfigurations[1];
            sparseConfig.onSelectedDelegate += OnResourceConfigSelected;

            LabelButton plentifulConfig = popupMenu.AddLabelButton(TextDisplay.Text("ResourcesPlentiful"));
            plentifulConfig.loadedObject = Data.Instance.resourceConfigurations[2];
            plentifulConfig.onSelectedDelegate += OnResourceConfigSelected;

            LabelButton concentratedConfig = popupMenu.AddLabelButton(TextDisplay.Text("ResourcesConcentrated"));
            concentratedConfig.loadedObject = Data.Instance.resourceConfigurations[3];
            concentratedConfig.onSelectedDelegate += OnResourceConfigSelected;

            LabelButton mineralsConfig = popupMenu.AddLabelButton(TextDisplay.Text("ResourcesMineralFocus"));
            mineralsConfig.loadedObject = Data.Instance.resourceConfigurations[4];
            mineralsConfig.onSelectedDelegate += OnResourceConfigSelected;

            LabelButton randomizeConfig = popupMenu.AddLabelButton(TextDisplay.Text("Randomize"));
            randomizeConfig.onSelectedDelegate += OnRandomizeResourceConfigSelected;

            LabelButton randomizeConfigPlus = popupMenu.AddLabelButton(TextDisplay.Text("Randomize") + "+");
            randomizeConfigPlus.onSelectedDelegate += OnRandomizePlusResourceConfigSelected;
        }
    }


    /// <summary>
    /// Takes a copy of the chosen preset, so later edits never change the preset itself.
    /// </summary>
    void OnResourceConfigSelected(InteractiveMenuElement element)
    {
        var item = element as LabelButton;
        if (item != null)
        {
            ResourceConfig resourceConfig = item.loadedObject as ResourceConfig;

            if (resourceConfig != null)
            {
                currentResourceConfig = resourceConfig.GetCopy();
                OnSelectedResourceConfig();
            }
        }
    }

    void OnRandomizePlusResourceConfigSelected(InteractiveMenuElement element)
    {
        RandomizeResourceConfig(true);
        OnSelectedResourceConfig();
    }

    void OnRandomizeResourceConfigSelected(InteractiveMenuElement element)
    {
        RandomizeResourceConfig(false);
        OnSelectedResourceConfig();
    }

    /// <summary>
    /// Rebuilds the sliders from the new values and requests a regeneration; the heightmap is not
    /// marked stale, so only resources are redistributed.
    /// </summary>
    void OnSelectedResourceConfig()
    {
        UpdateSlidersFromResourceConfig();
        isMapReadyForRegeneration = true;
    }

    public void OnEditRuleSetPressed(InteractiveMenuElement element)
    {
        Menu.Instance.editRulesMenu.ShowWithDelegate(OnBackFromEditRules, OnBackFromEditRules);
    }

    /// <summary>
    /// Used for both back and confirm, so either way the RuleSet list is rebuilt to show the
    /// current rule set's highlight.
    /// </summary>
    void OnBackFromEditRules()
    {
        Show();
        ClearListItems();
        ShowListItemsForCategory(CreateGameProperty.RuleSet);
    }

    void OnEditStartStatePressed(InteractiveMenuElement element)
    {
        PushRootCategory(CreateGameProperty.StartStateCustom);
    }


    /// <summary>
    /// Also closes the popup that chose the config. Clearing and rebuilding the list is what moves
    /// the sliders, since slider positions are set only when sliders are created.
    /// </summary>
    void UpdateSlidersFromResourceConfig()
    {
        RefreshResourceConfigDisplay();

        Menu.Instance.HidePopupMenu();
        ClearListItems();
        ShowListItemsForCategory(CreateGameProperty.Resources);
    }

    /// <summary>
    /// For every resource record, picks a spread adjustment in [-range, range] and moves the
    /// capacity in slider steps around the first configuration's capacity. Unity's integer
    /// Random.Range excludes its maximum, so normal mode shifts by -2 to +1 steps and the + mode by
    /// -8 to +7; a result of 0 or less becomes 1. Example: a base slider value of 5 in normal mode
    /// yields 3 to 6.
    /// </summary>
    void RandomizeResourceConfig(bool isVeryRandom)
    {
        foreach (var kvp in currentResourceConfig.resourceGenRecords)
        {
            float range = isVeryRandom ? 0.5f : 0.25f;
            int sliderRange = isVeryRandom ? 8 : 2;

            kvp.Value.overrideAdjustment = Random.Range(-range, range);

            var itemValue = Data.Instance.resourceConfigurations[0].DefForItem(kvp.Key);
            if(itemValue != null)
            {
                if(itemValue.itemType == ItemType.GoldOre)
                {
                    Debug.Log("Randomizing from " + itemValue.capacity);
                }
                int sliderCap = ResourceGenMenu.SliderValueForActualCapacity(itemValue.capacity);
                sliderCap += Random.Range(-sliderRange, sliderRange);
                if (sliderCap <= 0)
                {
                    sliderCap = 1;
                }
                kvp.Value.capacity = ResourceGenMenu.ActualCapacityFromSliderCapacity(sliderCap);
            }
        }
        // The Random key makes the Resources row and dropdown label the result as randomized.
        currentResourceConfig.localizationKey = "Random";
    }





    /// <summary>
    /// With state true on a row holding a ResourceConfig, shows Save and Save As options at the
    /// mouse; Save is disabled for configurations that are not editable.
    /// </summary>
    void ShowRightClickMenu(InteractiveMenuElement pressedElement, bool state)
    {
        if(state)
        {
            ListButton listButton = pressedElement as ListButton;
            if (listButton != null)
            {
                ResourceConfig resourceConfig = listButton.loadedObject as ResourceConfig;
                if (resourceConfig != null)
                {
                    PopupMenu popupMenu = Menu.Instance.ShowPopupMenu();
                    popupMenu.rootTransform.position = Input.mousePosition;

                    LabelButton saveButton = popupMenu.AddLabelButton(TextDisplay.Text("MenuFunctionSave"));
                    saveButton.onSelectedDelegate += resourceConfig.OnSavePressed;
                    saveButton.SetDisabledState(resourceConfig.isEditable == false);

                    LabelButton saveAsButton = popupMenu.AddLabelButton(TextDisplay.Text("SaveAs") + "...");
                    saveAsButton.onSelectedDelegate += resourceConfig.OnSaveAsPressed;

                }
            }
        }
    }

    /// <summary>
    /// Draws a new seed from the game manager's generator, writes its localized form back to the
    /// text field and requests a full rebuild.
    /// </summary>
    void OnRandomizeSeedPressed(InteractiveMenuElement pressedElement)
    {
        MenuPanel.gm.specifiedRandomSeed = GameManager.Instance.rng.Next(0, int.MaxValue);
        randomSeedString.ChangeValue(TextDisplay.LocalizedNumber(MenuPanel.gm.specifiedRandomSeed));
        OnRandomSeedChanged();
    }


    /// <summary>
    /// Highlights each Biome row by membership in availableBiomes; rows holding other objects keep
    /// their state.
    /// </summary>
    void SelectAvailableBiomes()
    {
        foreach (ListButton button in listItems)
        {
            if (button.loadedObject.GetType() == typeof(Biome))
            {
                Biome biome = (Biome)button.loadedObject;
                button.SetSelectionState(availableBiomes.Contains(biome));
            }
        }
    }


    ListButton AddScenario(Scenario scenario)
    {
        ListButton button = GetListItem();
        button.loadedObject = scenario;
        button.buttonText.text = TextDisplay.Text(scenario.localizationKey);
        return button;
    }


    void AddBiome(Biome biome)
    {
        ListButton button = GetListItem();
        button.loadedObject = biome;
        button.buttonText.text = TextDisplay.LabelForBiome(biome);
    }




    /// <summary>
    /// The primary slider (0 to 20 in whole steps) shows spread as a multiple of normal, with 10
    /// meaning 1.0: an overrideAdjustment of 0.25 gives 1.25 and a position of 12.5, which
    /// whole-number mode rounds. The secondary slider (0 to 51) shows capacity through
    /// ResourceGenMenu's slider conversion. Both are set without notify, so building the list does
    /// not fire change handlers.
    /// </summary>
    void AddResourceConfigSlider(ItemType t)
    {
        ListSliderResourceConfig resourceConfigurationSlider = GetGenericItem<ListSliderResourceConfig>(resourceSliderPrefab);

        resourceConfigurationSlider.image.sprite = IconManager.SpriteForNaturalResource(t);
        resourceConfigurationSlider.mainLabel.text = TextDisplay.LabelForNaturalResource(t);
        resourceConfigurationSlider.loadedObject = t;

        resourceConfigurationSlider.slider.wholeNumbers = true;
        resourceConfigurationSlider.slider.minValue = 0.0f;
        resourceConfigurationSlider.slider.maxValue = 20f;

        float percentValue = 0;
        ResourceGenDef def;
        if (currentResourceConfig.resourceGenRecords.TryGetValue(t, out def))
        {
            percentValue = def.overrideAdjustment + 1;
        }

        // Update value in case max didnt change
        var half = (resourceConfigurationSlider.slider.maxValue + resourceConfigurationSlider.slider.minValue) / 2f;
        resourceConfigurationSlider.SetSliderWithoutNotify(percentValue * half);
        resourceConfigurationSlider.onSliderValueChanged += OnResourceConfigSliderChanged;
        resourceConfigurationSlider.valueLabel.text = TextDisplay.Percent(percentValue);

        resourceConfigurationSlider.secondarySlider.wholeNumbers = true;
        resourceConfigurationSlider.secondarySlider.minValue = 0.0f;
        resourceConfigurationSlider.secondarySlider.maxValue = 51f;
        resourceConfigurationSlider.SetSecondarySliderWithoutNotify(ResourceGenMenu.SliderValueForActualCapacity(def.capacity));
        resourceConfigurationSlider.onSecondarySliderValueChanged += OnResourceRichnessChanged;

        resourceConfigurationSlider.secondaryLabel.text = TextDisplay.LocalizedNumber(def.capacity);

    }

    /// <summary>
    /// Capacity edits mark the config custom and convert the rounded slider position back to a real
    /// capacity; unlike the spread slider, this does not request regeneration.
    /// </summary>
    void OnResourceRichnessChanged(ListSlider itemConfigSlider)
    {
        ListSliderResourceConfig sliderResourceConfig = itemConfigSlider as ListSliderResourceConfig;
        if (sliderResourceConfig != null)
        {
            currentResourceConfig.SetAsCustom();
            RefreshResourceConfigDisplay();

            ItemType t;
            if (itemConfigSlider.loadedObject is ItemType)
            {
                t = (ItemType)itemConfigSlider.loadedObject;
                ResourceGenDef def;
                if (currentResourceConfig.resourceGenRecords.TryGetValue(t, out def))
                {
                    int cap = ResourceGenMenu.ActualCapacityFromSliderCapacity(Mathf.RoundToInt(sliderResourceConfig.secondarySlider.value));
                    def.capacity = cap;
                    sliderResourceConfig.secondaryLabel.text = TextDisplay.LocalizedNumber(cap);
                }
            }
        }
    }

    /// <summary>
    /// Depends on defaultResourceConfigItem, which exists only while the Resources list is shown.
    /// </summary>
    void RefreshResourceConfigDisplay()
    {
        RefreshCategoryDisplay(CreateGameProperty.Resources);
        defaultResourceConfigItem.loadedObject = currentResourceConfig;
        defaultResourceConfigItem.buttonText.text = TextDisplay.GetLabel(currentResourceConfig);
    }

    /// <summary>
    /// Inverse of the slider setup: position 15 gives 1.5, stored as adjustment 0.5. Each move
    /// requests a regeneration, and Update stops any run in progress to start over.
    /// </summary>
    void OnResourceConfigSliderChanged(ListSlider itemConfigSlider)
    {
        ItemType t;
        if (itemConfigSlider.loadedObject is ItemType)
        {
            t = (ItemType)itemConfigSlider.loadedObject;
            currentResourceConfig.SetAsCustom();
            RefreshResourceConfigDisplay();

            ResourceGenDef def;
            if (currentResourceConfig.resourceGenRecords.TryGetValue(t, out def))
            {
                float value = itemConfigSlider.slider.value / 10;
                def.overrideAdjustment = value - 1;
                itemConfigSlider.valueLabel.text = TextDisplay.Percent(value);
                Regenerate();
            }
        }
    }



    ListButton AddDropDown()
    {
        return GetListItem(dropDownPrefab);
    }

    ListButton AddCoord(Coord coord)
    {
        ListButton button = GetListItem();
        button.loadedObject = coord;
        button.buttonText.text = coord.DisplayValue();
        return button;
    }

    /// <summary>
    /// The research recipe is turned into the item it produces, which is what startingResearch
    /// counts; the checkbox starts ticked when that count is above zero.
    /// </summary>
    ListButton AddResearchItem(RecipeType researchRecipe)
    {
        CheckboxListItem checkbox = GetGenericItem<CheckboxListItem>(Menu.Instance.checkboxItemPrefab);
        ItemType t = Research.ResearchResultFromRecipe(researchRecipe);
        checkbox.SetSelectionState(MenuPanel.gm.startConditions.startingResearch.Count(t) > 0);
        checkbox.loadedObject = t;
        checkbox.toggle.toggleChangeDelegate += checkbox.OnToggleTriggered;
        checkbox.onToggleTriggered += OnResearchToggleChanged;
        checkbox.onToggleTriggered += OnSelectedStartStateItem;

        checkbox.buttonText.text = TextDisplay.LabelForRecipeType(researchRecipe);
        return checkbox;
    }

    /// <summary>
    /// The field starts from the current start-condition count of that item, and edits go to
    /// OnStartingResourceModified.
    /// </summary>
    TextElement AddStartingResourceItem(ItemType t)
    {
        TextElement textElement = GetTextElement(Menu.Instance.textInputIconPrefab);

        textElement.buttonText.text = TextDisplay.LabelForItem(t);
        textElement.loadedObject = t;
        textElement.iconImage.sprite = IconManager.SpriteForItem(t);
        textElement.onEditedText += OnStartingResourceModified;

        textElement.inputField.text = TextDisplay.LocalizedNumber(MenuPanel.gm.startConditions.startingResources.Count(t));
        return textElement;
    }

    /// <summary>
    /// Bad input leaves amount at 0 and shows 0. The resource is removed and re-added, so the count is
    /// replaced rather than added to.
    /// </summary>
    void OnStartingResourceModified(InteractiveMenuElement sender)
    {
        var te = sender as TextElement;
        if (te != null)
        {
            ItemType t;
            if (te.loadedObject is ItemType)
            {
                t = (ItemType)te.loadedObject;
                int amount;
                if (!int.TryParse(te.inputField.text, out amount))
                {
                    te.inputField.text = TextDisplay.LocalizedNumber(amount);
                }
                MenuPanel.gm.startConditions.startingResources.RemoveAll(t);
                MenuPanel.gm.startConditions.startingResources.AddItem(t, amount);
                MenuPanel.gm.startConditions.SetAsCustom();
            }
        }
    }

    /// <summary>
    /// RemoveAll first keeps each research at a count of 0 or 1, which matches the Count &gt; 0
    /// check in AddResearchItem.
    /// </summary>
    void OnResearchToggleChanged(InteractiveMenuElement sender)
    {
        CheckboxListItem checkbox = sender as CheckboxListItem;
        if (checkbox != null)
        {
            ItemType t;
            if(checkbox.loadedObject is ItemType)
            {
                t = (ItemType)checkbox.loadedObject;
                MenuPanel.gm.startConditions.startingResearch.RemoveAll(t);
                if (checkbox.toggle.toggle.isOn)
                {
                    MenuPanel.gm.startConditions.startingResearch.AddItem(t, 1);
                    checkbox.SetSelectionState(true);
                }
                else
                {
                    checkbox.SetSelectionState(false);
                }
            }
        }
    }


    TextElement AddTextInput(PropertyItem<string> stringPropertyItem)
    {
        TextElement textElement = GetTextElement(Menu.Instance.textInputPrefab);
        if (stringPropertyItem != null)
        {
            textElement.LoadProperty(stringPropertyItem);
        }
        return textElement;
    }

    void OnSelectedStartStateItem(InteractiveMenuElement selectedItem)
    {
        MenuPanel.gm.startConditions.SetAsCustom();
    }

    /// <summary>
    /// Dispatches on selectedProperty, the category whose list is shown, and reads the option from
    /// loadedObject. Options that change the terrain's shape set the stale flag; resource and crop
    /// options only request regeneration. Base level and rule set are not tied to terrain, so they
    /// request nothing.
    /// </summary>
    protected override void OnSelectedItem(InteractiveMenuElement selectedItem)
    {
        bool valueChanged = false;
        ListButton listButton = selectedItem as ListButton;
        if (listButton == null)
        {
            return;
        }

        switch (selectedProperty)
        {
            case CreateGameProperty.AutoBase:
                // Saved to PlayerPrefs so the choice is restored by ShowInitial next time.
                autoPositionBase = listButton.loadedObject.Equals("On");
                PlayerPrefs.SetInt("autoPositionBase", autoPositionBase ? 1 : 0);
                isTerrainHeightmapStale = true;
                isMapReadyForRegeneration = true;
                break;
            case CreateGameProperty.AvailableBiomes:
                string checkboxBehavior = listButton.loadedObject as string;
                if(checkboxBehavior != null)
                {
                    if (checkboxBehavior == "None")
                    {
                        availableBiomes.Clear();
                    } else if(checkboxBehavior == "All")
                    {
                        availableBiomes.Clear();
                        availableBiomes.AddRange(Data.Instance.biomeTemplateCache);
                    }
                }            
                else if (listButton.loadedObject.GetType() == typeof(Biome))
                {
                    Biome biome = (Biome)listButton.loadedObject;
                    if(availableBiomes.Contains(biome))
                    {
                        selectedItem.SetSelectionState(false);
                        availableBiomes.Remove(biome);
                    }
                    else
                    {
                        selectedItem.SetSelectionState(true);
                        availableBiomes.Add(biome);
                    }
                }
                // Rehighlights every Biome row, which covers None, All and single toggles alike.
                SelectAvailableBiomes();
                isTerrainHeightmapStale = true; isMapReadyForRegeneration = true;
                break;
            case CreateGameProperty.Biome:
                primaryBiome = (Biome)listButton.loadedObject;
                isTerrainHeightmapStale = true;
                isMapReadyForRegeneration = true;
                break;
            case CreateGameProperty.DecreaseDistantCrops:
                decreaseDistantCrops = listButton.loadedObject.Equals("On");
                PlayerPrefs.SetInt("decreaseDistantCrops", decreaseDistantCrops ? 1 : 0);
                isMapReadyForRegeneration = true;
                break;
            case CreateGameProperty.FlattenOrigin:
                flattenOrigin = listButton.loadedObject.Equals("On");
                isTerrainHeightmapStale = true;
                isMapReadyForRegeneration = true;
                break;
            case CreateGameProperty.IncreaseResourcesNearBase:
                increaseResourcesNearBase = listButton.loadedObject.Equals("On");
                PlayerPrefs.SetInt("increaseResourcesNearBase", increaseResourcesNearBase ? 1 : 0);
                isMapReadyForRegeneration = true;
                break;
            case CreateGameProperty.IncreaseCottonNearBase:
                increaseCottonNearBase = listButton.loadedObject.Equals("On");
                PlayerPrefs.SetInt("increaseCottonNearBase", increaseCottonNearBase ? 1 : 0);
                isMapReadyForRegeneration = true;
                break;
            case CreateGameProperty.MapSize:
                currentMapSize = (MapSizeType)listButton.loadedObject;
                isTerrainHeightmapStale = true;
                isMapReadyForRegeneration = true;
                break;
            case CreateGameProperty.RuleSet:
                RuleSet ruleSet = listButton.loadedObject as RuleSet;
                if (ruleSet != null)
                {
                    // Loads the preset into the game manager's rule set, replacing any custom or
                    // file-loaded rules.
                    MenuPanel.gm.ruleSet.LoadFromData(ruleSet);
                }
                break;
            case CreateGameProperty.Scenario:
                Scenario scenario = (Scenario)listButton.loadedObject;
                ApplyBuiltInScenario(scenario);
                break;
            case CreateGameProperty.StartingResources:
                OnSelectedStartStateItem(selectedItem);
                break;
            case CreateGameProperty.StartingTerritory:
                
                    // Coordinate entries toggle ownership of one chunk: removing the last one
                    // rehighlights Default and adding one unhighlights it. Default clears the list
                    // and becomes the only highlighted row.
                    Coord c;
                if (listButton.loadedObject is Coord)
                {
                    c = (Coord)listButton.loadedObject;
                    // Setting valueChanged skips the base handler at the end, so the highlights
                    // set here are left as they are.
                    valueChanged = true;
                    if (MenuPanel.gm.startConditions.HasPurchasedChunk(c))
                    {
                        MenuPanel.gm.startConditions.purchasedCoords.Remove(c);
                        listButton.SetSelectionState(false);
                        if(MenuPanel.gm.startConditions.purchasedCoords.Count == 0)
                        {
                            defaultCoordsItem.SetSelectionState(true);
                        }
                    }
                    else
                    {
                        // adding
                        MenuPanel.gm.startConditions.purchasedCoords.Add(c);
                        defaultCoordsItem.SetSelectionState(false);
                        listButton.SetSelectionState(true);
                    }
                    MenuPanel.gm.startConditions.SetAsCustom();
                }
                else if (listButton.loadedObject is string)
                {
                    // default
                    string str = listButton.loadedObject as string;
                    if (str.Equals("Default"))
                    {
                        MenuPanel.gm.startConditions.purchasedCoords.Clear();
                        SelectItemExclusive(listButton);
                    }
                }              
                
                break;
            case CreateGameProperty.StartState:
                StartConditions startConditions = listButton.loadedObject as StartConditions;
                if (startConditions != null)
                {
                    MenuPanel.gm.startConditions.LoadFromData(startConditions);
                }
                break;
            case CreateGameProperty.StartingMap:
                if (listButton.loadedObject is CreateGameProperty)
                {
                    CreateGameProperty property = (CreateGameProperty)listButton.loadedObject;
                    if (property == CreateGameProperty.StartingMapRandom)
                    {
                        startingMapType = StartingMapType.Random;
                    }
                }
                break;
        }
        // Entries carrying a CreateGameProperty open that sub-category; any other selection
        // refreshes its category row's value text.
        if (listButton.loadedObject is CreateGameProperty)
        {
            CreateGameProperty property = (CreateGameProperty)listButton.loadedObject;
            PushCategory(property);
        }
        else
        {
            RefreshCategoryDisplay(selectedProperty);
        }
        if (!valueChanged)
        {
            base.OnSelectedItem(selectedItem);
        }
    }



    /* End base implementation continuation */


    public void OnMapEditPressed()
    {
        // Hands the primary biome to the biome editor; BlockManager rebuilds the map from that
        // biome alone, and ReturnFromBiomeEditing restores the full preview.
        Hide();

        BlockManager.Instance.optionalPrimaryBiome = primaryBiome;

        BlockManager.Instance.RebuildSingleBiome();
        Menu.Instance.terrainGenMenu.displayedBiome = primaryBiome;

        Menu.Instance.terrainGenMenu.ShowRoot();
    }

    public void Regenerate()
    {
        isMapReadyForRegeneration = true;
    }

    /// <summary>
    /// Back is enabled only when a root category has been pushed.
    /// </summary>
    protected override void UpdateBackButton()
    {
        backButton.interactable = rootPropertyStack.Count > 0;
    }

    /// <summary>
    /// Copies capacity from this menu's config into BlockManager's cached resource data, for each
    /// resource present in both; other cached fields are left alone.
    /// </summary>
    public void UpdateCache()
    {
        foreach (KeyValuePair<ItemType, ResourceGenDef> kvp in currentResourceConfig.resourceGenRecords)
        {
            ResourceGenData resourceGenData;
            if (BlockManager.Instance.cachedResourceConfig.TryGetValue(kvp.Key, out resourceGenData))
            {
                resourceGenData.capacity = kvp.Value.capacity;
            }
        }
    }
    /// <summary>
    /// Coroutine form of OnRegeneratePressed that spreads entity and texture work across frames. It
    /// walks squares of half-width 1, 2 and 3 around the origin (4, 16 and 36 coordinates, 56 in
    /// all), so chunks nearest the origin come first and are visited again on later passes. It
    /// yields after every fourth coordinate, 14 frames in total, and only chunks inside that square
    /// are refreshed, whatever the map size.
    /// </summary>
    IEnumerator GradualRegen()
    {
        isRegenerating = true;
        // ClearMap wipes the existing map before terrain is built at the chunk radius for
        // currentMapSize; the flag is then cleared so later requests only redraw.
        if (isTerrainHeightmapStale)
        {
            BlockManager.Instance.ClearTerrainGeneratorProperties();
            GameManager.ClearMap();
            ApplyTerrainGeneratorParameters();

            BlockManager.Instance.RandomizeAndBuildTerrain(primaryBiome, availableBiomes, BlockManager.MaxChunkRadiusForMapSizeType(currentMapSize));
            isTerrainHeightmapStale = false;
        }
        else
        {
            RenderManager.Instance.Reset();
            ApplyTerrainGeneratorParameters();
        }


        // Randomize resources differnetly
        ResourceConfig.RandomizeAndLoad(currentResourceConfig.resourceGenRecords, BlockManager.Instance.cachedResourceConfig, BlockManager.Instance.randomSeed);
        // Runs after RandomizeAndLoad so BlockManager picks up the freshly randomized resource
        // data.
        BlockManager.Instance.LoadGenDataReferences();

        int count = 0;
        for (int i = 1; i <= 3; i++)
        {
            for (int x = -i; x < i; x++)
            {
                for (int z = -i; z < i; z++)
                {
                    Coord coord = new Coord(x, z);

                    TerrainContainer terrainContainer;
                    if (TerrainManager.Instance.terrainDictionary.TryGetValue(coord, out terrainContainer))
                    {
                        terrainContainer.AssignState(TerrainDisplayType.PreviewWithDummyResources);
                        terrainContainer.LoadOrGenerateTerrainEntities();
                        terrainContainer.DrawProceduralTerrainTextures();
                    }
                    if(++count >= 4)
                    {
                        count = 0;
                        yield return null;
                    }
                }
            }
        }
        isRegenerating = false;
        isMapReadyForRegeneration = false;
    }


    /// <summary>
    /// Synchronous regeneration used when the menu first opens, after biome editing and when
    /// switching back to a random map. It resets the starting map to Random and redraws every chunk
    /// in the terrain dictionary in one frame.
    /// </summary>
    void OnRegeneratePressed()
    {
        startingMapType = StartingMapType.Random;

        // Only generate terrain if either have to change for new setting OR size has changed
        // Otherwise, we can recycle the existing terrain
        isRegenerating = true;
        // With a stale heightmap the map is cleared and rebuilt; otherwise the existing terrain is
        // kept and only rendering is reset before resources are placed again.
        if (isTerrainHeightmapStale)
        {
            BlockManager.Instance.ClearTerrainGeneratorProperties();
            GameManager.ClearMap();
            ApplyTerrainGeneratorParameters();
            
            BlockManager.Instance.RandomizeAndBuildTerrain(primaryBiome, availableBiomes, BlockManager.MaxChunkRadiusForMapSizeType(currentMapSize));
            isTerrainHeightmapStale = false;
        }
        else
        {
            RenderManager.Instance.Reset();
            ApplyTerrainGeneratorParameters();
        }

        
        // Randomize resources differnetly
        ResourceConfig.RandomizeAndLoad(currentResourceConfig.resourceGenRecords, BlockManager.Instance.cachedResourceConfig, BlockManager.Instance.randomSeed);
        BlockManager.Instance.LoadGenDataReferences();
        TerrainManager.Instance.AssignAllContainerStates(TerrainDisplayType.PreviewWithDummyResources);

        foreach (KeyValuePair<Coord, TerrainContainer> kvp in TerrainManager.Instance.terrainDictionary)
        {
            kvp.Value.AssignState(TerrainDisplayType.PreviewWithDummyResources);
            kvp.Value.LoadOrGenerateTerrainEntities();
            kvp.Value.DrawProceduralTerrainTextures();
        }
        isRegenerating = false;
        isMapReadyForRegeneration = false;
    }

    /// <summary>
    /// Copies this menu's checkbox settings to BlockManager. Every regeneration and OnLoadResult
    /// call it before terrain or entities are built, so BlockManager sees the current choices.
    /// </summary>
    void ApplyTerrainGeneratorParameters()
    {
        BlockManager blockManager = BlockManager.Instance;
        blockManager.flattenOrigin = flattenOrigin;
        blockManager.generateMapWithBaseRegion = autoPositionBase;
        blockManager.increaseResourcesNearBase = increaseResourcesNearBase;
        blockManager.increaseCottonNearBase = increaseCottonNearBase;
        blockManager.decreaseDistantCrops = decreaseDistantCrops;
        blockManager.spawnTemples = spawnTempleSetting;
    }

    /// <summary>
    /// Commits the setup: resources are redistributed with the final config, and rendering is reset
    /// only for random maps, so a loaded preset or scenario map is kept. Start conditions, rule
    /// sets and population data are then applied before the preview terrain is finalized and the
    /// game begins. The tutorial is marked as completed.
    /// </summary>
    public void OnCreatePressed()
    {
        Hide();
        GameManager.loadState = LoadState.LoadingMap;

        ResourceConfig.RandomizeAndLoad(currentResourceConfig.resourceGenRecords, BlockManager.Instance.cachedResourceConfig, BlockManager.Instance.randomSeed);

        if(startingMapType == StartingMapType.Random)
        {
            RenderManager.Instance.Reset();
        }
        MenuPanel.gm.ApplyStartConditions();
        MenuPanel.gm.ApplyAllRuleSets();
        MenuPanel.gm.CalcPopulationMetadata();
        TerrainManager.Instance.FinalizePreviewTerrain();
        MenuPanel.gm.tutorialManager.hasCompletedTutorial = true;

        GameManager.Instance.FinalizeCreatedMapAndBeginGame();
        CameraManager.Instance.AnimateNewMap();

    }


    public override MenuClassification IsModal()
    {
        // Declares this menu modal, exclusive and permanent.
        return MenuClassification.ModalExclusivePermanent;
    }
}
