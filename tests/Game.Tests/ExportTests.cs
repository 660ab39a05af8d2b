/*
 * Tests export through the ExportMenu. OpenSaveMenu opens the game menu's save file menu. Export
 * types a title, presses export and returns the file the test expects in the platform's text
 * export folder. The tests cover a map exported as a save file, a rule set that is exported and
 * read back, title sanitizing, and a file type that is not written.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 10: exporting a map or a rule set (ExportMenu).</summary>
public class ExportTests
{
	static FileMenu OpenSaveMenu()
	{
		Menu.Instance.ShowGameMenu();
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Save);
		EngineLoop.RunFrame();
		return Menu.Instance.fileMenu;
	}

	static string Export(string title)
	{
		ExportMenu export = Menu.Instance.exportMenu;
		export.titleInput.text = title;
		export.OnExportPressed();
		// The extension comes from the mode shown after the press, so the path matches whichever
		// file type the menu was set to.
		return Path.Combine(Platform.TextFileExportFolder(), title + FileManager.ExtensionForType(export.displayedMode));
	}

	[Fact]
	public void WithTheStoreNotRunningAMapIsExportedToATextFile()
	{
		// The store's app id file in the working folder makes the game start on the store platform.
		string appIdFile = Path.Combine(Path.GetFullPath("."), "steam_appid.txt");
		// The file is deleted in a finally block so it cannot stay in the working folder even if
		// creating the game throws.
		File.WriteAllText(appIdFile, "0");
		try
		{
			NewGame.Create(MenuFunction.CreateDefault);
		}
		finally
		{
			File.Delete(appIdFile);
		}
		Assert.IsType<PlatformStandalone>(Platform.Instance);
		Assert.True(Platform.isOfflineMode);
		// isOfflineMode is static, so it is cleared once it has been checked.
		Platform.isOfflineMode = false;

		OpenSaveMenu().OnExportPressed();
		EngineLoop.RunFrame();
		Assert.True(Menu.Instance.exportMenu.IsVisible());
		string file = Export("Exported Map");

		Assert.Equal(FileType.SaveFile, Menu.Instance.exportMenu.displayedMode);
		// The exported text must equal the game state serialized with false.
		Assert.Equal(GameSaveFileJson.GameStateAsString(false), File.ReadAllText(file));
	}

	[Fact]
	public void AnExportedRuleSetLoadsBackIntoTheGame()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GameManager.Instance.ruleSet.infiniteMarkets = true;
		EntityId plank = EntityId.FromItem(ItemType.Plank);
		// A 24 by 16 PNG is set as the plank's icon rule, so the size can be checked once the
		// rules are loaded back.
		GameManager.Instance.ruleSet.SetEntityRule(plank, CreateGameProperty.ObjectPropertyIcon, new Texture2D(24, 16, TextureFormat.RGBA32, false).EncodeToPNG());
		FileMenu files = OpenSaveMenu();
		files.OnFileTypeButtonPressed();
		LabelButton ruleSetType = Menu.Instance.cursorPopupMenu.GetComponentsInChildren<LabelButton>().First(b => FileType.RuleSet.Equals(b.loadedObject));
		EventSystem.Click(ruleSetType.gameObject);
		files.OnExportPressed();
		EngineLoop.RunFrame();
		string file = Export("Exported Rules");

		Assert.EndsWith(".json", file);
		// The flag and the plank rule are cleared before loading, so the checks that follow prove
		// the values came from the file.
		GameManager.Instance.ruleSet.infiniteMarkets = false;
		GameManager.Instance.ruleSet.Reset(plank);
		Assert.Equal(LoadResultStatus.OK, FileManager.TryPushToGameState(FileType.RuleSet, File.ReadAllText(file), LoadFlags.Full));
		GameManager.Instance.OnLoadResultMiscFile(new LoadResult(LoadResultStatus.OK, null, FileSource.LocalFiles, FileType.RuleSet));
		// Both the market flag and the plank icon's 24 by 16 size must come back after the push
		// and the load callback.
		Assert.True(GameManager.Instance.ruleSet.infiniteMarkets);
		Texture2D icon = Crafting.cachedItemDefs[ItemType.Plank].sprite.texture;
		Assert.Equal((24, 16), (icon.width, icon.height));
	}

	[Fact]
	public void ExportKeepsOnlyTheFileNameOfTheTitleAndSkipsTypesItCannotWrite()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		string folder = Platform.TextFileExportFolder();
		ExportMenu export = Menu.Instance.exportMenu;

		export.ShowExportMode(FileType.StartingMap, ExportMethod.TextFile, null);
		// The title is "../Outside"; only the file name is kept, so Outside.sav lands in the
		// export folder and nothing is written one level up.
		export.titleInput.text = Path.Combine("..", "Outside");
		export.OnExportPressed();
		Assert.True(File.Exists(Path.Combine(folder, "Outside.sav")));
		Assert.False(File.Exists(Path.Combine(folder, "..", "Outside.sav")));

		export.ShowExportMode(FileType.ResourceConfig, ExportMethod.TextFile, null);
		export.titleInput.text = "Resources";
		export.OnExportPressed();
		// Exporting a resource config as a text file writes nothing under the given title.
		Assert.Empty(Directory.GetFiles(folder, "Resources*"));
	}
}
