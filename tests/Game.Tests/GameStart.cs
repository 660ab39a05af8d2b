using UnityEngine;

/// <summary>Starts the game as stubs/Player does and runs frames until startup completes.</summary>
internal static class GameStart
{
	public static StartupManager ToWelcomeMenu()
	{
		EngineLoop.Reset();
		StartupManager startup = Player.LoadStartScene();
		for (int i = 0; i < 600 && startup.startupPhase != StartupPhase.Complete; i++)
		{
			EngineLoop.RunFrame();
		}
		EngineLoop.RunFrame();
		return startup;
	}
}

internal static class NewGame
{
	/// <summary>Welcome menu, New game, then the given create function, until the game runs.</summary>
	public static void Create(MenuFunction createFunction)
	{
		GameStart.ToWelcomeMenu();
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.NewGame);
		Menu.Instance.basicMenu.ExecuteFunction(createFunction);
		for (int i = 0; i < 600 && GameManager.Instance.gameState != GameState.InGame; i++)
		{
			EngineLoop.RunFrame();
		}
		EngineLoop.Run(10);
	}
}

internal static class InGame
{
	/// <summary>A new default game with its start notifications accepted, so game time runs.</summary>
	public static void Start()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		for (int i = 0; i < 10 && Menu.Instance.notificationPanel.IsVisible(); i++)
		{
			Menu.Instance.notificationPanel.OnAcceptPressed();
		}
		EngineLoop.RunFrame();
	}

	/// <summary>Resume last game from the menu, then frames until the load (which waits on real time) is done.</summary>
	public static void ResumeLastGame()
	{
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.ResumeLastGame);
		System.Diagnostics.Stopwatch wait = System.Diagnostics.Stopwatch.StartNew();
		while ((GameManager.isLoading || wait.ElapsedMilliseconds < 50) && wait.ElapsedMilliseconds < 5000)
		{
			EngineLoop.RunFrame();
			System.Threading.Thread.Sleep(1);
		}
	}
}
