/*
 * Drives the map editor through its menus and checks what reaches the created game or the files it
 * writes. Most tests open the advanced create-game menu with OpenMapEditor, find rows with Row,
 * click them or set sliders, and then call CreateGame to press create and run frames until the
 * game is on. The editor-menu test and the starting-map test begin instead from a default new
 * game. The checks read shared singletons: PrimaryBiome for terrain settings, StoneDeposits for
 * the generated map, and the game manager's rule set. Reading these only makes sense after
 * CreateGame or a map reset has built the world.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 9: the map editor (biomes, resources, rules, edit world, reset map).</summary>
public class MapEditorTests
{
	/// <summary>
	/// Runs New Game and then Create Advanced from the basic menu. One frame is run before
	/// returning so the create-game menu is shown and its grids are filled.
	/// </summary>
	static CreateGameMenu OpenMapEditor()
	{
		GameStart.ToWelcomeMenu();
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.NewGame);
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.CreateAdvanced);
		EngineLoop.RunFrame();
		return Menu.Instance.createGameMenu;
	}

	static void CreateGame(CreateGameMenu create)
	{
		create.OnCreatePressed();
		// Waits for at most 600 frames for the game state to become InGame. If it never does, the
		// loop still returns, and the caller's asserts report the failure.
		for (int i = 0; i < 600 && GameManager.Instance.gameState != GameState.InGame; i++)
		{
			EngineLoop.RunFrame();
		}
		// Runs five more frames after entering the game so the world can settle before the
		// asserts.
		EngineLoop.Run(5);
	}

	/// <summary>
	/// Returns the first child component of type T that matches. First throws when nothing matches,
	/// so a missing row fails the test right here.
	/// </summary>
	static T Row<T>(Component grid, System.Func<T, bool> match) where T : Component
	{
		return grid.GetComponentsInChildren<T>().First(match);
	}

	static Biome PrimaryBiome()
	{
		BlockManager blocks = BlockManager.Instance;
		// A negative primaryBiomeIndex selects optionalPrimaryBiome instead of an entry in
		// randomlyAvailableBiomes.
		return blocks.primaryBiomeIndex >= 0 ? blocks.randomlyAvailableBiomes[blocks.primaryBiomeIndex] : blocks.optionalPrimaryBiome;
	}

	[Fact]
	public void BiomeAndRuleEditsInTheMapEditorShapeTheCreatedGame()
	{
		CreateGameMenu create = OpenMapEditor();
		create.OnMapEditPressed();
		EngineLoop.RunFrame();
		TerrainGenMenu biomes = Menu.Instance.terrainGenMenu;
		TerrainGenUIFunction noiseRow = Row<TerrainGenUIFunction>(biomes.categoryItemGrid, f => f.displayedFunction is TerrainGenFunctionNoise);
		EventSystem.Click(noiseRow.gameObject);
		EngineLoop.RunFrame();
		TerrainGenUIParameter vScale = Row<TerrainGenUIParameter>(biomes.listItemGrid, p => p.buttonText.text == TextDisplay.Text("VScale"));
		// The test expects a slider value of 800 to become a scaleV of 8 in the created biome,
		// checked after CreateGame.
		vScale.slider.value = 800f;
		vScale.OnSliderChanged();
		biomes.OnBackPressed();
		EngineLoop.RunFrame();

		create.OnEditRuleSetPressed(null);
		EngineLoop.RunFrame();
		EditRulesMenu rules = Menu.Instance.editRulesMenu;
		EventSystem.Click(Row<ListButton>(rules.categoryItemGrid, c => CreateGameProperty.RuleSetBuildings.Equals(c.loadedObject)).gameObject);
		EngineLoop.RunFrame();
		// Clicks the Lodge row in the Buildings rule category. After creation the Lodge is
		// expected to be disabled and the rule set to count as Custom.
		EventSystem.Click(Row<ListButton>(rules.listItemGrid, r => r.loadedObject is EntityId id && id.type == EntityType.Building && id.AsBuilding == BuildingType.Lodge).gameObject);
		rules.OnConfirmPressed();
		EngineLoop.RunFrame();
		Assert.True(create.IsVisible());
		CreateGame(create);

		Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
		TerrainGenFunctionNoise noise = PrimaryBiome().genFunction.functions.OfType<TerrainGenFunctionNoise>().First();
		Assert.Equal(8f, noise.scaleV);
		Assert.False(Building.IsEnabled(BuildingType.Lodge));
		Assert.Equal((int)RuleSetPreset.Custom, GameManager.Instance.ruleSet.id);

		// Runs the debug command "export biome", which is expected to write the primary biome as
		// JSON under Biomes in the persistent data path. Parsing that file back shows the edited
		// scaleV of 8 survived the export.
		Menu.Instance.debugInput.gameObject.SetActive(true);
		Menu.Instance.debugInput.text = "export biome";
		Menu.Instance.OnEnteredDebugCommand();
		string exported = System.IO.Path.Combine(Application.persistentDataPath, "Biomes", PrimaryBiome().genFunction.displayName + ".json");
		Assert.Equal(8f, BiomeSaveFile.TryProcessContents(System.IO.File.ReadAllText(exported)).rootStack.functions.OfType<TerrainGenFunctionNoise>().First().scaleV);
	}

	[Fact]
	public void ResourceEditsInTheMapEditorReachTheCreatedMap()
	{
		CreateGameMenu create = OpenMapEditor();
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.MapEditorResources);
		EngineLoop.RunFrame();
		ResourceGenMenu resources = Menu.Instance.resourceGenMenu;
		EventSystem.Click(Row<ListButton>(resources.categoryItemGrid, c => ItemType.Stone.Equals(c.loadedObject)).gameObject);
		ListSlider capacity = Row<ListSlider>(resources.listItemGrid, s => s.mainLabel.text == TextDisplay.Text("ResourceCapacity"));
		capacity.slider.value = 30f;
		capacity.OnSliderValueChanged();
		resources.OnBackPresssed();
		EngineLoop.RunFrame();
		CreateGame(create);

		// Step 30 is a capacity of 800: every Stone deposit holds half of it up to all of it.
		ItemSource[] stone = StoneDeposits();
		Assert.NotEmpty(stone);
		Assert.All(stone, s => Assert.InRange(s.singleItemInventory.singleItemSlot.itemCapacity, 400, 800));
	}

	[Fact]
	public void SaveAsWritesTheResourceConfigurationToItsFile()
	{
		ResourceConfig config = OpenMapEditor().currentResourceConfig;
		// The resource configuration's Save as button, then the name typed into the file menu and its Save button.
		config.OnSaveAsPressed(null);
		Menu.Instance.fileMenu.fileNameInputField.text = "Saved resources";
		Menu.Instance.fileMenu.OnActionButtonPressed();

		string saved = System.IO.Path.Combine(FileManager.GetPersistentLocalDirectory(FileType.ResourceConfig),
			"Saved resources" + FileManager.ExtensionForType(FileType.ResourceConfig));
		// The file must hold exactly what AsFileContents produces for the same config object.
		Assert.Equal(FileManager.AsFileContents(config), System.IO.File.ReadAllText(saved));
	}

	static ItemSource[] StoneDeposits()
	{
		// Scans every block's item source, skipping blocks without one.
		return BlockManager.Instance.blocks.Values.Select(b => b.itemSource).Where(s => s != null && s.item == ItemType.Stone).ToArray();
	}

	[Fact]
	public void CustomGameResourcesListEveryNaturalResourceAndItsSlidersShapeTheMap()
	{
		CreateGameMenu create = OpenMapEditor();
		EventSystem.Click(Row<ListButton>(create.categoryItemGrid, c => CreateGameProperty.StartingMap.Equals(c.loadedObject)).gameObject);
		EngineLoop.RunFrame();
		// Opens the Starting Map category and clicks the embedded button of its first item before
		// the Resources category is shown.
		EventSystem.Click(create.listItemGrid.GetComponentInChildren<EmbeddedButton>().embeddedButtonElement.gameObject);
		EngineLoop.RunFrame();
		// ErrorsLoggedBy returns the text of errors logged while the action runs. An empty string
		// means showing the Resources list logged no errors.
		Assert.Equal("", Play.ErrorsLoggedBy(() =>
		{
			EventSystem.Click(Row<ListButton>(create.categoryItemGrid, c => CreateGameProperty.Resources.Equals(c.loadedObject)).gameObject);
			EngineLoop.RunFrame();
		}));
		ListSliderResourceConfig[] rows = create.listItemGrid.GetComponentsInChildren<ListSliderResourceConfig>();
		// Assert.Equal compares the sequences in order. The rows must list the natural resources
		// in their declared order, leaving out Water.
		Assert.Equal(Crafting.naturalResources.Where(t => t != ItemType.Water), rows.Select(r => (ItemType)r.loadedObject));

		// A Stone spread of 0% leaves the map without Stone.
		ListSliderResourceConfig stoneRow = rows.First(r => ItemType.Stone.Equals(r.loadedObject));
		stoneRow.slider.value = 0f;
		stoneRow.OnSliderValueChanged();
		// The preview rebuilds over frames; the created map keeps its resources.
		EngineLoop.Run(30);
		CreateGame(create);

		Assert.Empty(StoneDeposits());
	}

	[Fact]
	public void TheEditorMenuEditsRulesAndWorldAndResetsTheMapFromItsSeed()
	{
		// Starts from a running default game, so the Editor entries come from the in-game menu and
		// not from the create-game menu.
		NewGame.Create(MenuFunction.CreateDefault);
		BasicMenu menu = Menu.Instance.basicMenu;
		Menu.Instance.ShowGameMenu();
		menu.ExecuteFunction(MenuFunction.Editor);
		menu.ExecuteFunction(MenuFunction.EditRules);
		EngineLoop.RunFrame();
		EditRulesMenu rules = Menu.Instance.editRulesMenu;
		EventSystem.Click(Row<ListButton>(rules.categoryItemGrid, c => CreateGameProperty.GlobalRules.Equals(c.loadedObject)).gameObject);
		EngineLoop.RunFrame();
		EventSystem.Click(Row<ListButton>(rules.listItemGrid, r => CreateGameProperty.InfiniteMarkets.Equals(r.loadedObject)).gameObject);
		rules.OnBackPressed();
		EngineLoop.RunFrame();
		Assert.True(GameManager.Instance.ruleSet.infiniteMarkets);
		// Once Editor is chosen, the menu is expected to offer Reset Map.
		Assert.Contains(menu.GetComponentsInChildren<BasicMenuListItem>(), b => b.linkedFunction == MenuFunction.ResetMap);

		menu.ExecuteFunction(MenuFunction.EditWorld);
		Assert.True(GameManager.Instance.worldEditingMode);
		// Entering world editing is expected to show every terrain container in full.
		Assert.All(TerrainManager.Instance.terrainDictionary.Values, t => Assert.Equal(TerrainDisplayType.Full, t.containerState));

		int seed = BlockManager.Instance.randomSeed;
		menu.ExecuteFunction(MenuFunction.ResetMap);
		EngineLoop.Run(5);
		Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
		// The reset map is rebuilt from the same random seed.
		Assert.Equal(seed, BlockManager.Instance.randomSeed);
		// The reset map has no base yet: the player places one.
		Assert.Equal(0, BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base));
		Assert.NotEqual(BuildObjectAvailability.Hidden, UnlockManager.GetBuildingAvailability(BuildingType.Base));
	}

	/// <summary>
	/// Clicks a load button, picks the file row and presses the file menu action. It then waits,
	/// with a limit of 5000, until the create menu is back and no modal message is open. Finally it
	/// reopens the given category so the next button can be looked up in that category's list.
	/// </summary>
	static void LoadFromCreateMenu(CreateGameMenu create, CreateGameProperty category, ListButton loadButton, string file)
	{
		EventSystem.Click(loadButton.gameObject);
		EngineLoop.RunFrame();
		EventSystem.Click(GameFiles.Row(file).gameObject);
		Menu.Instance.fileMenu.OnActionButtonPressed();
		Play.RunUntil(() => create.IsVisible() && !Menu.Instance.modalMessagePanel.IsVisible(), 5000);
		EventSystem.Click(Row<ListButton>(create.categoryItemGrid, c => category.Equals(c.loadedObject)).gameObject);
		EngineLoop.RunFrame();
	}

	[Fact]
	public void AChosenStartingMapKeepsItsNameThroughARuleSetLoadAndIsLoadedAgainWhenPicked()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		int mapSeed = BlockManager.Instance.randomSeed;
		// Stores the running game as the starting map "Island" and its rules as the rule set
		// "Rules", so both can be loaded from the create menu.
		FileManager.SaveFileContentsAs("Island", FileType.StartingMap, FileSource.ApplicationPersistentData, GameSaveFileJson.GameStateAsString(false));
		FileManager.SaveFileContentsAs("Rules", FileType.RuleSet, FileSource.ApplicationPersistentData, FileManager.AsFileContents(GameManager.Instance.ruleSet));
		CreateGameMenu create = OpenMapEditor();
		EventSystem.Click(Row<ListButton>(create.categoryItemGrid, c => CreateGameProperty.StartingMap.Equals(c.loadedObject)).gameObject);
		EngineLoop.RunFrame();
		EmbeddedButton[] mapItems = create.listItemGrid.GetComponentsInChildren<EmbeddedButton>();
		// The second starting-map item's button loads Island and the Rule Set category is then
		// opened. The last button in that list loads Rules and reopens Starting Map. The map's
		// name must survive the rule set load.
		LoadFromCreateMenu(create, CreateGameProperty.RuleSet, mapItems[1].embeddedButtonElement, "Island");
		LoadFromCreateMenu(create, CreateGameProperty.StartingMap, create.listItemGrid.GetComponentsInChildren<EmbeddedButton>().Last().embeddedButtonElement, "Rules");
		CreateGameCategoryItem startingMap = Row<CreateGameCategoryItem>(create.categoryItemGrid, c => CreateGameProperty.StartingMap.Equals(c.loadedObject));
		Assert.Equal("Island", startingMap.valueLabel.text);

		// Random, then the Preset map again.
		EventSystem.Click(startingMap.gameObject);
		EngineLoop.RunFrame();
		mapItems = create.listItemGrid.GetComponentsInChildren<EmbeddedButton>();
		EventSystem.Click(mapItems[0].gameObject);
		// The first item is Random, so the seed is expected to change.
		Assert.NotEqual(mapSeed, BlockManager.Instance.randomSeed);
		Assert.Equal("", Play.ErrorsLoggedBy(() =>
		{
			// Picking the second item again must reload Island without logged errors, which brings
			// back the saved seed.
			EventSystem.Click(mapItems[1].gameObject);
			Play.RunUntil(() => create.IsVisible() && !Menu.Instance.modalMessagePanel.IsVisible(), 5000);
		}));
		Assert.Equal(mapSeed, BlockManager.Instance.randomSeed);
	}
}
