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

/// <summary>In a game: placing buildings and working their panels as the player does.</summary>
internal static class BuildingSteps
{
	/// <summary>Accepts every notification that the game put up (they pause game time).</summary>
	public static void DismissNotifications()
	{
		NotificationPanel panel = Menu.Instance.notificationPanel;
		for (int i = 0; i < 10 && panel.IsVisible(); i++)
		{
			panel.OnAcceptPressed();
		}
	}

	/// <summary>
	/// Places the building where the validator allows it, as the build cursor does: on the nearest
	/// ring of spots around near (from minDistance blocks out on either axis), those straight out
	/// from near first.
	/// </summary>
	public static Building Place(BuildingType type, GridPos near, int minDistance = 3)
	{
		for (int r = minDistance; r < 20; r++)
		{
			for (int side = 0; side <= r; side++)
			{
				foreach (GridPos p in new[] { new GridPos(near.x + r, near.y, near.z + side), new GridPos(near.x - r, near.y, near.z - side),
					new GridPos(near.x - side, near.y, near.z + r), new GridPos(near.x + side, near.y, near.z - r),
					new GridPos(near.x + r, near.y, near.z - side), new GridPos(near.x - r, near.y, near.z + side),
					new GridPos(near.x + side, near.y, near.z + r), new GridPos(near.x - side, near.y, near.z - r) })
				{
					if (BlockValidator.CalcValidityBuilding(type, p, 0) == InvalidReason.None)
					{
						Building b = BlockManager.Instance.CreateBuildingFromCursor(type, p, 0);
						DismissNotifications();
						return b;
					}
				}
			}
		}
		throw new System.InvalidOperationException("No place for " + type);
	}

	/// <summary>
	/// Selects the building, opens its recipe list and clicks the recipe, a frame apart (lists
	/// drop their old entries at the end of the frame).
	/// </summary>
	public static void PickRecipe(Building b, RecipeType recipe)
	{
		CustomCursor.Instance.SetSelection(b);
		EngineLoop.RunFrame();
		ListButton select = System.Linq.Enumerable.First(Menu.Instance.actionButtonPanel.GetComponentsInChildren<ListButton>(),
			x => x.buttonText.text == TextDisplay.Text("MenuFunctionSelectRecipe"));
		UnityEngine.EventSystems.EventSystem.Click(select.gameObject);
		EngineLoop.RunFrame();
		RecipeSelectItem item = System.Linq.Enumerable.First(Menu.Instance.recipeSelectPanel.GetComponentsInChildren<RecipeSelectItem>(),
			x => x.recipe.type == recipe);
		UnityEngine.EventSystems.EventSystem.Click(item.gameObject);
	}

	/// <summary>Hands the building items, as a worker's delivery does.</summary>
	public static void Deliver(Building b, ItemType item, int count)
	{
		b.inventory.AddItem(item, count, SlotFilter.None);
		b.OnInventoryChanged(InventoryChangeMode.Add);
	}

	/// <summary>Runs frames until the given seconds of game time have passed (at the given time scale).</summary>
	public static void RunGameSeconds(float seconds, float timeScale = 20f)
	{
		Time.timeScale = timeScale;
		EngineLoop.Run(Mathf.CeilToInt(seconds / Time.deltaTime));
	}
}
