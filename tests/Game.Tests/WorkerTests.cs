/*
 * Tests workers in a default game, driven through CustomCursor's secondary action or
 * Play.RightClick and waited on with Play.RunUntil. The cases are a gather order from a tree to a
 * stockpile, assignment buttons held to a building's maximum, placement refused on occupied cells
 * and beyond the population maximum, a move followed by a drop-off, and waiting at a full base
 * without logging an error. NearestGrown finds the closest grown, non-overlay resource of an item
 * by world distance.
 */
using System.Linq;
using Xunit;

/// <summary>Job 16: workers are placed and assigned, and carry out their behaviours along paths.</summary>
public class WorkerTests
{
	static ItemSource NearestGrown(ItemType item, GridPos from)
	{
		// Scans every block and orders grown sources by distance from the given cell; First throws
		// when none exists.
		return BlockManager.Instance.blocks.Values
			.Select(b => b.itemSource)
			.Where(s => null != s && s.item == item && s.IsGrown() && !s.block.isOverlay)
			.OrderBy(s => (s.block.Position.WorldVector - from.WorldVector).magnitude)
			.First();
	}

	[Fact]
	public void PlacedWorkerWalksToATreeAndCarriesItsWoodToAStockpile()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		ItemSource tree = NearestGrown(ItemType.Wood, InGame.BasePosition());
		// The tree's stock is counted before work, so a smaller count later shows wood was taken
		// from it.
		int woodOnTree = tree.inventory.Count();
		GridPos stockpilePos = Play.Place(BuildingType.Stockpile, tree.block.Position, 3);
		Building stockpile = BlockManager.Instance.GetBlock(stockpilePos).building;
		int population = GameManager.Instance.populationCurrent;
		GridPos placed = Play.Place(ItemType.Worker, tree.block.Position, 1);
		// Single fails if no agent, or more than one, stands on the placed cell.
		ItemAgent worker = AgentManager.Instance.agents.Single(a => a.occupiedNode.position.Equals(placed));
		Assert.Equal(population + 1, GameManager.Instance.populationCurrent);

		Play.Select(worker);
		CustomCursor c = CustomCursor.Instance;
		Play.PointAt(tree.block.Position);
		// A secondary drag from the tree to the stockpile gives the gather-and-deliver order.
		c.OnActionDown(c.secondaryAction);
		Play.PointAt(stockpilePos);
		c.OnActionRelease(c.secondaryAction);

