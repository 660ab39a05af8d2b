/*
 * Tests the terrain tools in a default game. The cases are raising, lowering and flattening
 * columns; refusals under a building and beyond the stone held; placing water; cutting and
 * regrowing grass; and buying land chunks with gold. Column reads a cell's terrain column, and
 * heights are compared through its globalMin and globalMax in steps of GridPos.blockHeight. Work
 * cells come from InGame.ClearLevelRow, offset along x to pick neighbours in that row.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Job 14: raising, lowering and flattening the ground, water, grass, and buying land.</summary>
public class TerrainTests
{
	private static TerrainColumn Column(GridPos p)
	{
		return BlockManager.Instance.GetTerrain(p.x, p.z);
	}

	[Fact]
	public void RaisedGroundIsOneBlockHigherAndCostsTwoStone()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GridPos cell = InGame.ClearLevelRow(3).Offset(new GridPos(1, 0, 0));
		// On a level cell the max equals the min, so one raise must put both at height plus one
		// block height.
		float height = Column(cell).globalMax;
		int stone = InGame.Held(ItemType.Stone);

		InGame.Choose(CursorTool.BlockUp);
		Assert.Equal(cell, InGame.AimAt(cell.x, cell.z));
		InGame.Click();

		Assert.Equal(height + GridPos.blockHeight, Column(cell).globalMin);
		Assert.Equal(height + GridPos.blockHeight, Column(cell).globalMax);
		// One raised column costs 2 stone.
		Assert.Equal(stone - 2, InGame.Held(ItemType.Stone));
	}

	[Fact]
	public void LoweredGroundSinksABlockAndAFlattenedSlopeMeetsTheRaisedGround()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GridPos row = InGame.ClearLevelRow(5);
		GridPos lowered = row.Offset(new GridPos(1, 0, 0));
		GridPos raised = row.Offset(new GridPos(3, 0, 0));
		GridPos slope = row.Offset(new GridPos(4, 0, 0));
		float height = Column(row).globalMax;

		InGame.Choose(CursorTool.BlockDown);
		InGame.AimAt(lowered.x, lowered.z);
		InGame.Click();
		InGame.Choose(CursorTool.BlockUp);
		InGame.AimAt(raised.x, raised.z);
		InGame.Click();
		// Raising blends the neighbours' near edges up, so the next column slopes.
		Assert.True(Column(slope).globalMax > Column(slope).globalMin);
		InGame.Choose(CursorTool.FlattenUp);
		InGame.AimAt(slope.x, slope.z);
		InGame.Click();

		// Lowering drops the column's top by exactly one block height.
		Assert.Equal(height - GridPos.blockHeight, Column(lowered).globalMax);
		// FlattenUp lifts the slope's low edge to the raised level, leaving min and max equal.
		Assert.Equal(height + GridPos.blockHeight, Column(slope).globalMin);
		Assert.Equal(height + GridPos.blockHeight, Column(slope).globalMax);
	}

	[Fact]
	public void TerrainWorkIsRefusedBeyondTheStoneHeldAndUnderABuilding()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		InGame.Choose(BuildCategoryType.Building, BuildingType.LumberMill);
		GridPos mill = InGame.AimAtValid(16, 16);
		InGame.Click();
		// The row is picked after the mill stands, so it lies on ground the mill does not cover.
		GridPos cell = InGame.ClearLevelRow(3).Offset(new GridPos(1, 0, 0));
		float height = Column(cell).globalMax;
		float millHeight = Column(mill).globalMax;
		int stone = InGame.Held(ItemType.Stone);

		InGame.Choose(CursorTool.BlockUp);
		InGame.AimAt(mill.x, mill.z);
		// Raising under the mill is refused, leaving its column height unchanged.
		InGame.Click();
		Assert.Equal(millHeight, Column(mill).globalMax);
		// The widest tool raises 11 by 11 columns: more stone than a new game has.
		CustomCursor.Instance.ModifyToolSize(5);
		InGame.AimAt(cell.x, cell.z);
		// The refusal is all or nothing: the aimed column keeps its height and no stone is spent.
		InGame.Click();

		Assert.Equal(height, Column(cell).globalMax);
		Assert.Equal(stone, InGame.Held(ItemType.Stone));
		// The refusal shows the can-not-afford reason to the player.
		Assert.Equal(TextDisplay.LabelForInvalidReason(InvalidReason.CanNotAfford), Menu.Instance.playerMessagePanel.messageLabel.text);
	}

	[Fact]
	public void WaterToolMakesWaterWhereItPoints()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GridPos cell = InGame.ClearLevelRow(1);

		InGame.Choose(CursorTool.Water);
		Assert.Equal(cell, InGame.AimAt(cell.x, cell.z));
		InGame.Click();

		Assert.NotNull(WaterManager.Instance.GetWater(cell));
	}

	[Fact]
	public void GrassIsCutAndGrownAgain()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		GridPos cell = InGame.ClearLevelRow(1);
		TerrainContainer container = TerrainManager.GetContainerForGlobalCoord(cell.x, cell.z);
		// Grass is indexed in container-local coordinates: the global cell minus the container's
		// minimum. For example, x 37 in a container starting at 32 gives local x 5.
		int localX = cell.x - container.minGridPosCoord.x;
		int localZ = cell.z - container.minGridPosCoord.z;

		InGame.Choose(CursorTool.CutGrass);
		InGame.AimAt(cell.x, cell.z);
		InGame.Click();
		// Cutting leaves no grass on the cell.
		Assert.Equal(0, container.GetGrassAmount(localX, localZ));
		InGame.Choose(CursorTool.GrowGrass);
		InGame.AimAt(cell.x, cell.z);
		InGame.Click();

		Assert.True(container.GetGrassAmount(localX, localZ) > 0);
	}

	[Fact]
	public void BoughtLandIsOwnedAndTheNextPieceCostsMoreThanIsLeft()
	{
		NewGame.Create(MenuFunction.CreateDefault);
		// A new game holds 100 gold, which the first chunk uses up.
		Assert.Equal(100, InGame.Held(ItemType.Gold));
		Assert.False(TerrainManager.HasPurchased(40, 5));

		// In selection mode, pointing at land for sale shows its price; a click on it buys.
		InGame.AimAt(40, 5);
		TerrainPurchasePanel panel = Menu.Instance.terrainPurchasePanel;
		Assert.True(panel.gameObject.activeSelf);
		EventSystem.Click(panel.gameObject);
		// One frame lets the click's purchase take effect.
		EngineLoop.RunFrame();
		Assert.True(TerrainManager.HasPurchased(40, 5));
		Assert.Equal(0, InGame.Held(ItemType.Gold));

		InGame.AimAt(-40, 5);
		// The next chunk costs 200 gold, more than the 0 left, so the click below is refused.
		Assert.Equal(200, panel.costGrid.displayedCost.Count(ItemType.Gold));
		EventSystem.Click(panel.gameObject);
		EngineLoop.RunFrame();
		Assert.False(TerrainManager.HasPurchased(-40, 5));
		// Only the first purchase is counted.
		Assert.Equal(1, TerrainManager.Instance.chunksPurchased);
	}
}
