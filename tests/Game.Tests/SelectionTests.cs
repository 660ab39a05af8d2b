/*
 * Exercises selection and copying with CustomCursor driven directly. The tests select two
 * stockpiles with a block-tool drag, copy them and paste them for their cost. They show the
 * selection panel for a worker and a tree and hide it on bare ground, and they store, activate and
 * toggle hotbar slots. PlaceBeside tries the four cells 3 away from a building along x and z
 * before falling back to Play.Place near it.
 */
using System.Linq;
using Xunit;

/// <summary>Job 24: selecting and inspecting, copying and pasting groups, and the hotbar.</summary>
public class SelectionTests
{
	/// <summary>Places the building right beside the other (3 cells away on an axis) where it can.</summary>
	static GridPos PlaceBeside(BuildingType type, GridPos other)
	{
		CustomCursor.Instance.TrySetCursor(type);
		// Tries +x, -x, +z and -z in that order; the first cell the cursor marks Valid is used.
		foreach ((int dx, int dz) in new[] { (3, 0), (-3, 0), (0, 3), (0, -3) })
		{
			Play.PointAt(new GridPos(other.x + dx, 0, other.z + dz));
			if (CustomCursor.Instance.primaryAction.selectionResult == SelectionResult.Valid)
			{
				// The highlighted cell is read before clicking; it is the cell the cursor resolved
				// and may differ from the one pointed at.
				GridPos cell = CustomCursor.Instance.highlightedActionPos;
				InGame.Click();
				return cell;
			}
		}
		// Falls back only when none of the four neighbours is valid.
		return Play.Place(type, other, 3);
	}

	[Fact]
	public void GroupSelectedWithTheBlockToolIsPastedElsewhereAtItsCost()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		GridPos basePos = InGame.BasePosition();
		GridPos first = Play.Place(BuildingType.Stockpile, new GridPos(basePos.x + 5, 0, basePos.z), 0);
		GridPos second = PlaceBeside(BuildingType.Stockpile, first);
		// Wood is counted after both stockpiles exist, so the later drop measures only the paste.
		int wood = GameManager.Instance.sharedInventory.Count(ItemType.Wood);

		CustomCursor c = CustomCursor.Instance;
		c.TrySetCursor(CursorTool.SelectBlock);
		Play.PointAt(first);
		// Pressing on one stockpile and releasing on the other drags a block selection across
		// both.
		c.OnActionDown(c.primaryAction);
		Play.PointAt(second);
		c.OnActionRelease(c.primaryAction);
		Assert.Contains(BlockManager.Instance.GetBlock(first).building, c.selectedWorldEntities.worldEntities);
		Assert.Contains(BlockManager.Instance.GetBlock(second).building, c.selectedWorldEntities.worldEntities);

		// The pasted group is laid out relative to this anchor cell of the selection.
		GridPos anchor = c.selectedWorldEntities.GetBase();
		c.CopyCurrentSelectionWithoutWorkers();
		GridPos pasted = Play.FindValidCell(first, 3);
		InGame.Click();

		Assert.Equal(4, BuildingManager.Instance.NumBuildingsOfType(BuildingType.Stockpile));
		// The copy of the first stockpile is expected at the paste cell shifted by the first
		// stockpile's offset from the anchor.
		Assert.Equal(BuildingType.Stockpile, BlockManager.Instance.GetBlock(pasted.Offset(first.Minus(anchor))).building.type);
		// Two originals plus two pasted make 4 stockpiles. The paste costs 2 × 5 = 10 wood.
		Assert.Equal(wood - 2 * 5, GameManager.Instance.sharedInventory.Count(ItemType.Wood));
	}

	[Fact]
	public void SelectionPanelShowsTheSelectedWorkerOrResourceWithItsItemsAndHidesOnBareGround()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		SelectionPanel panel = Menu.Instance.selectionPanel;
		ItemAgent worker = AgentManager.Instance.agents.First();
		worker.inventory.AddItem(ItemType.Stone, 3);
		Play.Select(worker);
		Assert.True(panel.IsShowing(worker));
		// The count label starts with "3/", meaning the 3 stone the worker carries out of its
		// capacity.
		Assert.Contains(panel.GetComponentsInChildren<InventoryGridItem>(), row => row.loadedItem == ItemType.Stone && row.countLabel.text.StartsWith("3/"));

		ItemSource tree = BlockManager.Instance.blocks.Values.Select(b => b.itemSource)
			.First(s => null != s && s.item == ItemType.Wood && s.IsGrown() && !s.block.isOverlay);
		Play.PointAt(tree.block.Position);
		InGame.Click();
		Assert.True(panel.IsShowing(tree));
		Assert.Contains(panel.GetComponentsInChildren<InventoryGridItem>(), row => row.loadedItem == ItemType.Wood);

		GridPos basePos = InGame.BasePosition();
		// Steps diagonally away from the base, d from 2 to 11, until the cursor no longer targets
		// a highlight object. If none is found, it clicks at the last cell tried.
		for (int d = 2; d < 12 && CustomCursor.Instance.highlightedTarget.IsTargetingPrimaryHighlightObject(); d++)
		{
			Play.PointAt(new GridPos(basePos.x + d, 0, basePos.z + d));
		}
		InGame.Click();
		Assert.False(panel.IsVisible());
		Assert.False(CustomCursor.Instance.selectedWorldEntities.isAssigned);
	}

	[Fact]
	public void HotbarSlotKeepsTheCursorObjectAndTogglesItOnTheCursor()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		Play.AcceptNotices();
		CustomCursor c = CustomCursor.Instance;
		HotbarPanel hotbar = Menu.Instance.hotbarPanel;
		// Shift with a number key: the cursor's object goes into the slot and the hotbar's record.
		c.TrySetCursor(BuildingType.Stockpile);
		// Setting the slot and then storing it writes the cursor's object into both the slot and
		// the active config record.
		hotbar.SetHotbarNum(3, c.primaryAction.Value());
		hotbar.StoreHotbarNum(3);
		// Clearing the cursor first makes the activation below show that the slot itself sets the
		// building.
		c.RevertToSelect();
		Assert.Equal(BuildingType.Stockpile, hotbar.activeConfigRecord.items[3]);

		hotbar.ActivateHotbarNum(3);
		Assert.Equal(BuildingType.Stockpile, c.cursorBuildingType);
		// Activating the same slot again toggles the cursor back to Select.
		hotbar.ActivateHotbarNum(3);
		Assert.Equal(CursorTool.Select, c.cursorTool);

		// A slot holding what is still locked leaves the cursor selecting.
		hotbar.SetHotbarNum(4, BuildingType.Market);
		hotbar.ActivateHotbarNum(4);
		Assert.Equal(CursorTool.Select, c.cursorTool);
	}
}
