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

/// <summary>
/// The player's hand in a running game. The headless mouse rests at the screen centre, so the view
/// is moved to put what the player points at under it; clicks go to the handlers that the
/// buttons reach (UserInput's press and release calls).
/// </summary>
internal static class Play
{
	/// <summary>Accepts the notices that hold the game paused (a new game opens with some).</summary>
	public static void AcceptNotices()
	{
		for (int i = 0; i < 20 && Menu.Instance.notificationPanel.IsVisible(); i++)
		{
			Menu.Instance.notificationPanel.OnAcceptPressed();
		}
	}

	public static GridPos BasePosition()
	{
		foreach (Building b in BuildingManager.Instance.buildings.GetList(BuildingType.Base))
		{
			return b.block.Position;
		}
		return default(GridPos);
	}

	public static void PointAt(Vector3 world)
	{
		CameraManager.Instance.transform.position = world;
		EngineLoop.Run(2);
	}

	public static void PointAt(GridPos cell)
	{
		PointAt(new Vector3(cell.x, BlockManager.Instance.GetTerrain(cell.x, cell.z).globalMax, cell.z));
	}

	public static void Click()
	{
		CustomCursor c = CustomCursor.Instance;
		c.OnActionDown(c.primaryAction);
		c.OnActionRelease(c.primaryAction);
		EngineLoop.Run(1);
	}

	public static void RightClick()
	{
		CustomCursor c = CustomCursor.Instance;
		c.OnActionDown(c.secondaryAction);
		c.OnActionRelease(c.secondaryAction);
		EngineLoop.Run(1);
	}

	/// <summary>Clicks the agent with the select tool, turning the view until nothing stands in front of it.</summary>
	public static void Select(ItemAgent agent)
	{
		CustomCursor.Instance.RevertToSelect();
		for (int turn = 0; turn < 4; turn++)
		{
			CameraManager.Instance.playerRotation = turn * 90f;
			PointAt(agent.transform.position);
			if (CustomCursor.Instance.highlightedTarget.agent == agent)
			{
				break;
			}
		}
		Click();
	}

	/// <summary>Points at cells in rings from the given radius out until the cursor's action is valid.</summary>
	public static GridPos FindValidCell(GridPos around, int fromRadius)
	{
		for (int r = fromRadius; r < fromRadius + 12; r++)
		{
			for (int dx = -r; dx <= r; dx++)
			{
				for (int dz = -r; dz <= r; dz++)
				{
					if (System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dz)) != r)
					{
						continue;
					}
					PointAt(new GridPos(around.x + dx, 0, around.z + dz));
					if (CustomCursor.Instance.primaryAction.selectionResult == SelectionResult.Valid)
					{
						return CustomCursor.Instance.highlightedActionPos;
					}
				}
			}
		}
		throw new System.InvalidOperationException("No valid cell around " + around);
	}

	/// <summary>Puts the object on the cursor and clicks it into the first valid cell found.</summary>
	public static GridPos Place(object buildObject, GridPos around, int fromRadius)
	{
		CustomCursor.Instance.TrySetCursor(buildObject);
		GridPos cell = FindValidCell(around, fromRadius);
		Click();
		AcceptNotices();
		return cell;
	}

	/// <summary>Runs frames until the condition holds or the frames are used up.</summary>
	public static bool RunUntil(System.Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !condition(); i += 10)
		{
			EngineLoop.Run(10);
		}
		return condition();
	}
}
