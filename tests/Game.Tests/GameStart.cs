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

internal static class Ground
{
	/// <summary>A free walkable node a few tiles from the given point, for sending a worker there.</summary>
	public static NavData WalkableNear(Vector3 from)
	{
		for (int distance = 3; distance < 10; distance++)
		{
			foreach (Vector3 step in new[] { Vector3.right, -Vector3.right, Vector3.forward, -Vector3.forward })
			{
				NavData node = NavManager.Instance.GetDataNearby(from + step * distance);
				if (node != null && node.IsPotentiallyWalkable(ItemType.Worker) && !node.isOccupied)
				{
					return node;
				}
			}
		}
		return null;
	}
}
