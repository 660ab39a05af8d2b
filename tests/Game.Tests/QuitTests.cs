using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 8: quit to the main menu and exit, with the save prompt for unsaved changes.</summary>
public class QuitTests
{
	[Fact]
	public void QuitWithUnsavedChangesAsksFirstThenQuitsWithoutSaving()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Menu.Instance.ShowGameMenu();

		// Cancel goes back to the game menu, with the game as it was.
		EventSystem.Click(GameFiles.MenuButton(MenuFunction.Quit).gameObject);
		EventSystem.Click(GameFiles.MenuButton(MenuFunction.Root).gameObject);
		Assert.Equal(GameState.InGame, GameManager.Instance.gameState);
		Assert.NotNull(GameFiles.MenuButton(MenuFunction.ReturnToGame));

		EventSystem.Click(GameFiles.MenuButton(MenuFunction.Quit).gameObject);
		EventSystem.Click(GameFiles.MenuButton(MenuFunction.QuitWithoutSaving).gameObject);

		Assert.Equal(GameState.LaunchMenus, GameManager.Instance.gameState);
		Assert.Equal(0, BuildingManager.Instance.NumBuildingsOfType(BuildingType.Base));
		Assert.NotNull(GameFiles.MenuButton(MenuFunction.NewGame));
		// Out of the game the prompt is not shown: Exit quits at once.
		Assert.True(GameManager.Instance.isSaveFileStale);
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Exit);
		Assert.Equal(0, EngineLoop.Run(10));
	}

	[Fact]
	public void SavingFromTheQuitPromptSavesThenQuitsToTheWelcomeMenu()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Menu.Instance.ShowGameMenu();
		EventSystem.Click(GameFiles.MenuButton(MenuFunction.Quit).gameObject);

		EventSystem.Click(GameFiles.MenuButton(MenuFunction.Save).gameObject);
		Menu.Instance.fileMenu.fileNameInputField.text = "Farewell";
		Menu.Instance.fileMenu.OnActionButtonPressed();

		Assert.True(File.Exists(Path.Combine(GameFiles.SaveFolder, "Farewell.sav")));
		Assert.Equal(GameState.LaunchMenus, GameManager.Instance.gameState);
		Assert.NotNull(GameFiles.MenuButton(MenuFunction.NewGame));
		// The quit is used up: a later save from the game menu only closes the panel.
		Assert.Equal(MenuFunction.None, Menu.Instance.basicMenu.queuedMenuFunction);
	}
}
