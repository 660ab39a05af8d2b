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
		// The default map takes the seed of the welcome screen's map: the same map every run.
		GameManager.Instance.specifiedRandomSeed = 1234;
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

/// <summary>Saving and loading through the game's menus, as the player does it.</summary>
internal static class GameFiles
{
	public static string SaveFolder
	{
		get { return FileManager.GetPersistentLocalDirectory(FileType.SaveFile); }
	}

	/// <summary>Removes the saves that earlier tests left in the shared data folder.</summary>
	public static void ClearSaves()
	{
		foreach (string file in System.IO.Directory.GetFiles(SaveFolder))
		{
			System.IO.File.Delete(file);
		}
	}

	/// <summary>The menu's Save, the name typed into the file menu, then its Save button.</summary>
	public static void SaveAs(string name)
	{
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Save);
		Menu.Instance.fileMenu.fileNameInputField.text = name;
		Menu.Instance.fileMenu.OnActionButtonPressed();
	}

	/// <summary>The menu's Load, a click on the file's row, then the Load button, until loaded.</summary>
	public static void Load(string name)
	{
		Menu.Instance.basicMenu.ExecuteFunction(MenuFunction.Load);
		EngineLoop.RunFrame();
		UnityEngine.EventSystems.EventSystem.Click(Row(name).gameObject);
		Menu.Instance.fileMenu.OnActionButtonPressed();
		Play.RunUntil(() => GameManager.loadState == LoadState.Loaded, 5000);
	}

	/// <summary>The file menu's rows in their shown order.</summary>
	public static string[] RowNames()
	{
		return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
			Menu.Instance.fileMenu.GetComponentsInChildren<ListButton>(), row => row.buttonText.text));
	}

	public static ListButton Row(string name)
	{
		return System.Linq.Enumerable.First(Menu.Instance.fileMenu.GetComponentsInChildren<ListButton>(), row => row.buttonText.text == name);
	}

	/// <summary>The basic menu's button for the function (after a frame, so replaced buttons are gone).</summary>
	public static BasicMenuListItem MenuButton(MenuFunction function)
	{
		EngineLoop.RunFrame();
		return System.Linq.Enumerable.First(Menu.Instance.basicMenu.GetComponentsInChildren<BasicMenuListItem>(), b => b.linkedFunction == function);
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

/// <summary>In a game: placing buildings and working their panels as the player does.</summary>
internal static class BuildingSteps
{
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
						Play.AcceptNotices();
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

internal static class InGame
{
	/// <summary>A new default game with its start notifications accepted, so game time runs.</summary>
	public static void Start()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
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

	/// <summary>What the steps log as errors (the engine stand-in writes them to standard error).</summary>
	public static string ErrorsLoggedBy(System.Action steps)
	{
		System.IO.TextWriter stderr = System.Console.Error;
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.Console.SetError(log);
		try
		{
			steps();
		}
		finally
		{
			System.Console.SetError(stderr);
		}
		return log.ToString();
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
		InGame.Click();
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
		InGame.Click();
		AcceptNotices();
		return cell;
	}

	/// <summary>
	/// Runs frames until the condition holds or the frames are used up. Every tenth frame yields a
	/// moment of real time: loads wait on real-time delays whose continuations run on the frame loop.
	/// </summary>
	public static bool RunUntil(System.Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !condition(); i++)
		{
			EngineLoop.RunFrame();
			if (i % 10 == 9)
			{
				System.Threading.Thread.Sleep(1);
			}
		}
		return condition();
	}
}
