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