		bool walked = false;
		Assert.True(Play.RunUntil(() =>
		{
			// Records whether the worker ever left its starting cell, checked on every step since
			// it may come back there.
			walked |= !worker.occupiedNode.position.Equals(placed);
			return stockpile.inventory.Count(ItemType.Wood) > 0;
		}, 1800));
		Assert.True(walked);
		Assert.True(tree.inventory.Count() < woodOnTree);
	}

	[Fact]
	public void WorkerButtonsAssignWithinTheBuildingsMaximumAndCountInThePopulation()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		GridPos millPos = Play.Place(BuildingType.LumberMill, InGame.BasePosition(), 5);
		Building mill = BlockManager.Instance.GetBlock(millPos).building;
		CustomCursor.Instance.RevertToSelect();
		Play.PointAt(millPos);
		InGame.Click();
		WorkerAssignmentButton button = Menu.Instance.actionButtonPanel.GetComponentInChildren<WorkerAssignmentButton>();
		int population = GameManager.Instance.populationCurrent;
		int max = Crafting.GetCachedBuildingDef(BuildingType.LumberMill).maxWorkerCount;

		// Presses add max + 1 times, one more than allowed, so the extra press is shown to be
		// ignored.
		for (int i = 0; i <= max; i++)
		{
			button.OnAddButtonPressed();
		}
		Assert.Equal(max, mill.workersAssigned);
		// Each assigned worker counts in the population.
		Assert.Equal(population + max, GameManager.Instance.populationCurrent);
		// The add button is disabled at the maximum, and one removal enables it again.
		Assert.False(button.addButton.interactable);
		button.OnRemoveButtonPressed();
		Assert.Equal(max - 1, mill.workersAssigned);
		Assert.True(button.addButton.interactable);
	}

	[Fact]
	public void WorkersAreNotPlacedOnOccupiedCellsNorBeyondThePopulation()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		CustomCursor c = CustomCursor.Instance;
		ItemAgent other = AgentManager.Instance.agents.First();
		c.TrySetCursor(ItemType.Worker);
		Play.PointAt(other.transform.position);
		Assert.Equal(InvalidReason.Occupied, c.primaryAction.invalidReason);
		ItemSource tree = NearestGrown(ItemType.Wood, InGame.BasePosition());
		// TileActionResult checks a cell without moving the cursor; a tree's cell also counts as
		// occupied.
		Assert.Equal(InvalidReason.Occupied, c.primaryAction.TileActionResult(tree.block.Position));

		GameManager gm = GameManager.Instance;
		// Places workers until the population reaches its maximum.
		while (gm.populationCurrent < gm.populationMax)
		{
			Play.Place(ItemType.Worker, InGame.BasePosition(), 2);
		}
		int agents = AgentManager.Instance.agents.Count;
		c.TrySetCursor(ItemType.Worker);
		// FindValidCell aims at a valid cell, so the click below can only be refused because the
		// population is full.
		Play.FindValidCell(InGame.BasePosition(), 2);
		InGame.Click();
		Assert.Equal(agents, AgentManager.Instance.agents.Count);
		// The refused click adds no agent, and the population stays at its maximum.
		Assert.Equal(gm.populationMax, gm.populationCurrent);
	}

	[Fact]
	public void CommandedWorkerWalksToACellAndDeliversWhatItCarriesToABuilding()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		GridPos stockpilePos = Play.Place(BuildingType.Stockpile, InGame.BasePosition(), 5);
		Building stockpile = BlockManager.Instance.GetBlock(stockpilePos).building;
		ItemAgent worker = AgentManager.Instance.agents.First();
		worker.inventory.AddItem(ItemType.Stone, 3);
		Play.Select(worker);

		GridPos start = worker.occupiedNode.position;
		// Tries cells to the left of the worker, x − d at z + 1 for d from 2 to 7, until the
		// preview shows a move.
		for (int d = 2; d < 8; d++)
		{
			Play.PointAt(new GridPos(start.x - d, start.y, start.z + 1));
			if (CustomCursor.Instance.TargetingAction().derivedPreviewType == PreviewType.Move)
			{
				break;
			}
		}
		// The resolved cell is the destination the worker must reach.
		GridPos cell = CustomCursor.Instance.highlightedActionPos;
		Assert.Equal(PreviewType.Move, CustomCursor.Instance.TargetingAction().derivedPreviewType);
		Play.RightClick();
		Assert.True(Play.RunUntil(() => worker.occupiedNode.position.Equals(cell), 600));

		Play.PointAt(stockpilePos);
		Assert.Equal(PreviewType.ItemDropoff, CustomCursor.Instance.TargetingAction().derivedPreviewType);
		Play.RightClick();
		Assert.True(Play.RunUntil(() => stockpile.inventory.Count(ItemType.Stone) == 3, 1200));
		// All 3 stone was delivered, leaving the worker empty.
		Assert.Equal(0, worker.inventory.Count());
	}

	[Fact]
	public void AWorkerAtAFullBaseWaitsWithoutAnErrorAndDeliversWhatFitsOnceThereIsRoom()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		GridPos basePos = InGame.BasePosition();
		Building baseBuilding = BlockManager.Instance.GetBlock(basePos).building;
		// Fills the base with wood up to its remaining capacity, so it has no room for more.
		BuildingSteps.Deliver(baseBuilding, ItemType.Wood, baseBuilding.inventory.RemainingItemCapacity(ItemType.Wood, SlotFilter.None));
		ItemAgent worker = AgentManager.Instance.agents.First();
		worker.inventory.AddItem(ItemType.Wood, 3);
		Play.Select(worker);
		Play.PointAt(basePos);
		Assert.Equal(PreviewType.ItemDropoff, CustomCursor.Instance.TargetingAction().derivedPreviewType);

		// Collects errors logged while the steps inside run.
		string errors = Play.ErrorsLoggedBy(() =>
		{
			Play.RightClick();
			UnityEngine.EngineLoop.Run(600);
			// After 600 frames the worker still holds all 3 wood, so it waited instead of dropping
			// them.
			Assert.Equal(3, worker.inventory.Count(ItemType.Wood));

			baseBuilding.inventory.RemoveItem(ItemType.Wood, 2);
			// Notifies the base that wood was taken out, freeing room for 2.
			baseBuilding.OnInventoryChanged(InventoryChangeMode.Remove);
			// 2 of the 3 wood fit; 1 stays with the worker.
			Assert.True(Play.RunUntil(() => worker.inventory.Count(ItemType.Wood) == 1, 600));
			UnityEngine.EngineLoop.Run(60);
		});
		Assert.Equal(1, worker.inventory.Count(ItemType.Wood));
		Assert.Equal(0, baseBuilding.inventory.RemainingItemCapacity(ItemType.Wood, SlotFilter.None));
		// The base is full again, and waiting at it logged no unexpected error.
		Assert.DoesNotContain("Unexpected error", errors);
	}
}
