/*
 * Tests saving through the file menu and the timed autosave, checking the save folder on disk and
 * the LastSavedGame preference. A successful save-as sets the current file name and the preference
 * and clears the stale flag. A refused autosave name and a failed write each leave the menu open
 * and the current file unchanged. The autosave is driven by setting TimeManager.timeSinceAutosave
 * near or past the chosen interval.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Job 4: save and save as through the file menu, and the timed autosave.</summary>
public class SaveTests
{
	[Fact]
	public void SaveAsWritesTheGameAndMakesItTheCurrentFile()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		// A new game has not been saved yet, so it starts stale.
		Assert.True(GameManager.Instance.isSaveFileStale);

		GameFiles.SaveAs("Harbour");

		Assert.True(File.Exists(Path.Combine(GameFiles.SaveFolder, "Harbour.sav")));
		Assert.Equal("Harbour", GameManager.Instance.currentFileName);
		Assert.Equal("Harbour", PlayerPrefs.GetString("LastSavedGame"));
		Assert.False(GameManager.Instance.isSaveFileStale);
		Assert.False(Menu.Instance.fileMenu.IsVisible());
	}

	[Fact]
	public void SavingAgainOffersTheCurrentFileRefusesTheAutosaveNameAndReportsAFailedWrite()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		// Clearing saves first means the row lookup and file checks see only this test's files.
		GameFiles.ClearSaves();
		GameFiles.SaveAs("Harbour");
		FileMenu fileMenu = Menu.Instance.fileMenu;

		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Save);
		// One frame lets the file menu fill its input field and select the current file's row.
		EngineLoop.RunFrame();
		Assert.Equal("Harbour", fileMenu.fileNameInputField.text);
		Assert.True(GameFiles.Row("Harbour").isSelected);

		fileMenu.fileNameInputField.text = Data.AutosaveName;
		// The autosave name is refused: the menu stays open and no file with that name is written.
		fileMenu.OnActionButtonPressed();
		Assert.True(fileMenu.IsVisible());
		Assert.False(File.Exists(Path.Combine(GameFiles.SaveFolder, Data.AutosaveName + ".sav")));
		Assert.Equal("Harbour", GameManager.Instance.currentFileName);

		// A folder in the way of the file makes the write fail.
		string blocked = Path.Combine(GameFiles.SaveFolder, "Blocked.sav");
		// A directory with the save's file name makes writing to that path fail.
		Directory.CreateDirectory(blocked);
		// Forcing the stale flag on lets the later check show that the failed write did not clear
		// it.
		GameManager.Instance.isSaveFileStale = true;
		fileMenu.fileNameInputField.text = "Blocked";
		fileMenu.OnActionButtonPressed();
		Directory.Delete(blocked);

		Assert.True(fileMenu.IsVisible());
		Assert.True(GameManager.Instance.isSaveFileStale);
		Assert.Equal("Harbour", PlayerPrefs.GetString("LastSavedGame"));
		Assert.Equal("Could not save the game", Menu.Instance.playerMessagePanel.messageLabel.text);
		// A failed write must not leave the saving flag set.
		Assert.False(FileManager.isSaving);
	}

	[Fact]
	public void AutosaveFollowsTheIntervalOptionAndKeepsThePlayersFile()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GameFiles.ClearSaves();
		GameFiles.SaveAs("Harbour");
		string autosave = Path.Combine(GameFiles.SaveFolder, Data.AutosaveName + ".sav");
		try
		{
			Preferences.SetValueForKey(Preferences.PrefInterfaceKeyAutosave, Preferences.PrefInterfaceOptionAutosaveInterval3);
			// Elapsed time sits 0.05 s under the 3-minute interval (180 s), so the frames that
			// follow cross it.
			TimeManager.timeSinceAutosave = 3 * 60 - 0.05f;
			EngineLoop.Run(10);

			Assert.True(File.Exists(autosave));
			Assert.Equal("Harbour", GameManager.Instance.currentFileName);
			Assert.Equal(Data.AutosaveName, PlayerPrefs.GetString("LastSavedGame"));
			// An autosave does not count as saving the player's file: the game stays stale and
			// keeps its name.
			Assert.True(GameManager.Instance.isSaveFileStale);

			File.Delete(autosave);
			Preferences.SetValueForKey(Preferences.PrefInterfaceKeyAutosave, "Off");
			// An elapsed time this large would trigger any interval, so no file appearing shows
			// that Off disables autosave.
			TimeManager.timeSinceAutosave = 100000f;
			EngineLoop.Run(10);
			Assert.False(File.Exists(autosave));
		}
		finally
		{
			// Restores the 10-minute option so later tests do not inherit the 3-minute one.
			Preferences.SetValueForKey(Preferences.PrefInterfaceKeyAutosave, Preferences.PrefInterfaceOptionAutosaveInterval10);
		}
	}
}
