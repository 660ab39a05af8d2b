/*
 * Copies the running game's state into a serializable snapshot, writes it as compressed JSON with
 * FullSerializer, and later applies a loaded snapshot back to the game. GameStateAsString builds a
 * fresh instance, fills it through StoreCurrentGameState and serializes it. PushToGameState does
 * the reverse in a fixed order: settings and rules, terrain, blocks, buildings, agents, then
 * interface state. The nested converters give item counts, slots, agents, structures, item sources
 * and blocks a compact form of short keys or flat arrays. BlockDataPreProcessor renames long block
 * keys to those short keys before a block is deserialized.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Profiling;

[Serializable]
public class GameSaveFileJson : GameSaveFile
{
	/// <summary>
	/// Holds only chunks that were not temporary at save time; on load these become the purchased
	/// coordinates that decide which chunks are full.
	/// </summary>
	public List<CoordData> revealedCoords;
	/// <summary>
	/// Holds every chunk in the terrain dictionary, temporary ones included.
	/// </summary>
	public List<TerrainChunkData> terrainChunks;
	public List<BlockData> blocks;
	public List<AgentData> agents;
	/// <summary>
	/// Each entry is either a bare serialized item name for a count of 1 or "name,count" for larger
	/// counts.
	/// </summary>
	public List<string> completedResearch;
	public List<HiddenBuildingData> hiddenBuildings;
	public List<ItemCount> playerInventory;
	public List<ItemCount> researchCountList;
	public ItemType activeResearch;
	public TerrainGenData terrainGenData;
	/// <summary>
	/// Restored as written, with no fallback for a zero value.
	/// </summary>
	public int maxChunkRadius;
	/// <summary>
	/// Zero means the file carried no chunk size, and loading then uses Data.DefaultChunkSize.
	/// </summary>
	public int chunkSize;
	public int chunksPurchased;
	/// <summary>
	/// Read only when ruleSet is null, to seed the default preset.
	/// </summary>
	public bool creativeMode;
	public bool worldEditMode;
	/// <summary>
	/// Like creativeMode, used only when the file has no ruleSet.
	/// </summary>
	public bool infiniteMarkets;
	public bool decreaseDistantCrops;
	public int randomSeed;
	public int teleportations;
	public float mapCreateVersion;
	public float lastSavedVersion;
	public int mapGenLogicVersion;
	public TutorialManager tutorialManager;
	public bool isAutosave;
	public string baseFileName;
	public string associatedFileId;
	/// <summary>
	/// Left null when the game had no associated ids at save time; loading checks for null.
	/// </summary>
	public List<string> associatedFileIds;
	public int spawnTemples;
	public bool hotbarState;
	/// <summary>
	/// Gets -1 from IndexOf when the active record is not in the list; loading then falls back to
	/// the first record.
	/// </summary>
	public int currentHotbarIndex;
	public List<HotbarConfigData> hotbarConfigurations;
	public List<ItemType> inventoryHotbarItems;
	public List<ItemType> pausedConsumptionItems;
	/// <summary>
	/// Read only when startConditions is null, as a key into Data.Instance.startConditions.
	/// </summary>
	public StartState startState;
	public StartConditions startConditions;
	public RuleSet ruleSet;
	/// <summary>
	/// The enum name of the current file type; loading parses it back and falls back to SaveFile.
	/// </summary>
	public string fileType;

	/// <summary>
	/// Returns the compressed JSON text, or null if serialization throws, so callers must handle a
	/// null result.
	/// </summary>
	public static string GameStateAsString(bool isAutosave)
	{
		// Runs before the snapshot is built, so the shared FileManager.serializer is configured
		// before TrySerialize uses it.
		FileManager.ConfigureProcessor();
		GameSaveFileJson fileContents = new GameSaveFileJson();

		// Fills every field from the live game first; the autosave flag is set afterwards because
		// StoreCurrentGameState does not touch it.
		fileContents.StoreCurrentGameState();
		fileContents.isAutosave = isAutosave;

		FullSerializer.fsResult result;
		FullSerializer.fsData serializedData;

		try
		{
			result = FileManager.serializer.TrySerialize(typeof(GameSaveFileJson), fileContents, out serializedData);
			// CompressedJson emits the tree without whitespace, keeping save files small.
			string serializedString = FullSerializer.fsJsonPrinter.CompressedJson(serializedData);
			return serializedString;
		}
		catch (System.Exception e)
		{
			// On any exception the player sees a modal message with a button that opens the log
			// folder, and the exception goes to the log.
			ButtonFunction folderButton = new ButtonFunction("Show Log Folder", MenuFunction.ShowOutputLogLocation);
			Menu.Instance.modalMessagePanel.ShowMessage(Data.GetString("error_serialization_output_log"), folderButton);
			UnityEngine.Debug.LogWarning("Serialization error");
			UnityEngine.Debug.LogException(e);
			return null;
		}
	}

	/// <summary>
	/// Reads the game's managers and singletons and overwrites this object's fields with their
	/// current values. It has no return value, and it does not set isAutosave.
	/// </summary>
	public void StoreCurrentGameState ()
	{
		playerInventory = gm._playerInventory.ItemCountList();
		researchCountList = gm.researchInventory.ItemCountList();

		completedResearch = new List<string>();

		// A count of 3 is written as "name,3", a count of 1 as just "name", and a count of 0 or
		// below is left out.
		foreach (KeyValuePair<ItemType, int> entry in gm.researchCompleted.items)
		{
			if (entry.Value == 1)
			{
				completedResearch.Add(Item.Serialized(entry.Key));
			}
			else if (entry.Value > 1)
			{
				// write dictionary entries as "item,count"
				completedResearch.Add(Item.Serialized(entry.Key) + "," + entry.Value);
			}
		}

		// Passing this lets the camera manager write its state straight into this snapshot.
		CameraManager.Instance.SaveCameraState(this);

		// Both lists start empty here and are filled further down, after the other settings are
		// copied.
		blocks = new List<BlockData>();
		terrainChunks = new List<TerrainChunkData>();

		startConditions = gm.startConditions.GetData();
		ruleSet = gm.ruleSet.GetData();

		maxChunkRadius = bm.maxChunkRadius;
		chunkSize = TerrainManager.terrainSize;
		chunksPurchased = TerrainManager.Instance.chunksPurchased;
		worldEditMode = gm.worldEditingMode;
		associatedFileId = gm.primaryAssociatedFileId;
		// With no ids the field stays null rather than holding an empty list.
		if (gm.associatedFileIds.Count > 0)
		{
			associatedFileIds = new List<string>();
			associatedFileIds.AddRange(gm.associatedFileIds);
		}
		decreaseDistantCrops = bm.decreaseDistantCrops;
		spawnTemples = (int)bm.spawnTemples;
		randomSeed = bm.randomSeed;

		this.isPaused = TimeManager.isManuallyPaused;
		this.tutorialManager = gm.tutorialManager;

		revealedCoords = new List<CoordData>();
		// Temporary chunks are left out, so only permanent ones count as revealed.
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in TerrainManager.Instance.terrainDictionary)
		{
			if (kvp.Value.isTemporary == false)
			{
				revealedCoords.Add(new CoordData(kvp.Key));
			}
		}

		terrainGenData = new TerrainGenData();
		terrainGenData.StoreCurrentGameState();

		this.mapCreateVersion = gm.mapCreateVersion;
		this.mapGenLogicVersion = bm.mapGenLogicVersion;
		this.lastSavedVersion = ChangeNotes.GameVersionFloat;
		this.fileType = gm.currentFileType.ToString();

		this.baseFileName = gm.currentFileName;

		// Unlike revealedCoords, this loop keeps temporary chunks too, so their terrain can be
		// rebuilt as previews.
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in TerrainManager.Instance.terrainDictionary)
		{
			terrainChunks.Add(new TerrainChunkData(kvp.Value));
		}

		// Stays null when there are no hidden buildings; PushToGameState skips a null list.
		if (bm.hiddenBuildings.Count > 0)
		{
			this.hiddenBuildings = new List<HiddenBuildingData>();
			foreach (KeyValuePair<Coord, BuildingType> kvp in bm.hiddenBuildings)
			{
				HiddenBuildingData data = new HiddenBuildingData();
				data.type = kvp.Value;
				data.x = kvp.Key.x;
				data.z = kvp.Key.z;
				hiddenBuildings.Add(data);
			}
		}

		foreach (KeyValuePair<GridPos, Block> kvp in bm.blocks)
		{
			Block b = kvp.Value;
			
			// Child blocks and blocks without a serializable entity are skipped.
			if (b.isChildBlock == false && b.HasSerializableGameEntity())
			{
				BlockData bd = new BlockData(b);
				blocks.Add(bd);
			}
		}

		// Four sources are merged into one list. Plain agents and rail carts are always saved,
		// while pooled movers and mana pipe items are saved only while active in the hierarchy.
		agents = new List<AgentData>();

		foreach (ItemAgent agent in AgentManager.Instance.agents)
		{
			AgentData data = agent.GetData();
			agents.Add(data);
		}
		foreach (PhysicalItemMover mover in AgentManager.Instance.physicalMoverPool)
		{
			if (mover.gameObject.activeInHierarchy)
			{
				agents.Add(mover.GetData());
			}
		}
		foreach (ManaPipeItem item in AgentManager.Instance.manaPipeItemPool)
		{
			if (item.gameObject.activeInHierarchy)
			{
				agents.Add(item.GetData());
			}
		}
		foreach (RailCart cart in AgentManager.Instance.railCarts)
		{
			agents.Add(cart.GetData());
		}
		hotbarState = Menu.Instance.hotbarPanel.visibilityState;
		// IndexOf returns -1 if the active record is missing from the list.
		currentHotbarIndex = gm.hotbarConfigRecords.IndexOf(Menu.Instance.hotbarPanel.activeConfigRecord);

		hotbarConfigurations = new List<HotbarConfigData>();
		for (int i = 0; i < gm.hotbarConfigRecords.Count; i++)
		{
			hotbarConfigurations.Add(gm.hotbarConfigRecords[i].GetData());
		}

		inventoryHotbarItems = new List<ItemType>();
		inventoryHotbarItems.AddRange(gm.inventoryHotbarItems);

		pausedConsumptionItems = new List<ItemType>();
		foreach (ItemType t in GameManager.Instance.pausedItemList)
		{
			pausedConsumptionItems.Add(t);
		}
	}

	/// <summary>
	/// Applies the snapshot to the live game. The loadFlags choose whether associated files, rule
	/// set, starting conditions, file name and hotbar are taken from the file. The later steps
	/// depend on the order of the earlier ones, so keep that order when changing this method.
	/// </summary>
	public void PushToGameState(LoadFlags loadFlags)
	{
		// Marks the game as loading and sets TargetManager.isLoading; TargetManager's flag is
		// cleared near the end, after all agents are finalized.
		GameManager.loadState = LoadState.LoadingMap;
		TargetManager.Instance.isLoading = true;
		TimeManager.isManuallyPaused = isPaused;

		gm.mapCreateVersion = mapCreateVersion;
		gm.lastSavedVersion = lastSavedVersion;
		bm.mapGenLogicVersion = mapGenLogicVersion;

		Debug.Log("Loading last saved version " + gm.lastSavedVersion);
		
		gm.worldEditingMode = worldEditMode;
		bm.decreaseDistantCrops = decreaseDistantCrops;
		bm.spawnTemples = (SpawnTempleSetting)spawnTemples;

		// A missing or unparsable file type becomes FileType.SaveFile.
		if (fileType == null || !Data.TryParse(fileType, out gm.currentFileType))
		{
			// straggler just to be safe
			gm.currentFileType = FileType.SaveFile;
		}

		// Cleared whatever the flags say, so the list ends empty when associatedFiles is off,
		// while primaryAssociatedFileId keeps its earlier value.
		gm.associatedFileIds.Clear();
		if (loadFlags.associatedFiles)
		{
			gm.primaryAssociatedFileId = this.associatedFileId;
			if (associatedFileIds != null)
			{
				gm.associatedFileIds.AddRange(this.associatedFileIds);
			}
			// Adds the primary id when it is non-null and not already present, so the list always
			// contains the primary id when one exists.
			if (!gm.associatedFileIds.Contains(gm.primaryAssociatedFileId) && gm.primaryAssociatedFileId != null)
			{
				gm.associatedFileIds.Add(gm.primaryAssociatedFileId);
			}
		}

		if (loadFlags.ruleSet)
		{
			// A null ruleSet means the file has no rule data, so the default preset is loaded and
			// the two loose booleans are copied onto it.
			if (this.ruleSet == null)
			{
				gm.ruleSet.LoadPreset(RuleSetPreset.Default);
				gm.ruleSet.creativeMode = this.creativeMode;
				gm.ruleSet.infiniteMarkets = this.infiniteMarkets;
				
				// State before addition of minecarts (only possible in very old worlds)
				gm.ruleSet.SetGlobalInt (CreateGameProperty.MinecartsUseGravity, 0);
			}
			else
			{
				BackwardsCompatibility.PreprocessRules(ruleSet);
				gm.ruleSet.LoadFromData(ruleSet);
			}
			// Runs only under the ruleSet flag, after either branch has filled gm.ruleSet.
			gm.ApplyAllRuleSets();
		}
		if (loadFlags.startingConditions)
		{
			if (this.startConditions == null)
			{
				// also try to use old startState variable, in case this was a very old file
				if (startState == StartState.None)
				{
					startState = StartState.Default;
				}
				int key = (int)startState;

				// If the key has no entry, gm.startConditions is left unchanged.
				if (Data.Instance.startConditions.TryGetValue(key, out startConditions))
				{
					gm.startConditions.LoadFromData(startConditions);
				}
			}
			else
			{
				// new, usual route
				gm.startConditions.LoadFromData(startConditions);
			}
		}

		if (chunkSize == 0)
		{
			// compatibility with v0.970 and earlier
			TerrainManager.terrainSize = Data.DefaultChunkSize;
		}
		else
		{
			TerrainManager.terrainSize = chunkSize;
		}
		// The seed is set before any terrain or block data is restored.
		bm.InitializeRandomSeed(randomSeed);

		// Each count is added to whatever the player inventory already holds, not used to replace
		// it.
		foreach (ItemCount count in playerInventory)
		{
			gm._playerInventory.AddItemCount(count);
		}

		Debug.Log("---- PUSHING TO GAME STATE. Previous " + lastSavedVersion);

		if (loadFlags.startingConditions && this.completedResearch != null)
		{
			foreach (string itemString in completedResearch)
			{
				// Reverses the save format: "name,3" splits into two parts and adds count 3.
				// Strings with more than one comma are skipped without a log, and parse failures
				// are logged.
				if (itemString.Contains(","))
				{
					string[] components = itemString.Split(',');
					if (components.Length == 2)
					{
						ItemType itemType = Item.Deserialized(components[0]);
						int count;
						if (itemType != ItemType.None && int.TryParse(components[1], out count))
						{
							gm.researchCompleted.AddItem(itemType, count);
						}
						else
						{
							Debug.Log("Unable to parse item " + components[0] + " " + components[1]);
						}
					}
				}
				else
				{
					// A bare name adds a count of 1, and unknown names that deserialize to None
					// are dropped.
					ItemType itemType = Item.Deserialized(itemString);
					if (itemType != ItemType.None)
					{
						gm.researchCompleted.AddItem(itemType, 1);
					}
				}
			}
		}

		// Runs even when starting conditions were not loaded.
		BackwardsCompatibility.PostProcessCompletedResearch();

		AutoMover.CalcBeltSpeed();

		if (hiddenBuildings != null)
		{
			foreach (HiddenBuildingData data in hiddenBuildings)
			{
				Coord buildingOrigin = new Coord(data.x, data.z);
				// The indexer overwrites an existing entry for the same origin.
				bm.hiddenBuildings[buildingOrigin] = data.type;
			}
		}

		gm.researchInventory.AddList(researchCountList);

		// These three steps run after research, buildings-in-file and inventories are loaded,
		// because they derive research from that data.
		BackwardsCompatibility.InitCompletedResearchFromBuildings();
		BackwardsCompatibility.InitPurchasedResearchFromInventory();
		BackwardsCompatibility.InitCompletedResearchFromInventory();

		gm.isRestoredFromAutosave = isAutosave;
		// The file name is cleared first and restored only when both the stored name and the
		// fileName flag are present.
		gm.currentFileName = null;
		if (baseFileName != null && loadFlags.fileName)
		{
			gm.currentFileName = baseFileName;
		}

		Menu.Instance.inventoryPanel.isStale = true;
		// A file without tutorial data gets a fresh TutorialManager.
		if (tutorialManager == null)
		{
			tutorialManager = new TutorialManager();
		}
		gm.tutorialManager = tutorialManager;

		bm.maxChunkRadius = maxChunkRadius;
		
		// allowTerrainPurchases is set only on this branch; files without terrain generation data
		// use the default settings instead.
		if (terrainGenData != null)
		{
			terrainGenData.PushToGameState();
			gm.allowTerrainPurchases = true;
		}
		else
		{
			// Standard settings
			InitDefaultTerrainGenData();
		}

		// Purchased coordinates come from revealedCoords only under the startingConditions flag;
		// otherwise the default purchase state is used.
		if (loadFlags.startingConditions)
		{
			foreach (CoordData coordStruct in revealedCoords)
			{
				TerrainManager.Instance.purchasedCoords.Add(new Coord(coordStruct.x, coordStruct.z));
			}

			TerrainManager.Instance.chunksPurchased = chunksPurchased;
		}
		else
		{
			TerrainManager.Instance.SetDefaultPurchaseState();
		}

		// Must come after purchasedCoords is filled, since each chunk is made temporary unless its
		// coordinate is purchased.
		foreach (TerrainChunkData data in terrainChunks)
		{
			Coord coord = data.GetRestoredCoord();

			// A chunk saved but not purchased is rebuilt as a blank preview, and only full chunks
			// load their detail.
			bool shouldBeTemporary = !(TerrainManager.Instance.purchasedCoords.Contains(coord));
 
			TerrainContainer chunk = TerrainManager.Instance.Create(coord, shouldBeTemporary);
			chunk.requiresNavigation = true;
			TerrainManager.Instance.chunkDataCache[coord] = data;
			data.RestoreTerrain();
			chunk.AssignState(shouldBeTemporary ? TerrainDisplayType.PreviewBlank : TerrainDisplayType.Full);
			if (shouldBeTemporary == false)
			{
				data.LoadDetail();
			}
		}
		// Terrain modification is applied once, after every chunk has been restored.
		TerrainManager.ApplyTerrainModification();

		// Two passes: every block is placed before any block restores its objects, so the second
		// pass sees the full set of blocks.
		foreach (BlockData data in blocks)
		{
			data.RestoreBlock();
		}
		foreach (BlockData data in blocks)
		{
			data.RestoreBlockObjects();
		}
		// Added in version 0.99 to analyze building paths and set case delivery destinations
		bm.CalculateAllMetadataAndMeshes();
		// Chutes are scanned after metadata and meshes exist for all blocks.
		bm.ScanAllChutes();

		// Added in version 0.99 to establish detailed building recipe metadata
		// in these instances it's for anything that takes input from markets
		foreach(KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
		{
			// Every building computes its linked positions before house and market links are
			// calculated below.
			foreach(Building building in kvp.Value)
			{
				building.CalcAllLinkedPositions();
			}
		}
		BuildingManager.CalcAllHouseMarketLinks (false);
		
		// A second pass over all buildings, run after market links exist, applies compatibility
		// processing and then finalizes each building.
		foreach(KeyValuePair<BuildingType, HashSet<Building>> kvp in BuildingManager.Instance.buildings.dictionary)
		{
			foreach(Building building in kvp.Value)
			{
				BackwardsCompatibility.PostProcessBuilding(building);
                building.FinalizeLoadFromData();
			}
		}

		// for any instances of the item source component that don't have a specific item to sample, select one random item to display
		// we need to do this after all blocks are loaded since we'll be referencing decorations, etc.
		foreach(KeyValuePair<GridPos, Block> kvp in BlockManager.Instance.blocks)
		{
			// Only blocks that have an item source are touched.
			if(null != kvp.Value.itemSource)
			{
				kvp.Value.itemSource.CreateRandomRender();
			}
		}

		// Overlay connections, the navigation queue, power networks and terrain textures are all
		// recalculated once the blocks and buildings are in place.
		bm.ScanAllOverlayConnections();

        bm.ProcessNavUpdateQueue();

		PowerNetworkManager.RecalcAllPowerNetworks();
		TerrainManager.DrawAllProceduralTerrainTextures();

		// Every agent is created before any agent's behavior is loaded, so behaviors can refer to
		// agents that come later in the list.
		foreach (AgentData agent in agents)
		{
			agent.CreateAgent();
		}
		foreach (AgentData agent in agents)
		{
			agent.LoadBehavior();
		}

		foreach (ItemAgent agent in AgentManager.Instance.agents)
		{
			agent.FinalizeLoadFromData();
		}

		foreach (RailCart cart in AgentManager.Instance.railCarts)
		{
			cart.FinalizeLoadFromData();
		}

		// The loading flag is cleared only after all agents and carts are finalized, and the
		// target index is rebuilt right after.
		TargetManager.Instance.isLoading = false;
		TargetManager.Instance.CalcIndex();

		// core sample needs to check ore
		BackwardsCompatibility.PostProcessBlocks();
		// Restores the camera from this snapshot, then saves it as the temporary camera state.
		CameraManager.Instance.RestoreCameraState(this);
		CameraManager.Instance.SaveTempCameraState();

		gm.isRestoredFromAutosave = isAutosave;
		if (loadFlags.hotbar)
		{
			Menu.Instance.hotbarPanel.visibilityState = this.hotbarState;

			// With no saved configurations the default action hotbar is built and shown,
			// overriding the saved visibility.
			if (hotbarConfigurations == null || hotbarConfigurations.Count == 0)
			{
				gm.InitDefaultActionHotbar();
				Menu.Instance.hotbarPanel.visibilityState = true;
			}
			else
			{
				foreach (HotbarConfigData data in this.hotbarConfigurations)
				{
					HotbarConfigRecord newRecord = new HotbarConfigRecord();
					newRecord.LoadFromData(data);
					gm.hotbarConfigRecords.Add(newRecord);
				}

				// An out-of-range index, such as the -1 from IndexOf, falls back to record 0,
				// which exists because this branch only runs when at least one configuration was
				// added.
				if (currentHotbarIndex >= 0 && currentHotbarIndex < gm.hotbarConfigRecords.Count)
				{
					Menu.Instance.hotbarPanel.LoadConfigRecord(gm.hotbarConfigRecords[currentHotbarIndex]);
				}
				else
				{
					Menu.Instance.hotbarPanel.LoadConfigRecord(gm.hotbarConfigRecords[0]);
				}
			}
		}
		// Applied regardless of loadFlags; an empty or missing list rebuilds the default inventory
		// hotbar.
		if (inventoryHotbarItems == null || inventoryHotbarItems.Count == 0)
		{
			gm.InitDefaultInventoryHotbar();
		}
		else
		{
			gm.inventoryHotbarItems.Clear();
			foreach (ItemType type in this.inventoryHotbarItems)
			{
				gm.inventoryHotbarItems.Add(type);
			}
		}
		// Saved paused items are added to the existing list without clearing it first.
		if (pausedConsumptionItems != null)
		{
			foreach (ItemType t in pausedConsumptionItems)
			{
				gm.pausedItemList.Add(t);
			}
		}

		BackwardsCompatibility.UpdateFixedItemSlots(lastSavedVersion);

		gm.CalcPopulationMetadata();

		// Runs last, after all chunks and entities exist.
		RestorePreview();
	}

	/// <summary>
	/// Hides the entities on every chunk that is still temporary, so preview chunks show terrain
	/// only.
	/// </summary>
	private void RestorePreview()
	{
		foreach(KeyValuePair<Coord, TerrainContainer> kvp in TerrainManager.Instance.terrainDictionary)
		{
			if(kvp.Value.isTemporary)
			{
				kvp.Value.SetEntityVisibility(false);
			}
		}
	}

	public static string Extension()
	{
		return ".sav";
	}

	#region Binary serialization extension functions

	/* These allow the use of simpler types then the abstracted classes, for example
	 * items instead of an ItemCount class
	 * 
	 */

	#region ItemCount Converter

	public class ItemCountConverter : FullSerializer.fsDirectConverter
	{
		public override System.Type ModelType
		{
			get
			{
				return typeof(ItemCount);
			}
		}

		public override object CreateInstance (FullSerializer.fsData data, Type storageType)
		{
			return new ItemCount ();
		}

		/// <summary>
		/// Writes an ItemCount as a two-element array, type then count, both as longs, for example
		/// [type, 5].
		/// </summary>
		public override FullSerializer.fsResult TrySerialize (object instance, out FullSerializer.fsData serialized, Type storageType)
		{
			ItemCount instance_ = (ItemCount)instance;

			var array = new List<FullSerializer.fsData> (2);
			array.Add (new FullSerializer.fsData ((long)instance_.itemType));
			array.Add (new FullSerializer.fsData ((long)instance_.count));
			serialized = new FullSerializer.fsData (array);

			return FullSerializer.fsResult.Success;
		}

		public override FullSerializer.fsResult TryDeserialize (FullSerializer.fsData data, ref object instance, Type storageType)
		{
			List<FullSerializer.fsData> array = data.AsList;
			// Reads index 0 as the item type and index 1 as the count.
			instance = new ItemCount ((ItemType)array [0].AsInt64, (int)array [1].AsInt64);
			return FullSerializer.fsResult.Success;
		}
	}

	#endregion

	#region ItemList Converter
	/// <summary>
	/// Stores an ItemList as one flat array of alternating type and count; two entries become four
	/// values, [typeA, 3, typeB, 7].
	/// </summary>
	public class ItemListConverter : FullSerializer.fsDirectConverter
	{
		public override System.Type ModelType
		{
			get
			{
				return typeof(ItemList);
			}
		}

		public override object CreateInstance (FullSerializer.fsData data, Type storageType)
		{
			return new ItemList();
		}

		public override FullSerializer.fsResult TrySerialize (object instance, out FullSerializer.fsData serialized, Type storageType)
		{
			ItemList itemList = (ItemList)instance;

			// only serialize items with count (that's all ItemList has anyway)
			var array = new List<FullSerializer.fsData>();
			foreach (KeyValuePair<ItemType, int> kvp in itemList.items)
			{
				array.Add(new FullSerializer.fsData((long)kvp.Key));
				array.Add(new FullSerializer.fsData((long)kvp.Value));
			}
           
			serialized = new FullSerializer.fsData (array);

			return FullSerializer.fsResult.Success;
		}

		public override FullSerializer.fsResult TryDeserialize (FullSerializer.fsData data, ref object instance, Type storageType)
		{
			List<FullSerializer.fsData> array = data.AsList;
			
			// Steps through the array two at a time and adds each pair to the instance, which
			// starts as the empty list from CreateInstance.
			for (int i = 0; i < array.Count; i += 2)
			{
				((ItemList)instance).AddItem((ItemType)array[i].AsInt64, (int)array[i+1].AsInt64);
			}
			return FullSerializer.fsResult.Success;
		}
	}
	#endregion

	#region StructureData Converter
	/// <summary>
	/// Writes a structure under "t" (type), "f" (facing) and, when present, "p" (properties).
	/// </summary>
	public class StructureDataConverter : CustomConverter<StructureData>
	{
		public override object CreateInstance (FullSerializer.fsData data, Type storageType)
		{
			return new StructureData ();
		}

		protected override FullSerializer.fsResult DoSerialize (StructureData model, Dictionary<string, FullSerializer.fsData> serialized)
		{
			serialized ["t"] = new FullSerializer.fsData ((long)model.structureType);
			serialized ["f"] = new FullSerializer.fsData (model.facingDir);
			NullSafeSerialize<List<BehaviorProperty>> (serialized, "p", model.properties);
			return FullSerializer.fsResult.Success;
		}

		protected override FullSerializer.fsResult DoDeserialize (Dictionary<string, FullSerializer.fsData> data, ref StructureData model)
		{
			FullSerializer.fsResult result = FullSerializer.fsResult.Success;

			long structTypeInt;
			base.DeserializeMember (data, null, "t", out structTypeInt);
			model.structureType = (StructureType)structTypeInt;

			// "f" is read directly, so this key has to be present.
			model.facingDir = (int)data ["f"].AsInt64;
			NullSafeDeserialize<List<BehaviorProperty>> (data, "p", out model.properties);

			return result;
		}
	}
	#endregion

	#region AgentData Converter
	/// <summary>
	/// Writes an agent under short keys, with its inventory flattened into one array of four values
	/// per slot.
	/// </summary>
	public class AgentDataConverter : CustomConverter<AgentData>
	{
		public override object CreateInstance (FullSerializer.fsData data, Type storageType)
		{
			return new AgentData ();
		}

		protected override FullSerializer.fsResult DoSerialize (AgentData model, Dictionary<string, FullSerializer.fsData> serialized)
		{
			serialized ["id"] = new FullSerializer.fsData ((long)model.targetID);
			serialized ["t"] = new FullSerializer.fsData ((long)model.agentType);
			NullSafeSerialize<List<BehaviorData>> (serialized, "b", model.behaviors);
			NullSafeSerialize<string> (serialized, "n", model.occupiedNodeString);
			serialized ["rc"] = new FullSerializer.fsData (model.recalcCooldown);
			serialized ["ms"] = new FullSerializer.fsData (model.moveState);
			serialized ["d"] = new FullSerializer.fsData ((long)model.moveDir);
			NullSafeSerialize<List<BehaviorProperty>> (serialized, "p", model.properties);
			// Each slot contributes designated type, filled type, count and raw capacity in that
			// order, so two slots give eight values. Slot type and active state are not written;
			// loading rebuilds them.
			var subdata = new List<FullSerializer.fsData> (model.inventory.Count * 4);
			foreach (ItemSlot slot in model.inventory)
			{
				subdata.Add (new FullSerializer.fsData ((long)slot.designatedItemType));
				subdata.Add (new FullSerializer.fsData ((long)slot.filledItemType));
				subdata.Add (new FullSerializer.fsData ((long)slot.itemCount));
				subdata.Add (new FullSerializer.fsData ((long)slot.rawCapacity));
			}
			serialized ["i"] = new FullSerializer.fsData (subdata);
			return FullSerializer.fsResult.Success;
		}

		protected override FullSerializer.fsResult DoDeserialize (Dictionary<string, FullSerializer.fsData> data, ref AgentData model)
		{
			FullSerializer.fsResult result = FullSerializer.fsResult.Success;

			base.DeserializeMember (data, null, "id", out model.targetID);

			long type_;
			base.DeserializeMember (data, null, "t", out type_);
			model.agentType = (ItemType)type_;

			NullSafeDeserialize<List<BehaviorData>> (data, "b", out model.behaviors);

			NullSafeDeserialize<string>(data, "n", out model.occupiedNodeString);

			// "sn" and "an" are only read here and never written by DoSerialize; they are folded
			// into occupiedNodeString.
			string oldStraightPath;
			NullSafeDeserialize<string>(data, "sn", out oldStraightPath);

			string oldAltPath;
			NullSafeDeserialize<string>(data, "an", out oldAltPath);

			// With "n" = "A" and "sn" = "B" the result is "A/B"; "sn" wins over "an", which only
			// appends "/alt".
			if (oldStraightPath != null)
			{
				model.occupiedNodeString = model.occupiedNodeString + "/" + oldStraightPath;
			}
			else if (oldAltPath != null)
			{
				model.occupiedNodeString += "/alt";
			}

			base.DeserializeMember(data, null, "rc", out model.recalcCooldown);
			base.DeserializeMember(data, null, "ms", out model.moveState);
			base.DeserializeMember(data, null, "d", out model.moveDir);
			
			NullSafeDeserialize<List<BehaviorProperty>> (data, "p", out model.properties);

			List<FullSerializer.fsData> subdata = data ["i"].AsList;
			// Integer division, so any leftover values beyond a full group of four are ignored.
			int itemsRepresented = subdata.Count / 4;
			var dataList = new List<ItemSlot> (itemsRepresented);

			for (int i = 0; i < itemsRepresented; i++)
			{
				int subdataIndex = i * 4;

				ItemType designatedItemType = (ItemType)subdata [subdataIndex].AsInt64;
				ItemType filledItemType = (ItemType)subdata [subdataIndex + 1].AsInt64;
				int itemCount = (int)subdata [subdataIndex + 2].AsInt64;
				int itemCapacity = (int)subdata [subdataIndex + 3].AsInt64;

				ItemSlot newSlot = new ItemSlot ();
				// Every slot comes back as an active WorkerTransport slot with both capacities
				// taken from the saved raw capacity. A zero count is marked empty.
				newSlot.baseSlotType = SlotType.WorkerTransport;
				newSlot.designatedItemType = designatedItemType;
				newSlot.InitializeContents (filledItemType, itemCount);
				newSlot.itemCapacity = itemCapacity;
				newSlot.rawCapacity = itemCapacity;
				newSlot.active = true;
				if (newSlot.itemCount == 0)
				{
					newSlot.SetAsEmpty ();
				}
				// Fishing boats get their slots forced to Fish and a dedicated slot type, and
				// steam train engines get Input slots.
				if (model.agentType == ItemType.FishingBoat)
				{
					newSlot.designatedItemType = ItemType.Fish;
					newSlot.baseSlotType = SlotType.WorkerTransportDedicated;
				}
				else if (model.agentType == ItemType.SteamTrainEngine)
				{
					newSlot.baseSlotType = SlotType.Input ;
				}
				dataList.Add (newSlot);
			}
			
			model.inventory = dataList;

			return result;
		}
	}
	#endregion

	#region ItemSlot Converter

	/// <summary>
	/// "a" is written only for inactive slots, and on load the mere presence of "a" marks the slot
	/// inactive, whatever its value.
	/// </summary>
	public class ItemSlotConverter : CustomConverter<ItemSlot>
	{
		public override object CreateInstance (FullSerializer.fsData data, Type storageType)
		{
			return new ItemSlot ();
		}

		protected override FullSerializer.fsResult DoSerialize (ItemSlot model, Dictionary<string, FullSerializer.fsData> serialized)
		{
			serialized ["t"] = new FullSerializer.fsData ((long)model.baseSlotType);
			serialized ["d"] = new FullSerializer.fsData ((long)model.designatedItemType);
			serialized ["f"] = new FullSerializer.fsData ((long)model.filledItemType);
			serialized ["c"] = new FullSerializer.fsData ((long)model.itemCount);
			serialized ["cap"] = new FullSerializer.fsData ((long)model.rawCapacity);
			if (model.active == false)
			{
				serialized ["a"] = new FullSerializer.fsData (model.active);
			}
			return FullSerializer.fsResult.Success;
		}

		protected override FullSerializer.fsResult DoDeserialize (Dictionary<string, FullSerializer.fsData> data, ref ItemSlot model)
		{
			// Each required key is checked before any field is set, so a failure leaves the model
			// unchanged and returns a Fail result.
			if (!data.ContainsKey("t"))
			{
				Debug.Log("Missing t!!");
				return FullSerializer.fsResult.Fail("no slot type");
			}
			if (!data.ContainsKey("d"))
			{
				Debug.Log("Missing d!!");
				return FullSerializer.fsResult.Fail("no slot designated item");
			}
			if (!data.ContainsKey("f"))
			{
				Debug.Log("Missing f!!");
				return FullSerializer.fsResult.Fail("no slot filled item");
			}
			if (!data.ContainsKey("c"))
			{
				Debug.Log("Missing c!!");
				return FullSerializer.fsResult.Fail("no slot count");
			}
			if (!data.ContainsKey("cap"))
			{
				Debug.Log("Missing cap!!");
				return FullSerializer.fsResult.Fail("no slot capacity");
			}

			FullSerializer.fsResult result = FullSerializer.fsResult.Success;

			model.baseSlotType = (SlotType)data ["t"].AsInt64;
			model.designatedItemType = (ItemType)data ["d"].AsInt64;
			ItemType filledType = (ItemType)data ["f"].AsInt64;
			int itemCount = (int)data ["c"].AsInt64;
			model.InitializeContents (filledType, itemCount);
			int itemCapacity = (int)data ["cap"].AsInt64;
			// Both capacities come from the single saved "cap" value.
			model.itemCapacity = itemCapacity;
			model.rawCapacity = itemCapacity;
			model.active = true;
			if (data.ContainsKey("a"))
			{
				model.active = false;
			}
			return result;
		}
	}

	#endregion

	#region ItemSource Converter

	public class ItemSourceConverter : CustomConverter<ItemSourceData>
	{
		public override object CreateInstance (FullSerializer.fsData data, Type storageType)
		{
			return new ItemSourceData ();
		}

		protected override FullSerializer.fsResult DoSerialize (ItemSourceData model, Dictionary<string, FullSerializer.fsData> serialized)
		{
			serialized ["id"] = new FullSerializer.fsData ((long)model.targetID);
			// Only the first inventory slot is written, as item, count and raw capacity.
			var subdata = new List<FullSerializer.fsData> {
				new FullSerializer.fsData ((long)model.item),
				new FullSerializer.fsData ((long)model.inventory [0].itemCount),
				new FullSerializer.fsData ((long)model.inventory [0].rawCapacity),
			};
			serialized ["i"] = new FullSerializer.fsData (subdata);
			NullSafeSerialize<List<BehaviorProperty>> (serialized, "p", model.properties);
			return FullSerializer.fsResult.Success;
		}

		protected override FullSerializer.fsResult DoDeserialize (Dictionary<string, FullSerializer.fsData> data, ref ItemSourceData model)
		{
			FullSerializer.fsResult result = FullSerializer.fsResult.Success;

			// must use nullsafe because everything has one ItemSource, including walls
			NullSafeDeserialize<uint> (data, "id", out model.targetID);
			NullSafeDeserialize<List<BehaviorProperty>> (data, "p", out model.properties);

			// "i" is read directly and has to be present, unlike "id" and "p".
			List<FullSerializer.fsData> subdata = data ["i"].AsList;
			ItemType filledItem = (ItemType)subdata [0].AsInt64;
			int count = (int)subdata [1].AsInt64;
			int itemCapacity = (int)subdata [2].AsInt64;

			model.item = filledItem;

			ItemSlot allocatedSlot = new ItemSlot ();
			allocatedSlot.baseSlotType = SlotType.Resource;
			allocatedSlot.designatedItemType = filledItem;
			// A zero count leaves the slot without contents instead of initializing it with
			// nothing.
			if (count > 0)
			{
				allocatedSlot.InitializeContents (filledItem, count);
			}
			allocatedSlot.rawCapacity = itemCapacity;
			allocatedSlot.itemCapacity = itemCapacity;
			allocatedSlot.active = true;
			// Always rebuilds exactly one Resource slot designated for the saved item.
			model.inventory = new List<ItemSlot> { allocatedSlot };

			return result;
		}
	}
	#endregion

	#region BlockData Converter

	/// <summary>
	/// Writes each of the seven optional block parts under a one-letter key, leaving out absent
	/// ones.
	/// </summary>
	public class CustomBlockDataConverter : CustomConverter<BlockData>
	{
		public override object CreateInstance (FullSerializer.fsData data, Type storageType)
		{
			return new BlockData ();
		}
			
		protected override FullSerializer.fsResult DoSerialize (BlockData model, Dictionary<string, FullSerializer.fsData> serialized)
		{
			NullSafeSerialize<string> (serialized, "pos", model.positionString);
			NullSafeSerialize<WaterData> (serialized, "w", model.water);
			NullSafeSerialize<StructureData> (serialized, "s", model.structure);
			NullSafeSerialize<StructureData> (serialized, "o", model.overlay);
			NullSafeSerialize<StructureData> (serialized, "p", model.pathStructure);
			NullSafeSerialize<BuildingData> (serialized, "b", model.building);
			NullSafeSerialize<ItemSourceData>(serialized, "i", model.itemSource);
			
			return FullSerializer.fsResult.Success;
		}

		protected override FullSerializer.fsResult DoDeserialize (Dictionary<string, FullSerializer.fsData> data, ref BlockData model)
		{
			FullSerializer.fsResult result = FullSerializer.fsResult.Success;

			// Each read adds to the running result and stops at the first failure, leaving the
			// remaining fields at their defaults.
			if ((result += NullSafeDeserialize<string> (data, "pos", out model.positionString)).Failed)
			{
				return result;
			}
			if ((result += NullSafeDeserialize<WaterData> (data, "w", out model.water)).Failed)
			{
				return result;
			}
			if ((result += NullSafeDeserialize<StructureData> (data, "s", out model.structure)).Failed)
			{
				return result;
			}
			if ((result += NullSafeDeserialize<StructureData> (data, "o", out model.overlay)).Failed)
			{
				return result;
			}
			if ((result += NullSafeDeserialize<StructureData> (data, "p", out model.pathStructure)).Failed)
			{
				return result;
			}
			if ((result += NullSafeDeserialize<BuildingData> (data, "b", out model.building)).Failed)
			{
				return result;
			}
			if ((result += NullSafeDeserialize<ItemSourceData> (data, "i", out model.itemSource)).Failed)
			{
				return result;
			}
			
			return result;
		}

	}

	/// <summary>
	/// Runs on BlockData before deserialization and renames the long field-name keys to the short
	/// keys that CustomBlockDataConverter reads.
	/// </summary>
	public class BlockDataPreProcessor : FullSerializer.fsObjectProcessor
	{
		public override bool CanProcess(Type type)
		{
			return type == typeof(BlockData);
		}

		public override void OnBeforeDeserialize(Type storageType, ref FullSerializer.fsData data)
		{
			TrySwapKeys("positionString", "pos", ref data);
			TrySwapKeys("water", "w", ref data);
			TrySwapKeys("structure", "s", ref data);
			TrySwapKeys("overlay", "o", ref data);
			TrySwapKeys("pathStructure", "p", ref data);
			TrySwapKeys("building", "b", ref data);
			TrySwapKeys("itemSource", "i", ref data);
		}

		void TrySwapKeys(string obsoleteKey, string newKey, ref FullSerializer.fsData data)
		{
			Dictionary<string, FullSerializer.fsData> dict = data.AsDictionary;

			// Renames only when the old key exists and the new one does not; if both exist, the
			// new key's value is kept and the old key stays in place.
			if (dict.ContainsKey(obsoleteKey) && !dict.ContainsKey(newKey))
			{
				FullSerializer.fsData obsoleteData = dict[obsoleteKey];
				dict.Remove(obsoleteKey);
				dict[newKey] = obsoleteData;
			}
		}
	}
	#endregion
	#endregion
}
