/*
 * Drives a new default game through the cursor tools and then reads the block grid to see the
 * result. It covers removing a grown tree, bulldozing a placed wall for its plank refund, and
 * moving a building and a path with the two-click move tool. It also checks that a drop onto the
 * base is refused, and that resource placement is offered in a sandbox but not in a normal game.
 * Each test begins with NewGame.Create and follows the same order: choose a tool, aim, click,
 * assert.
 */
using Xunit;

/// <summary>Job 13: removing resources, bulldozing and moving with the tools; placing resources.</summary>
public class RemoveAndMoveTests
{
	/// <summary>The nearest grown tree on the owned land around the base.</summary>
	private static ItemSource NearestTree()
	{
		BlockManager bm = BlockManager.Instance;
		// Rings grow from radius 3 to 29. For each ring, only its two z edges (z = -r and z = r)
		// are scanned for every x in -r..r, so cells with |z| < r on the x edges are never
		// checked. The first wood source found wins.
		for (int r = 3; r < 30; r++)
		{
			for (int x = -r; x <= r; x++)
			{
				foreach (int z in new[] { -r, r })
				{
					// The block is read at the column's lowest terrain height.
					Block block = bm.GetBlock(x, bm.GetTerrainGlobalMinY(x, z), z);
					if (block != null && block.itemSource != null && block.itemSource.item == ItemType.Wood)
					{
						return block.itemSource;
					}
				}
			}
		}
		// Failing here with a clear message beats a null reference later in the test.
		throw new System.InvalidOperationException("No tree on the owned land");
	}

	[Fact]
	public void RemovedTreeIsGoneFromTheGround()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GridPos treePos = NearestTree().block.Position;

		InGame.Choose(CursorTool.RemoveResource);
		// AimAt returns the cell actually targeted. Checking it equals the tree cell makes sure
		// the click acts on this tree and not on a neighbour.
		Assert.Equal(treePos, InGame.AimAt(treePos.x, treePos.z));
		InGame.Click();

		// The null-conditional also counts a block that is gone entirely as having no resource.
		Assert.Null(BlockManager.Instance.GetBlock(treePos)?.itemSource);
	}

	[Fact]
	public void BulldozedWallIsRemovedAndItsCostGivenBack()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		InGame.Choose(BuildCategoryType.BlockStructural, StructureType.WoodWall);
		GridPos wall = InGame.AimAtValid(16, 16);
		InGame.Click();
		// Planks are counted after the wall was paid for, so the refund is measured from the
		// balance after building.
		int planks = InGame.Held(ItemType.Plank);

		InGame.Choose(CursorTool.RemoveBlock);
		InGame.AimAt(wall.x, wall.z);
		InGame.Click();

		Assert.Null(BlockManager.Instance.GetBlock(wall)?.structure);
		// GetList can yield null once no wall of this type is left, which counts as zero.
		Assert.Equal(0, BuildingManager.Instance.structures.GetList(StructureType.WoodWall)?.Count ?? 0);
		// The refund is 2 planks: holding 10 after building means 12 after bulldozing.
		Assert.Equal(planks + 2, InGame.Held(ItemType.Plank));
	}

	[Fact]
	public void MovedBuildingAndPathStandAtTheirNewPlaces()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		InGame.Choose(BuildCategoryType.Building, BuildingType.LumberMill);
		GridPos millPos = InGame.AimAtValid(16, 16);
		InGame.Click();
		Building mill = BlockManager.Instance.GetBlock(millPos).building;
		InGame.Choose(BuildCategoryType.Path, StructureType.FootPath);
		GridPos pathPos = InGame.AimAtValid(-16, 16);
		InGame.Click();
		Structure path = BlockManager.Instance.GetBlock(pathPos).pathStructure;

		// Move: the first click picks up what the cursor points at, the second drops it.
		InGame.Choose(CursorTool.Move);
		InGame.AimAt(millPos.x, millPos.z);
		InGame.Click();
		Assert.True(CustomCursor.Instance.moveTool.isMovingEntities);
		// The predicate keeps the drop more than 6 cells from where the mill stood, so the new
		// place is clearly apart from the old one.
		GridPos millDrop = InGame.AimAtValid(16, -16, p => !p.IsInRadius(millPos, 6));
		InGame.Click();
		// A second pick-up, made after the mill has been dropped.
		InGame.AimAt(pathPos.x, pathPos.z);
		InGame.Click();
		GridPos pathDrop = InGame.AimAtValid(-16, -16, p => !p.IsInRadius(pathPos, 6));
		InGame.Click();

		Assert.Equal(millDrop, mill.block.Position);
		// The same instance stands at the new cell, so the building was moved rather than rebuilt.
		Assert.Same(mill, BlockManager.Instance.GetBlock(millDrop).building);
		Assert.Null(BlockManager.Instance.GetBlock(millPos)?.building);
		Assert.Equal(pathDrop, path.block.Position);
		Assert.Null(BlockManager.Instance.GetBlock(pathPos)?.pathStructure);
		Assert.False(CustomCursor.Instance.moveTool.isMovingEntities);
	}

	[Fact]
	public void DropOnTheBaseIsRefusedAndTheBuildingStaysPickedUp()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		InGame.Choose(BuildCategoryType.Building, BuildingType.LumberMill);
		GridPos millPos = InGame.AimAtValid(16, 16);
		InGame.Click();
		Building mill = BlockManager.Instance.GetBlock(millPos).building;

		InGame.Choose(CursorTool.Move);
		InGame.AimAt(millPos.x, millPos.z);
		InGame.Click();
		GridPos basePos = InGame.BasePosition();
		InGame.AimAt(basePos.x, basePos.z);
		// Checked before clicking: merely aiming at the base already marks the drop invalid.
		Assert.Equal(SelectionResult.Invalid, CustomCursor.Instance.primaryAction.selectionResult);
		InGame.Click();

		Assert.True(CustomCursor.Instance.moveTool.isMovingEntities);
		// The refused click leaves the mill at its old position while it is still held.
		Assert.Equal(millPos, mill.block.Position);
		Assert.Equal(BuildingType.Base, BlockManager.Instance.GetBlock(basePos).building.type);
	}

	[Fact]
	public void ResourcesArePlacedInTheSandboxAndLockedInAGame()
	{
		EntityId tree = EntityId.FromNaturalResource(NaturalResource.Tree);
		NewGame.Create(MenuFunction.CreateDefault);
		InGame.Choose(BuildCategoryType.Resources, tree);
		// In a default game, choosing a resource does not give the admin placement action.
		Assert.IsNotType<CursorActionPlaceAdminResources>(CustomCursor.Instance.primaryAction);

		NewGame.Create(MenuFunction.CreateSandbox);
		InGame.Choose(BuildCategoryType.Resources, tree);
		GridPos target = InGame.AimAtValid(16, 16);
		InGame.Click();

		ItemSource placed = BlockManager.Instance.GetBlock(target).itemSource;
		Assert.Equal(ItemType.Wood, placed.item);
		// A resource placed this way is grown at once.
		Assert.True(placed.IsGrown());
	}
}
