/*
 * Tests unlock the needed research and give the shared inventory seeds, water or fertilizer with
 * Items. They place a farm or forester and its planting structures, then set the cursor to a
 * farming action and click the target cell. Growth and harvesting are awaited with Play.RunUntil
 * under a cap; it returns false when the cap passes, so a stalled crop fails the assertion instead
 * of hanging. FarmWithPlantedGrain gives the last two tests a farm with a fully tended grain tile
 * beside it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Job 15: farming actions plant crops on their planting structures; grown crops are harvested.</summary>
public class FarmingTests
{
	static ItemList Items(params (ItemType type, int count)[] items)
	{
		ItemList list = new ItemList();
		foreach ((ItemType type, int count) in items)
		{
			list.AddItem(type, count);
		}
		return list;
	}

	[Fact]
	public void GrainPlantedOnAFarmTileGrowsAndAWorkerHarvestsItIntoTheBase()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		Research.SetCompleted(ItemType.KnowledgeFarming);
		// One of each is given, and the three actions must use all of them; the sum checked later
		// is zero.
		GameManager.Instance.AddToShared(Items((ItemType.GrainSeeds, 1), (ItemType.Water, 1), (ItemType.Fertilizer, 1)));
		GridPos basePos = InGame.BasePosition();
		GridPos farm = Play.Place(BuildingType.Farm, basePos, 5);
		// The tile lies across the base from the farm, out of the farm's own reach.
		GridPos tile = Play.Place(StructureType.FarmTile, new GridPos(2 * basePos.x - farm.x, 0, 2 * basePos.z - farm.z), 0);

		foreach (FarmingAction action in new[] { FarmingAction.PlaceGrain, FarmingAction.ApplyWater, FarmingAction.ApplyFertilizer })
		{
			CustomCursor.Instance.TrySetCursor(action);
			Play.PointAt(tile);
			InGame.Click();
		}
		ItemSource crop = BlockManager.Instance.GetBlock(tile).itemSource;
		Assert.Equal(ItemType.Grain, crop.item);
		Assert.False(crop.IsGrown());
		Assert.Equal(0, GameManager.Instance.sharedInventory.Count(ItemType.GrainSeeds) + GameManager.Instance.sharedInventory.Count(ItemType.Water) + GameManager.Instance.sharedInventory.Count(ItemType.Fertilizer));
		Assert.True(Play.RunUntil(crop.IsGrown, 2400));

		// The agent nearest the tile is selected, and a right-click on the grown crop sends it to
		// harvest.
		Play.Select(AgentManager.Instance.agents.OrderBy(a => (a.transform.position - tile.WorldVector).magnitude).First());
		Play.PointAt(tile);
		Play.RightClick();

		Assert.True(Play.RunUntil(() => GameManager.Instance.sharedInventory.Count(ItemType.Grain) > 0, 1800));
		// The harvested grain reaches the shared inventory and the crop keeps none.
		Assert.Equal(0, crop.inventory.Count());
	}

	[Fact]
	public void AreaPlantingChargesEachFarmTileItPlantsAndPlantsNothingWhenUnaffordable()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		Research.SetCompleted(ItemType.KnowledgeFarming);
		GridPos farm = Play.Place(BuildingType.Farm, InGame.BasePosition(), 5);
		GridPos first = Play.Place(StructureType.FarmTile, farm, 3);
		GridPos second = Play.Place(StructureType.FarmTile, first, 1);
		GameManager.Instance.AddToShared(Items((ItemType.GrainSeeds, 1)));

		CustomCursor c = CustomCursor.Instance;
		c.TrySetCursor(FarmingAction.PlaceGrain);
		// At tool size 1 the area covers both tiles, so the cost shows two seeds; with one seed
		// held the click plants neither tile.
		c.ModifyToolSize(1);
		Play.PointAt(first);
		Assert.Equal(2, c.primaryAction.totalBuildCost.Count(ItemType.GrainSeeds));
		InGame.Click();
		Assert.Null(BlockManager.Instance.GetBlock(first).itemSource);
		Assert.Null(BlockManager.Instance.GetBlock(second).itemSource);

		GameManager.Instance.AddToShared(Items((ItemType.GrainSeeds, 2)));
		EngineLoop.RunFrame();
		InGame.Click();
		Assert.Equal(ItemType.Grain, BlockManager.Instance.GetBlock(first).itemSource.item);
		Assert.Equal(ItemType.Grain, BlockManager.Instance.GetBlock(second).itemSource.item);
		// Three seeds are held, two are spent on the two tiles, and one is left.
		Assert.Equal(1, GameManager.Instance.sharedInventory.Count(ItemType.GrainSeeds));
		// Planted cells are no longer charged, nor planted again.
		Play.PointAt(first);
		Assert.Equal(0, c.primaryAction.totalBuildCost.Count(ItemType.GrainSeeds));
		Assert.Equal(InvalidReason.Occupied, FarmingActionTool.FarmingResult(FarmingAction.PlaceGrain, first));
	}

	[Fact]
	public void EachCropNeedsItsOwnPlantingStructureAndTendingFillsATileOnce()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		Research.SetCompleted(ItemType.KnowledgeFarming);
		Research.SetCompleted(ItemType.KnowledgeForestry);
		GridPos farm = Play.Place(BuildingType.Farm, InGame.BasePosition(), 5);
		GridPos tile = Play.Place(StructureType.FarmTile, farm, 3);
		// A valid cell next to the tile that has no farm tile on it.
		GridPos bare = Play.FindValidCell(tile, 1);

		Assert.Equal(InvalidReason.RequiresFarmTile, FarmingActionTool.FarmingResult(FarmingAction.PlaceGrain, bare));
		Assert.Equal(InvalidReason.RequiresFarmTile, FarmingActionTool.FarmingResult(FarmingAction.ApplyWater, bare));
		Assert.Equal(InvalidReason.RequiresTreePlanter, FarmingActionTool.FarmingResult(FarmingAction.PlaceWood, tile));
		Assert.Equal(InvalidReason.None, FarmingActionTool.FarmingResult(FarmingAction.ApplyWater, tile));

		GameManager.Instance.AddToShared(Items((ItemType.Water, 2)));
		CustomCursor.Instance.TrySetCursor(FarmingAction.ApplyWater);
		Play.PointAt(tile);
		InGame.Click();
		// One water click fills the tile, so the second click is refused and takes nothing: of the
		// two water given, one is left.
		Assert.Equal(InvalidReason.AlreadyFull, FarmingActionTool.FarmingResult(FarmingAction.ApplyWater, tile));
		InGame.Click();
		Assert.Equal(1, GameManager.Instance.sharedInventory.Count(ItemType.Water));
	}

	[Fact]
	public void TreeSeedsPlantedOnATreePlanterGrowForTheForesterBeside()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		Research.SetCompleted(ItemType.KnowledgeForestry);
		GridPos foresterPos = Play.Place(BuildingType.Forester, InGame.BasePosition(), 5);
		GridPos planter = Play.Place(StructureType.TreePlanter, foresterPos, 2);
		GameManager.Instance.AddToShared(Items((ItemType.TreeSeeds, 1)));

		CustomCursor.Instance.TrySetCursor(FarmingAction.PlaceWood);
		Play.PointAt(planter);
		InGame.Click();

		ItemSource tree = BlockManager.Instance.GetBlock(planter).itemSource;
		Assert.Equal(ItemType.Wood, tree.item);
		Assert.True(tree.growSpeed > 0f);
		Assert.Equal(0, GameManager.Instance.sharedInventory.Count(ItemType.TreeSeeds));
		// The tree is linked to the forester as one of its item sources.
		Assert.Contains(tree, BlockManager.Instance.GetBlock(foresterPos).building.linkedItemSources.childEntities);
	}

	/// <summary>
	/// A Farm with a planted, watered and fertilized grain crop on a tile in its reach. The crop's
	/// yield is drawn at random when it is planted, so the draw is seeded to be the same every run.
	/// </summary>
	static (Building farm, ItemSource crop) FarmWithPlantedGrain()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		Research.SetCompleted(ItemType.KnowledgeFarming);
		GameManager.Instance.AddToShared(Items((ItemType.GrainSeeds, 1), (ItemType.Water, 1), (ItemType.Fertilizer, 1)));
		GridPos farmPos = Play.Place(BuildingType.Farm, InGame.BasePosition(), 5);
		GridPos tile = Play.Place(StructureType.FarmTile, farmPos, 2);
		// The seed is set just before planting, where the yield is drawn.
		Random.InitState(1);
		foreach (FarmingAction action in new[] { FarmingAction.PlaceGrain, FarmingAction.ApplyWater, FarmingAction.ApplyFertilizer })
		{
			CustomCursor.Instance.TrySetCursor(action);
			Play.PointAt(tile);
			InGame.Click();
		}
		return (BlockManager.Instance.GetBlock(farmPos).building, BlockManager.Instance.GetBlock(tile).itemSource);
	}

	[Fact]
	public void AFarmHarvestsAGrownLinkedTileIntoItsOwnInventoryOverGameTime()
	{
		(Building farm, ItemSource crop) = FarmWithPlantedGrain();
		Assert.Contains(crop, farm.linkedItemSources.childEntities);
		// The farm has exactly one assigned recipe, and it farms grain.
		Assert.Equal(RecipeType.FarmGrain, farm.currentlyAssignedRecipes.Single().type);

		Assert.True(Play.RunUntil(crop.IsGrown, 2400));
		int grown = crop.inventory.Count();
		Assert.True(Play.RunUntil(() => farm.inventory.Count(ItemType.Grain) > 0, 2400));
		// The grown amount is only split between the crop and the farm; none is lost.
		Assert.Equal(grown, crop.inventory.Count() + farm.inventory.Count(ItemType.Grain));
	}

	[Fact]
	public void AFarmTakesFromItsTileOnlyTheGrainThatItsOutputSlotHasRoomFor()
	{
		(Building farm, ItemSource crop) = FarmWithPlantedGrain();
		int room = farm.inventory.RemainingItemCapacity(ItemType.Grain, SlotFilter.ExcludeInput);
		// The output is filled to one below full: with room for 20 grain, 19 are delivered.
		BuildingSteps.Deliver(farm, ItemType.Grain, room - 1);

		Assert.True(Play.RunUntil(crop.IsGrown, 2400));
		int grown = crop.inventory.Count();
		Assert.True(grown > 1);
		Assert.True(Play.RunUntil(() => farm.inventory.RemainingItemCapacity(ItemType.Grain, SlotFilter.ExcludeInput) == 0, 2400));
		// The farm takes exactly the one grain it had room for; growing more than one ensures some
		// stays on the tile.
		Assert.Equal(grown - 1, crop.inventory.Count());
		Assert.Equal(ProductionState.OutputFull, farm.currentlyAssignedRecipes.Single().productionState);
	}
}
