using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// A save in the older XML format: the terrain as a heightmap of columns, the blocks, agents,
/// inventory and tutorial state, with no rules, start conditions, terrain settings or hotbars.
/// Such files are listed as legacy saves and loaded through the current loader, which fills the
/// missing parts with their defaults; saving again writes the current format.
/// </summary>
[Serializable]
public class GameSaveFileXml : GameSaveFile
{
	public const string Extension = ".xml";

	public List<TerrainSaveData> terrainColumns;
	public List<BlockData> blocks;
	public List<AgentData> agents;
	public List<ItemCount> playerInventory;
	public List<HiddenBuildingData> hiddenBuildings;
	public TutorialManager tutorialManager;
	public int randomSeed;
	public bool creativeMode;
	public float lastSavedVersion;

	/// <summary>
	/// Reads the file of that name from the save folder and applies it to the game.
	/// NoSaveFileFound when it is not there; Error, with GameManager.loadErrorMessage set, when it
	/// cannot be read or applied.
	/// </summary>
	public static LoadResultStatus Load(string fileName)
	{
		string path = Path.Combine(FileManager.GetPersistentLocalDirectory(FileType.SaveFile), fileName);
		if (!File.Exists(path))
		{
			Debug.LogWarning("No legacy save found at " + path);
			return LoadResultStatus.NoSaveFileFound;
		}
		try
		{
			GameSaveFileXml file = Read(path);
			file.PushToGameState(Path.GetFileNameWithoutExtension(fileName));
			return LoadResultStatus.OK;
		}
		catch (Exception e)
		{
			Debug.LogError("Error loading legacy save " + fileName);
			FileManager.DumpException(e);
			GameManager.Instance.loadErrorMessage = e.Message;
			return LoadResultStatus.Error;
		}
	}

	/// <summary>
	/// The root element is taken as it is in the file. ItemCount's and ItemSlot's enum fields are
	/// left to their text forms (the "itemType" and "filledItemTypeSerialized" elements), which is
	/// what the file holds; a recipe's template and listener are set up at run time, so the reader
	/// skips them.
	/// </summary>
	private static GameSaveFileXml Read(string path)
	{
		XmlAttributeOverrides overrides = new XmlAttributeOverrides();
		overrides.Add(typeof(ItemCount), "itemType", new XmlAttributes { XmlIgnore = true });
		overrides.Add(typeof(ItemSlot), "filledItemType", new XmlAttributes { XmlIgnore = true });
		overrides.Add(typeof(RecipeInstance), "recipeTemplate", new XmlAttributes { XmlIgnore = true });
		overrides.Add(typeof(RecipeInstance), "onChangedDelegate", new XmlAttributes { XmlIgnore = true });
		using (XmlReader reader = XmlReader.Create(path))
		{
			reader.MoveToContent();
			XmlSerializer serializer = new XmlSerializer(typeof(GameSaveFileXml), overrides, new Type[0], new XmlRootAttribute(reader.LocalName), null);
			return (GameSaveFileXml)serializer.Deserialize(reader);
		}
	}

	/// <summary>
	/// The heightmap is turned into terrain chunks first, every one of them revealed; the rest
	/// goes through the current format's loader, whose defaults cover what the old format lacks.
	/// </summary>
	private void PushToGameState(string baseFileName)
	{
		TerrainManager.terrainSize = Data.DefaultChunkSize;
		List<TerrainSaveData> columns = terrainColumns ?? new List<TerrainSaveData>();
		BackwardsCompatibility.InitTerrainContainersFromHeightmap(columns);
		foreach (TerrainSaveData column in columns)
		{
			column.RestoreTerrain();
		}

		GameSaveFileJson current = new GameSaveFileJson();
		current.revealedCoords = new List<CoordData>();
		foreach (KeyValuePair<Coord, TerrainContainer> kvp in TerrainManager.Instance.terrainDictionary)
		{
			kvp.Value.requiresNavigation = true;
			kvp.Value.AssignState(TerrainDisplayType.Full);
			current.revealedCoords.Add(new CoordData(kvp.Key));
		}
		current.terrainChunks = new List<TerrainChunkData>();
		current.blocks = blocks ?? new List<BlockData>();
		current.agents = agents ?? new List<AgentData>();
		current.playerInventory = playerInventory ?? new List<ItemCount>();
		current.researchCountList = new List<ItemCount>();
		current.hiddenBuildings = hiddenBuildings;
		current.tutorialManager = tutorialManager;
		current.randomSeed = randomSeed;
		current.creativeMode = creativeMode;
		current.lastSavedVersion = lastSavedVersion;
		current.fileType = FileType.SaveFile.ToString();
		current.baseFileName = baseFileName;
		current.isPaused = isPaused;
		current.cameraTransform = cameraTransform;
		current.PushToGameState(LoadFlags.Full);
	}
}
