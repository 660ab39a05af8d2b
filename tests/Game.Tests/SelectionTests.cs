using Xunit;

/// <summary>Job 24: selecting and inspecting, copying and pasting groups, and the hotbar.</summary>
public class SelectionTests
{
	/// <summary>Places the building right beside the other (3 cells away on an axis) where it can.</summary>
	static GridPos PlaceBeside(BuildingType type, GridPos other)
	{
		CustomCursor.Instance.TrySetCursor(type);
		foreach ((int dx, int dz) in new[] { (3, 0), (-3, 0), (0, 3), (0, -3) })
		{
			Play.PointAt(new GridPos(other.x + dx, 0, other.z + dz));
			if (CustomCursor.Instance.primaryAction.selectionResult == SelectionResult.Valid)
			{
				GridPos cell = CustomCursor.Instance.highlightedActionPos;
				Play.Click();
				return cell;
			}
		}
		return Play.Place(type, other, 3);
	}

	[Fact]
	public void GroupSelectedWithTheBlockToolIsPastedElsewhereAtItsCost()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		GridPos basePos = Play.BasePosition();
		GridPos first = Play.Place(BuildingType.Stockpile, new GridPos(basePos.x + 5, 0, basePos.z), 0);
		GridPos second = PlaceBeside(BuildingType.Stockpile, first);
		int wood = GameManager.Instance.sharedInventory.Count(ItemType.Wood);

		CustomCursor c = CustomCursor.Instance;
		c.TrySetCursor(CursorTool.SelectBlock);
		Play.PointAt(first);
		c.OnActionDown(c.primaryAction);
		Play.PointAt(second);
		c.OnActionRelease(c.primaryAction);
		Assert.Contains(BlockManager.Instance.GetBlock(first).building, c.selectedWorldEntities.worldEntities);
		Assert.Contains(BlockManager.Instance.GetBlock(second).building, c.selectedWorldEntities.worldEntities);

		GridPos anchor = c.selectedWorldEntities.GetBase();
		c.CopyCurrentSelectionWithoutWorkers();
		GridPos pasted = Play.FindValidCell(first, 3);
		Play.Click();

		Assert.Equal(4, BuildingManager.Instance.NumBuildingsOfType(BuildingType.Stockpile));
		Assert.Equal(BuildingType.Stockpile, BlockManager.Instance.GetBlock(pasted.Offset(first.Minus(anchor))).building.type);
		Assert.Equal(wood - 2 * 5, GameManager.Instance.sharedInventory.Count(ItemType.Wood));
	}
}
