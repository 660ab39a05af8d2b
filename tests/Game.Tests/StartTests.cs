/*
 * Checks start-up. GameStart.ToWelcomeMenu runs the startup phases to Complete and shows the
 * welcome menu with its five buttons in this order. Choosing Exit there makes the engine loop
 * return 0 when run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 1: the start runs its phases and shows the welcome menu; Exit ends the program.</summary>
public class StartTests
{
	[Fact]
	public void StartupCompletesAndShowsTheWelcomeMenu()
	{
		StartupManager startup = GameStart.ToWelcomeMenu();

		Assert.Equal(StartupPhase.Complete, startup.startupPhase);
		Assert.Equal(GameState.LaunchMenus, GameManager.Instance.gameState);
		BasicMenu menu = Menu.Instance.basicMenu;
		Assert.True(menu.IsVisible());
		// Buttons are compared by their linked function names, in the order the menu holds them.
		string[] buttons = menu.GetComponentsInChildren<BasicMenuListItem>().Select(b => b.linkedFunction.ToString()).ToArray();
		Assert.Equal(new[] { "NewGame", "ResumeLastGame", "Load", "Options", "Exit" }, buttons);
	}

	[Fact]
	public void ExitFromTheWelcomeMenuQuits()
	{
		GameStart.ToWelcomeMenu();

		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Exit);

		// A 0 result from running the loop is what the test takes as the program having quit.
		Assert.Equal(0, EngineLoop.Run(10));
	}
}
