/*
 * Each test starts a fresh default game or sandbox and chooses an entry from the build menu. It
 * then aims the CustomCursor at a cell and clicks or drags, and reads back the block, the
 * BuildingManager counts and the held items. Cost checks take the held count before building and
 * compare it afterwards, so they depend on each test starting from a new game's inventory.
 * DragPathOfFive holds the press, drag and release sequence that both path tests share. The last
 * test walks every available menu entry inside an error capture, so any logged error fails it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 12: building structures and buildings from the build menu, paying their cost.</summary>
public class BuildTests
{
	[Fact]
	public void ChosenBuildingIsPlacedWhereTheCursorPointsAndItsCostPaid()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		// Read before anything is chosen, so the final check measures only the mill: holding W
		// wood, one placed mill must leave W - 10.
		int wood = InGame.Held(ItemType.Wood);

		// Opening the build menu logs no error (errors go to standard error).
		Assert.Equal("", Play.ErrorsLoggedBy(() => InGame.Choose(BuildCategoryType.Building, BuildingType.LumberMill)));
		// Later assertions use the cell that AimAtValid returns, not the requested 16,16.
		GridPos target = InGame.AimAtValid(16, 16);
		GameObject preview = CustomCursor.Instance.cursorPreview.buildPreview;
		Assert.True(preview.activeSelf);
		// The preview's world position is rounded so it can be compared with the integer grid x
		// and z; its height is not checked.
		Assert.Equal(target.x, Mathf.RoundToInt(preview.transform.position.x));
		Assert.Equal(target.z, Mathf.RoundToInt(preview.transform.position.z));
		InGame.Click();

		// The placed building is looked up at the aimed cell, which also proves it went where the
		// cursor pointed.
		Building mill = BlockManager.Instance.GetBlock(target).building;
		Assert.Equal(BuildingType.LumberMill, mill.type);
		Assert.Equal(1, BuildingManager.Instance.NumBuildingsOfType(BuildingType.LumberMill));
		Assert.Equal(wood - 10, InGame.Held(ItemType.Wood));
	}

	[Fact]
	public void BuildingThePlayerCannotAffordIsRefused()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		// A refused build must charge nothing, so the plank count is taken first and compared
		// after the click.
		int planks = InGame.Held(ItemType.Plank);

		// A garage takes iron plates, which a new game does not have.
		InGame.Choose(BuildCategoryType.Building, BuildingType.Garage);
		GridPos target = InGame.AimAtValid(16, 16);
		InGame.Click();

		// The null-conditional lets the check pass whether the cell has no block or a block
		// without a building.
		Assert.Null(BlockManager.Instance.GetBlock(target)?.building);
		Assert.Equal(0, BuildingManager.Instance.NumBuildingsOfType(BuildingType.Garage));
		Assert.Equal(planks, InGame.Held(ItemType.Plank));
		Assert.Equal(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford), Menu.Instance.playerMessagePanel.messageLabel.text);
	}

	[Fact]
	public void PlacementIsRefusedOnTheBaseAndOutsideThePurchasedLand()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		int wood = InGame.Held(ItemType.Wood);
		CursorAction action;

		InGame.Choose(BuildCategoryType.Building, BuildingType.LumberMill);
		GridPos basePos = InGame.BasePosition();
		InGame.AimAt(basePos.x, basePos.z);
		// The same CursorAction is read again after the second aim without being fetched anew, so
		// the test expects the cursor to update this object in place on each aim.
		action = CustomCursor.Instance.primaryAction;
		Assert.Equal(InvalidReason.BuildingBlocked, action.invalidReason);
		InGame.Click();
		GridPos outside = InGame.AimAt(40, 5);
		Assert.Equal(InvalidReason.TerrainNotPurchasedYet, action.invalidReason);
		InGame.Click();

		// Neither click may build anything or spend wood.
		Assert.Equal(0, BuildingManager.Instance.NumBuildingsOfType(BuildingType.LumberMill));
		Assert.Null(BlockManager.Instance.GetBlock(outside)?.building);
		Assert.Equal(wood, InGame.Held(ItemType.Wood));
	}

	[Fact]
	public void StructuresAreBuiltAndPaidAndADraggedPathLaysEveryPiece()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		int planks = InGame.Held(ItemType.Plank);

		InGame.Choose(BuildCategoryType.BlockStructural, StructureType.WoodWall);
		GridPos wall = InGame.AimAtValid(16, 16);
		InGame.Click();
		Assert.Equal(StructureType.WoodWall, BlockManager.Instance.GetBlock(wall).structure.type);
		// A wood wall costs two planks from the count read at the start.
		Assert.Equal(planks - 2, InGame.Held(ItemType.Plank));

		InGame.Choose(BuildCategoryType.Path, StructureType.FootPath);
		DragPathOfFive(StructureType.FootPath);
	}

	[Fact]
	public void ADraggedPathIsFreeInTheCreativeSandbox()
	{
		Sandbox.Start();
		// Ten stone slabs are given to the base; after five road pieces are laid the count must
		// still be ten, which shows the sandbox charged nothing.
		BuildingSteps.Deliver(BuildingManager.Instance.buildings.GetList(BuildingType.Base).First(), ItemType.StoneSlab, 10);

		InGame.Choose(BuildCategoryType.Path, StructureType.Road);
		DragPathOfFive(StructureType.Road);

		Assert.Equal(10, InGame.Held(ItemType.StoneSlab));
	}

	/// <summary>Presses at the start of a cleared row, drags four blocks along it and releases.</summary>
	static void DragPathOfFive(StructureType type)
	{
		CustomCursor cursor = CustomCursor.Instance;
		// The row is cleared first so each of the five cells is free for a path piece.
		GridPos start = InGame.ClearLevelRow(5);
		// Aiming at the start must land exactly on it, otherwise the x offsets used below would be
		// off.
		Assert.Equal(start, InGame.AimAt(start.x, start.z));
		cursor.OnActionDown(cursor.primaryAction);
		// A frame runs between the press and the move so the press registers before the drag
		// begins.
		EngineLoop.RunFrame();
		InGame.AimAt(start.x + 4, start.z);
		// Dragging from start.x to start.x + 4 spans five cells inclusive, so the planner must
		// hold five items.
		Assert.Equal(5, cursor.pathPlannerItems.Count);
		cursor.OnActionRelease(cursor.primaryAction);
		EngineLoop.RunFrame();

		// The loop runs x = start.x through start.x + 4 and checks every cell for a path structure
		// of the requested type.
		for (int x = start.x; x <= start.x + 4; x++)
		{
			Assert.Equal(type, BlockManager.Instance.GetBlock(x, start.y, start.z).pathStructure.type);
		}
	}

	[Fact]
	public void EveryBuildMenuEntryGoesOnTheCursorAndStructuresWithoutAClassOfTheirOwnArePlaced()
	{
		Sandbox.Start();
		string errors = Play.ErrorsLoggedBy(() =>
		{
			foreach (BuildCategoryType category in new[] { BuildCategoryType.Path, BuildCategoryType.BlockStructural, BuildCategoryType.BlockLogistic,
				BuildCategoryType.BlockComputational, BuildCategoryType.Decor, BuildCategoryType.Building, BuildCategoryType.Power,
				BuildCategoryType.Resources, BuildCategoryType.Mana, BuildCategoryType.Tools, BuildCategoryType.Worker, BuildCategoryType.Farming })
			{
				foreach (EntityId id in Crafting.displayCategories[category])
				{
					// Only entries the unlock state marks as Available are put on the cursor;
					// locked ones are skipped.
					if (UnlockManager.GetAvailability(id) == BuildObjectAvailability.Available)
					{
						InGame.Choose(category, id);
						Play.PointAt(new GridPos(8, 0, 8));
						// Returning to select after each entry means every Choose starts from the
						// same cursor state.
						CustomCursor.Instance.RevertToSelect();
					}
				}
			}

			// Bridges are foot paths, the water and omni pipes pipes; the chute loader and the road
			// ramps are plain structures.
			Play.Place(StructureType.WoodBridge, new GridPos(-20, 0, -20), 0);
			// The placements are ten cells apart on one row, with one more on the far side, so
			// none overlaps another.
			Play.Place(StructureType.WaterPipe, new GridPos(-10, 0, -20), 0);
			Play.Place(StructureType.OmniPipe, new GridPos(0, 0, -20), 0);
			Play.Place(StructureType.ChuteLoader, new GridPos(10, 0, -20), 0);
			Play.Place(StructureType.RoadRamp, new GridPos(20, 0, -20), 0);
			Play.Place(StructureType.SpringStone, new GridPos(-20, 0, 20), 0);
			// The engine runs after the placements and still inside the capture, so errors raised
			// while the new structures update are counted too.
			EngineLoop.Run(5);
		});

		// Nothing carries out the camera and paint tools, so the menu does not offer them.
		Assert.DoesNotContain(Crafting.displayCategories[BuildCategoryType.Tools],
			id => id.AsCursorTool == CursorTool.CameraLook || id.AsCursorTool == CursorTool.PaintTerrain);
		Assert.Equal("", errors);
		BuildingManager built = BuildingManager.Instance;
		// IsType requires the exact class and IsAssignableFrom allows a subclass of PipePath;
		// Single also demands exactly one structure of each type.
		Assert.IsType<FootPath>(Assert.Single(built.structures.GetList(StructureType.WoodBridge)));
		Assert.IsAssignableFrom<PipePath>(Assert.Single(built.structures.GetList(StructureType.WaterPipe)));
		Assert.IsAssignableFrom<PipePath>(Assert.Single(built.structures.GetList(StructureType.OmniPipe)));
		Assert.IsType<Structure>(Assert.Single(built.structures.GetList(StructureType.ChuteLoader)));
		Assert.IsType<Structure>(Assert.Single(built.structures.GetList(StructureType.RoadRamp)));
		Assert.Single(built.structures.GetList(StructureType.SpringStone));
	}
}
