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

/// <summary>A new sandbox game: flat grass at height 0 around the base at the origin.</summary>
internal static class Sandbox
{
	/// <summary>Creates it and closes the launch tip, whose panel pauses game time while shown.</summary>
	public static void Start()
	{
		NewGame.Create(MenuFunction.CreateSandbox);
		Menu.Instance.notificationPanel.Hide();
		EngineLoop.RunFrame();
	}

	/// <summary>Places a structure on the ground at (x, z) as the build cursor does.</summary>
	public static Structure Place(StructureType type, int x, int z, int facingDir, int pathDir = 0)
	{
		StructureLayerResult result;
		return BlockManager.Instance.CreateStructureFromCursor(type, new GridPos(x, 0, z), facingDir, pathDir, out result);
	}

	public static NavData Node(int x, int z)
	{
		return NavManager.Instance.GetData(new GridPos(x, 0, z));
	}
}
