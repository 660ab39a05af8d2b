using System.Linq;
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
		GameManager.Instance.AddToShared(Items((ItemType.GrainSeeds, 1), (ItemType.Water, 1), (ItemType.Fertilizer, 1)));
		GridPos basePos = Play.BasePosition();
		GridPos farm = Play.Place(BuildingType.Farm, basePos, 5);
		// The tile lies across the base from the farm, out of the farm's own reach.
		GridPos tile = Play.Place(StructureType.FarmTile, new GridPos(2 * basePos.x - farm.x, 0, 2 * basePos.z - farm.z), 0);

		foreach (FarmingAction action in new[] { FarmingAction.PlaceGrain, FarmingAction.ApplyWater, FarmingAction.ApplyFertilizer })
		{
			CustomCursor.Instance.TrySetCursor(action);
			Play.PointAt(tile);
			Play.Click();
		}
		ItemSource crop = BlockManager.Instance.GetBlock(tile).itemSource;
		Assert.Equal(ItemType.Grain, crop.item);
		Assert.False(crop.IsGrown());
		Assert.Equal(0, GameManager.Instance.sharedInventory.Count(ItemType.GrainSeeds) + GameManager.Instance.sharedInventory.Count(ItemType.Water) + GameManager.Instance.sharedInventory.Count(ItemType.Fertilizer));
		Assert.True(Play.RunUntil(crop.IsGrown, 2400));

		Play.Select(AgentManager.Instance.agents.OrderBy(a => (a.transform.position - tile.WorldVector).magnitude).First());
		Play.PointAt(tile);
		Play.RightClick();

		Assert.True(Play.RunUntil(() => GameManager.Instance.sharedInventory.Count(ItemType.Grain) > 0, 1800));
		Assert.Equal(0, crop.inventory.Count());
	}
}
