using System.Linq;
using Xunit;

/// <summary>Job 16: workers are placed and assigned, and carry out their behaviours along paths.</summary>
public class WorkerTests
{
	static ItemSource NearestGrown(ItemType item, GridPos from)
	{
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
		ItemSource tree = NearestGrown(ItemType.Wood, Play.BasePosition());
		int woodOnTree = tree.inventory.Count();
		GridPos stockpilePos = Play.Place(BuildingType.Stockpile, tree.block.Position, 3);
		Building stockpile = BlockManager.Instance.GetBlock(stockpilePos).building;
		int population = GameManager.Instance.populationCurrent;
		GridPos placed = Play.Place(ItemType.Worker, tree.block.Position, 1);
		ItemAgent worker = AgentManager.Instance.agents.Single(a => a.occupiedNode.position.Equals(placed));
		Assert.Equal(population + 1, GameManager.Instance.populationCurrent);

		Play.Select(worker);
		CustomCursor c = CustomCursor.Instance;
		Play.PointAt(tree.block.Position);
		c.OnActionDown(c.secondaryAction);
		Play.PointAt(stockpilePos);
		c.OnActionRelease(c.secondaryAction);

		Assert.True(Play.RunUntil(() => stockpile.inventory.Count(ItemType.Wood) > 0, 1800));
		Assert.True(tree.inventory.Count() < woodOnTree);
	}
}
