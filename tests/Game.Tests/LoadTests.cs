/*
 * Drives the game's load path the way a player does: a game is built or a file is written into the
 * shared save folder, the file menu's Load is picked and the file's row clicked, then frames run
 * until GameManager reports the load done. One test checks that a saved game round-trips to
 * identical file text, and one edits a saved JSON file into older shapes and checks how each is
 * brought up to date. One feeds a truncated file and checks the error path, and one loads a legacy
 * XML save written by hand. The broken and legacy files are deleted after use.
 */
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 5: loading a saved game from the file menu, older files brought up to date.</summary>
public class LoadTests
{
	[Fact]
	public void SavedGameLoadsBackWithItsBuildingsInventoriesAndState()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GameManager gm = GameManager.Instance;
		GridPos cratePos = new GridPos(6, BlockManager.Instance.GetTerrainGlobalMinY(6, 6), 6);
		// The height is the terrain's lowest block at (6, 6), which puts the crate on the ground;
		// its 3 Stone must come back after the load.
		BlockManager.Instance.CreateBuildingFromCursor(BuildingType.Crate, cratePos, 1).inventory.AddItem(ItemType.Stone, 3);
		gm._playerInventory.AddItem(ItemType.Plank, 4);
		gm.researchCompleted.AddItem(ItemType.KnowledgeWoodwork, 1);
		// The pause flag is saved too, and the load must restore it (asserted below).
		TimeManager.isManuallyPaused = true;
		GameFiles.SaveAs("Orchard");
		string saved = File.ReadAllText(Path.Combine(GameFiles.SaveFolder, "Orchard.sav"));
		// Quitting clears the world, so anything found after the load came from the file.
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Quit);
		Assert.Empty(BlockManager.Instance.blocks);

		GameFiles.Load("Orchard");

		Assert.Equal(GameState.InGame, gm.gameState);
		Assert.Equal("Orchard", gm.currentFileName);
		Building crate = BuildingManager.Instance.buildings.GetList(BuildingType.Crate).Single();
		Assert.Equal(cratePos, crate.block.Position);
		Assert.Equal(3, crate.inventory.Count(ItemType.Stone));
		// The test never touches the base's 50 Wood, so this checks that an untouched inventory
		// survives as well.
		Assert.Equal(50, BuildingManager.Instance.buildings.GetList(BuildingType.Base).Single().inventory.Count(ItemType.Wood));
		Assert.Equal(4, gm._playerInventory.Count(ItemType.Plank));
		Assert.Equal(1, gm.researchCompleted.Count(ItemType.KnowledgeWoodwork));
		Assert.True(TimeManager.isManuallyPaused);
		// Everything the file holds came back: saving the loaded game writes the same file.
		GameFiles.SaveAs("Orchard");
		Assert.Equal(saved, File.ReadAllText(Path.Combine(GameFiles.SaveFolder, "Orchard.sav")));
		// The flag is static, so it is cleared for later tests.
		TimeManager.isManuallyPaused = false;
	}

	[Fact]
	public void OlderSavesAreBroughtUpToDateWhenLoaded()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GameFiles.SaveAs("Current");
		JObject file = JObject.Parse(File.ReadAllText(Path.Combine(GameFiles.SaveFolder, "Current.sav")));
		// Version 0.1 marks the file as older, and research is written as names with an optional
		// ",count" suffix: "KnowledgeSteamPower,2" must load as a count of 2.
		file["lastSavedVersion"] = 0.1;
		file["completedResearch"] = new JArray("KnowledgeMetalwork", "KnowledgeSteamPower,2");
		File.WriteAllText(Path.Combine(GameFiles.SaveFolder, "Old.sav"), file.ToString());
		// Still older files had no rules, start conditions, chunk size or hotbars.
		file.Remove("ruleSet");
		file.Remove("startConditions");
		file.Remove("inventoryHotbarItems");
		// The same JObject is edited further, so Older.sav also carries the 0.1 version and the
		// string research list.
		file["chunkSize"] = 0;
		File.WriteAllText(Path.Combine(GameFiles.SaveFolder, "Older.sav"), file.ToString());
		GameManager gm = GameManager.Instance;

		GameFiles.Load("Old");

		Assert.Equal(GameState.InGame, gm.gameState);
		// The two written entries keep their order, and three more are added after them when the
		// file is loaded.
		Assert.Equal(new[] { ItemType.KnowledgeMetalwork, ItemType.KnowledgeSteamPower, ItemType.KnowledgeStonework, ItemType.KnowledgeWoodwork, ItemType.KnowledgeFluidPipes },
			gm.researchCompleted.ItemCountList().Select(c => c.itemType).ToArray());
		Assert.Equal(2, gm.researchCompleted.Count(ItemType.KnowledgeSteamPower));
		// MinecartsUseGravity reads 0 for both old files.
		Assert.Equal(0, gm.ruleSet.GetGlobalInt(CreateGameProperty.MinecartsUseGravity).value);

		GameFiles.Load("Older");

		Assert.Equal(GameState.InGame, gm.gameState);
		Assert.Equal("RuleSetDefault", gm.ruleSet.localizationKey);
		Assert.Equal(0, gm.ruleSet.GetGlobalInt(CreateGameProperty.MinecartsUseGravity).value);
		Assert.Equal("StartStateDefault", gm.startConditions.localizationKey);
		// Missing rules and start conditions come back as the defaults, chunk size 0 as
		// Data.DefaultChunkSize, and the hotbar at its full size.
		Assert.Equal(Data.DefaultChunkSize, TerrainManager.terrainSize);
		Assert.Equal(InventoryPanel.InventoryHotbarSize, gm.inventoryHotbarItems.Count);
		Assert.Equal(1, BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base));
	}

	[Fact]
	public void ABrokenSaveIsReportedAndTheFileListOffered()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		// The JSON is cut off inside the blocks array, so parsing fails.
		File.WriteAllText(Path.Combine(GameFiles.SaveFolder, "Broken.sav"), "{ \"blocks\": [ 1, 2");
		ModalMessagePanel message = Menu.Instance.modalMessagePanel;

		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Load);
		EngineLoop.RunFrame();
		EventSystem.Click(GameFiles.Row("Broken").gameObject);
		Menu.Instance.fileMenu.OnActionButtonPressed();
		// Waits up to 5000 frames for the panel to show a message starting with "Error"; the exact
		// text is checked after.
		Play.RunUntil(() => message.IsVisible() && message.messageLabel.text.StartsWith("Error"), 5000);

		Assert.Equal("Error loading game - please send output_log to developer", message.messageLabel.text);
		Assert.NotNull(GameManager.Instance.loadErrorMessage);
		// The game that was open before the load is gone, and nothing from the broken file was
		// placed.
		Assert.Empty(BlockManager.Instance.blocks);
		// The message's button dismisses it and leads back to the file menu.
		EventSystem.Click(message.GetComponentInChildren<BasicMenuListItem>().gameObject);
		Assert.True(Menu.Instance.fileMenu.IsVisible());
		// Removed so its row does not appear in later tests' file lists in the shared folder.
		File.Delete(Path.Combine(GameFiles.SaveFolder, "Broken.sav"));
	}

	[Fact]
	public void ALegacyXmlSaveLoadsFromTheList()
	{
		GameStart.ToWelcomeMenu();
		StringBuilder xml = new StringBuilder("<GameSaveFileXml><terrainColumns>");
		// Columns at x and z 1 to 7 give 49 terrain entries, all at height 0 (the middle value of
		// p).
		for (int x = 1; x < 8; x++)
		{
			for (int z = 1; z < 8; z++)
			{
				xml.Append("<TerrainSaveData p=\"" + x + ",0," + z + "\" c=\"1,1,1,1\" />");
			}
		}
		xml.Append("</terrainColumns><blocks><BlockData p=\"3,0,3\"><itemSource id=\"900\" t=\"Stone\"><i><ItemSlot t=\"Storage\" d=\"Stone\">");
		xml.Append("<filledItemTypeSerialized>Stone</filledItemTypeSerialized><itemCount>5</itemCount><rawCapacity>10</rawCapacity><itemCapacity>10</itemCapacity><active>true</active></ItemSlot></i></itemSource></BlockData></blocks>");
		xml.Append("<playerInventory><ItemCount><itemType>Gold</itemType><count>42</count></ItemCount>");
		xml.Append("</playerInventory><randomSeed>7</randomSeed><lastSavedVersion>0.05</lastSavedVersion></GameSaveFileXml>");
		File.WriteAllText(Path.Combine(GameFiles.SaveFolder, "Ancient.xml"), xml.ToString());

		// The XML file is listed as its name plus " [Legacy]", while the loaded game takes the
		// bare name (asserted below).
		GameFiles.Load("Ancient [Legacy]");
		// Deleted before the asserts, so a failing assert does not leave it in the shared folder.
		File.Delete(Path.Combine(GameFiles.SaveFolder, "Ancient.xml"));

		GameManager gm = GameManager.Instance;
		Assert.Equal(GameState.InGame, gm.gameState);
		Assert.Equal("Ancient", gm.currentFileName);
		Assert.Equal(42, gm._playerInventory.Count(ItemType.Gold));
		Assert.Equal(7, BlockManager.Instance.randomSeed);
		// The 49 columns end up in a single terrainDictionary entry.
		Assert.Single(TerrainManager.Instance.terrainDictionary);
		ItemSlot stone = BlockManager.Instance.blocks[new GridPos(3, 0, 3)].itemSource.singleItemInventory.singleItemSlot;
		// The hand-written slot at 3,0,3, holding 5 of 10 Stone, loads with its type and count.
		Assert.Equal((ItemType.Stone, 5), (stone.filledItemType, stone.itemCount));
	}
}
