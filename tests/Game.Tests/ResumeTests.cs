/*
 * Checks the welcome menu's resume path. Each test saves a default game under a name, quits to the
 * menu and resumes, then waits with Play.RunUntil for loading to finish. The cases are: a normal
 * save bringing back its contents, an autosave resuming under the player's file name, and a
 * deleted save file producing a message whose button opens the file menu.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 3: the welcome menu's Resume loads the last saved game (the LastSavedGame preference).</summary>
public class ResumeTests
{
	[Fact]
	public void ResumeLastGameLoadsTheLastSavedGame()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		// 7 stone marks the save, so finding it later shows the load restored this game.
		GameManager.Instance._playerInventory.AddItem(ItemType.Stone, 7);
		GameFiles.SaveAs("Meadow");
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Quit);
		// No base after quitting shows the world was torn down, so the base seen later comes from
		// the load.
		Assert.Equal(0, BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base));

		BasicMenuListItem resume = GameFiles.MenuButton(MenuFunction.ResumeLastGame);
		Assert.False(resume.isDisabled);
		// Clicks through the EventSystem as a player would, rather than calling the menu function
		// directly.
		EventSystem.Click(resume.gameObject);
		Play.RunUntil(() => GameManager.loadState == LoadState.Loaded, 5000);

		Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
		Assert.Equal("Meadow", GameManager.Instance.currentFileName);
		Assert.Equal(1, BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base));
		Assert.Equal(7, GameManager.Instance._playerInventory.Count(ItemType.Stone));
	}

	[Fact]
	public void ResumingAnAutosaveContinuesUnderThePlayersFile()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GameFiles.SaveAs("Meadow");
		// The autosave comes after the named save, so it is the newest save that resume picks up.
		FileManager.AutoSave();
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Quit);

		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.ResumeLastGame);
		Play.RunUntil(() => GameManager.loadState == LoadState.Loaded, 5000);

		Assert.True(GameManager.Instance.isRestoredFromAutosave);
		Assert.Equal("Meadow", GameManager.Instance.currentFileName);
		// After resuming, the preference points back at the player's file, not the autosave.
		Assert.Equal("Meadow", PlayerPrefs.GetString("LastSavedGame"));
	}

	[Fact]
	public void ResumeWithoutTheSavedFileSaysSoAndOffersTheFileList()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GameFiles.SaveAs("Vanished");
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Quit);
		// Deleting the file after quitting leaves LastSavedGame naming a save that no longer
		// exists.
		File.Delete(Path.Combine(GameFiles.SaveFolder, "Vanished.sav"));

		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.ResumeLastGame);
		ModalMessagePanel message = Menu.Instance.modalMessagePanel;
		// Waits for both the panel to be visible and the message text, since either may come
		// first.
		Play.RunUntil(() => message.IsVisible() && message.messageLabel.text == "No save file found", 5000);
		Assert.Equal("No save file found", message.messageLabel.text);

		// The message's button leads to the file list and closes the message.
		EventSystem.Click(message.GetComponentInChildren<BasicMenuListItem>().gameObject);
		Assert.True(Menu.Instance.fileMenu.IsVisible());
		Assert.False(message.IsVisible());
	}
}
