/*
 * These tests check that pausing stops both game time and workers, through the action bar's pause
 * button and through the game menu. PauseButton finds the single action bar button whose mode is
 * Pause or Unpause, so the same helper works in either state. TimeManager.timeSinceAutosave serves
 * as the game clock. The second test separates a menu pause, which lasts only while the menu is
 * open, from a manual pause, which closing the menu keeps.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 26: pausing (the action bar's pause button, TimeManager, PausePanel) stops game time and the simulation.</summary>
public class PauseTests
{
	static ActionCategoryButton PauseButton()
	{
		// The pattern match takes the button in either mode. Single throws if zero or several such
		// buttons exist.
		return Menu.Instance.buildActionPanel.GetComponentsInChildren<ActionCategoryButton>()
			.Single(b => b.actionMode is PlayerActionMode mode && (mode == PlayerActionMode.Pause || mode == PlayerActionMode.Unpause));
	}

	[Fact]
	public void PauseButtonStopsGameTimeAndWorkersUntilPressedAgain()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Menu.Instance.notificationPanel.Hide();
		ItemAgent worker = AgentManager.Instance.agents.First();
		Vector3 start = worker.transform.position;
		// The worker is moved first, and the test confirms it moved, so that an unchanged position
		// while paused can only come from the pause.
		worker.AssignAndRunMove(Ground.WalkableNear(start));
		EngineLoop.Run(20);
		Assert.NotEqual(start, worker.transform.position);

		EventSystem.Click(PauseButton().gameObject);
		EngineLoop.Run(1);
		Assert.True(TimeManager.isPaused);
		Assert.True(Menu.Instance.pausePanel.IsVisible());
		Assert.Equal(PlayerActionMode.Unpause, PauseButton().actionMode);
		Vector3 heldAt = worker.transform.position;
		float gameTime = TimeManager.timeSinceAutosave;
		EngineLoop.Run(30);
		Assert.Equal(heldAt, worker.transform.position);
		Assert.Equal(gameTime, TimeManager.timeSinceAutosave);

		EventSystem.Click(PauseButton().gameObject);
		EngineLoop.Run(20);
		Assert.False(TimeManager.isPaused);
		Assert.False(Menu.Instance.pausePanel.IsVisible());
		Assert.NotEqual(heldAt, worker.transform.position);
		Assert.True(TimeManager.timeSinceAutosave > gameTime);
	}

	static void ClickReturnToGame()
	{
		// Single requires exactly one Return to Game entry in the game menu.
		EventSystem.Click(Menu.Instance.basicMenu.GetComponentsInChildren<BasicMenuListItem>()
			.Single(b => b.linkedFunction == MenuFunction.ReturnToGame).gameObject);
	}

	[Fact]
	public void GameMenuPausesWhileOpenAndKeepsAManualPauseWhenClosed()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Menu.Instance.notificationPanel.Hide();
		EngineLoop.Run(2);

		// Escape opens the game menu, which is expected to set the menu pause and show the pause
		// panel.
		CustomCursor.Instance.Escape(true);
		EngineLoop.Run(2);
		Assert.True(TimeManager.isMenuPaused);
		Assert.True(Menu.Instance.pausePanel.IsVisible());
		ClickReturnToGame();
		EngineLoop.Run(2);
		Assert.False(TimeManager.isPaused);
		Assert.False(Menu.Instance.pausePanel.IsVisible());

		// A manual pause is set before the menu opens. Closing the menu is then expected to clear
		// only the menu pause and keep the panel shown.
		TimeManager.TogglePause();
		CustomCursor.Instance.Escape(true);
		EngineLoop.Run(2);
		ClickReturnToGame();
		EngineLoop.Run(2);
		Assert.False(TimeManager.isMenuPaused);
		Assert.True(TimeManager.isPaused);
		Assert.True(Menu.Instance.pausePanel.IsVisible());

		// A new game starts running, whatever the last one was left at.
		NewGame.Create(MenuFunction.CreateDefault);
		Menu.Instance.notificationPanel.Hide();
		EngineLoop.Run(2);
		Assert.False(TimeManager.isPaused);
	}
}
