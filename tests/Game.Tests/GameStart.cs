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

/// <summary>In a running game: the build menu, the camera and the cursor's primary button.</summary>
internal static class InGame
{
	/// <summary>Opens the build menu (as its key does) and clicks the category, then the entry.</summary>
	public static void Choose(BuildCategoryType category, EntityId entry)
	{
		BuildMenu menu = Menu.Instance.buildMenu;
		menu.Show();
		UnityEngine.EventSystems.EventSystem.Click(EntryButton(category).gameObject);
		UnityEngine.EventSystems.EventSystem.Click(EntryButton(entry).gameObject);
		EngineLoop.RunFrame();
	}

	public static void Choose(BuildCategoryType category, BuildingType type)
	{
		Choose(category, new EntityId((int)type, EntityType.Building));
	}

	public static void Choose(BuildCategoryType category, StructureType type)
	{
		Choose(category, new EntityId((int)type, EntityType.Structure));
	}

	public static void Choose(CursorTool tool)
	{
		Choose(BuildCategoryType.Tools, new EntityId((int)tool, EntityType.CursorTool));
	}

	private static ListButton EntryButton(object loadedObject)
	{
		foreach (ListButton button in Menu.Instance.buildMenu.GetComponentsInChildren<ListButton>())
		{
			if (loadedObject.Equals(button.loadedObject))
			{
				return button;
			}
		}
		throw new System.InvalidOperationException("No build menu entry " + loadedObject);
	}

	/// <summary>
	/// The mouse rests at the screen centre, so the cursor points where the camera looks: its pivot
	/// is moved over the cell's ground (as the camera keys move it) and a frame runs. Where a hill
	/// hides the cell, the view turns a quarter at a time (as the rotate keys turn it).
	/// </summary>
	public static GridPos AimAt(int x, int z)
	{
		CameraManager camera = CameraManager.Instance;
		float ground = BlockManager.Instance.GetTerrainGlobalMinY(x, z) * GridPos.blockHeight;
		camera.transform.position = new Vector3(x, ground, z);
		GridPos p = CustomCursor.Instance.highlightedActionPos;
		for (int turn = 0; turn < 4; turn++)
		{
			camera.playerRotation = 90f * turn;
			EngineLoop.RunFrame();
			p = CustomCursor.Instance.highlightedActionPos;
			if (p.x == x && p.z == z)
			{
				break;
			}
		}
		return p;
	}

	/// <summary>
	/// Aims at the nearest cell around (x, z) on the land owned from the start where the primary
	/// action is valid (the map is random, so trees, rocks or hills may stand in the way) and that
	/// the test accepts, if it asks.
	/// </summary>
	public static GridPos AimAtValid(int x, int z, System.Func<GridPos, bool> accept = null)
	{
		for (int r = 0; r < 64; r++)
		{
			for (int dx = -r; dx <= r; dx++)
			{
				for (int dz = -r; dz <= r; dz++)
				{
					if (System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dz)) != r || !TerrainManager.HasPurchased(x + dx, z + dz))
					{
						continue;
					}
					GridPos p = AimAt(x + dx, z + dz);
					if (CustomCursor.Instance.primaryAction.selectionResult == SelectionResult.Valid && (accept == null || accept(p)))
					{
						return p;
					}
				}
			}
		}
		throw new System.InvalidOperationException("No valid cell near " + x + "," + z);
	}

	public static GridPos BasePosition()
	{
		foreach (Building b in BuildingManager.Instance.buildings.GetList(BuildingType.Base))
		{
			return b.block.Position;
		}
		throw new System.InvalidOperationException("No base");
	}

	/// <summary>
	/// The first of a row of empty level cells of one height along x on the owned land, above the
	/// sea, with nothing built or growing on them.
	/// </summary>
	public static GridPos ClearLevelRow(int length)
	{
		BlockManager bm = BlockManager.Instance;
		for (int z = -28; z < 28; z++)
		{
			for (int x = -28; x < 28 - length; x++)
			{
				int y = bm.GetTerrainGlobalMinY(x, z);
				bool clear = y >= BlockManager.seaLevelBlockY;
				for (int i = 0; i < length && clear; i++)
				{
					TerrainColumn column = bm.GetTerrain(x + i, z);
					clear = column != null && column.globalMin == column.globalMax && column.globalMinBlockY == y
						&& bm.GetBlock(x + i, y, z) == null && bm.GetBlock(x + i, y + 1, z) == null;
				}
				if (clear)
				{
					return new GridPos(x, y, z);
				}
			}
		}
		throw new System.InvalidOperationException("No clear row");
	}

	/// <summary>The primary button pressed and released, as UserInput hands them on.</summary>
	public static void Click()
	{
		CustomCursor cursor = CustomCursor.Instance;
		cursor.OnActionDown(cursor.primaryAction);
		EngineLoop.RunFrame();
		cursor.OnActionRelease(cursor.primaryAction);
		EngineLoop.RunFrame();
	}

	/// <summary>How many of the item the player holds (base stock and currencies).</summary>
	public static int Held(ItemType item)
	{
		return GameManager.Instance.sharedInventory.CountFilter(item);
	}
}
