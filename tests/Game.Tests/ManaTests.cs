using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Job 21: a diffuser sends pipe items through a mana pipe in the mana overlay layer to a
/// connector over another building, whose mana meter they charge.
/// </summary>
public class ManaTests
{
	[Fact]
	public void PipedManaFromADiffuserChargesAnInfuser()
	{
		Network n = BuildNetwork();
		n.diffuser.inventory.AddItem(ItemType.PurifiedMana, 1, SlotFilter.None);
		n.diffuser.OnInventoryChanged(InventoryChangeMode.Add);

		RunSeconds(10.5f);

		// One diffusion sends out two pipe items through the one connector, a quarter each.
		Assert.Equal(0, n.diffuser.inventory.Count(ItemType.PurifiedMana));
		Assert.Equal(0.5f, n.infuser.progressValueManaPower.currentValue, 3);
		Assert.Empty(PipeItems());
	}

	[Fact]
	public void SwitchedOffConnectorsHoldBackTheFlow()
	{
		Network n = BuildNetwork();
		Structure counter = PlaceLogic(StructureType.LogicFunctionCounter, n.diffuser);
		n.source.logicStructure.LinkStructure(counter.logicStructure);
		// The ActivateBlock key over the infuser's connector switches it off.
		CustomCursor.Instance.highlightedTarget.Load(n.destination.gameObject, n.destination.block.Position);
		CustomCursor.Instance.TryActivateCurrent();
		Assert.False(n.destination.IsActive());
		n.diffuser.inventory.AddItem(ItemType.PurifiedMana, 1, SlotFilter.None);
		n.diffuser.OnInventoryChanged(InventoryChangeMode.Add);

		RunSeconds(10.5f);
		Assert.Equal(0f, n.infuser.progressValueManaPower.currentValue);
		Assert.Equal(2, PipeItems().Count());
		// The source connector's logic output tells of the items it let out.
		float sent = counter.logicStructure.currentValue;
		Assert.True(sent > 0f);

		n.destination.logicStructure.ManuallyActivate();
		RunSeconds(3.5f);
		Assert.Equal(0.5f, n.infuser.progressValueManaPower.currentValue, 3);

		// A switched-off source connector lets nothing out.
		n.source.logicStructure.ManuallyActivate();
		n.diffuser.inventory.AddItem(ItemType.PurifiedMana, 1, SlotFilter.None);
		n.diffuser.OnInventoryChanged(InventoryChangeMode.Add);
		RunSeconds(6f);
		Assert.Equal(ProductionState.OutputFull, n.diffuser.currentlyAssignedRecipes[0].productionState);
		Assert.Empty(PipeItems());
		Assert.Equal(sent, counter.logicStructure.currentValue);
	}

	[Fact]
	public void PipeItemsOnTheirWayArriveAfterSaveAndResume()
	{
		Network n = BuildNetwork();
		n.diffuser.inventory.AddItem(ItemType.PurifiedMana, 1, SlotFilter.None);
		n.diffuser.OnInventoryChanged(InventoryChangeMode.Add);
		RunSeconds(6f);
		Assert.Equal(2, PipeItems().Count());
		Assert.Equal(0f, n.infuser.progressValueManaPower.currentValue);
		GridPos infuserPos = n.infuser.block.Position;
		Assert.True(FileManager.SaveGameFileAs("mana on its way", FileType.SaveFile, false));

		InGame.ResumeLastGame();
		Building infuser = BlockManager.Instance.GetBlock(infuserPos).building;
		Assert.NotSame(n.infuser, infuser);
		Assert.Equal(new[] { 1f, 1f }, PipeItems().Select(m => m.chargeRemaining));

		RunSeconds(5f);
		Assert.Equal(0.5f, infuser.progressValueManaPower.currentValue, 3);
		Assert.Empty(PipeItems());
	}

	class Network
	{
		public Building diffuser;
		public Building infuser;
		public ManaConnector source;
		public ManaConnector destination;
	}

	/// <summary>
	/// A diffuser and an infuser on level ground, and in the mana layer a pipe from a connector
	/// over the diffuser's east side to a connector over the infuser's west side.
	/// </summary>
	static Network BuildNetwork()
	{
		InGame.Start();

		BlockManager bm = BlockManager.Instance;
		GridPos d = FlatSite(out GridPos i);
		Network n = new Network();
		n.diffuser = bm.CreateBuildingFromCursor(BuildingType.Diffuser, d, 0);
		n.infuser = bm.CreateBuildingFromCursor(BuildingType.Infuser, i, 0);

		// The pipe is dragged east, as the cursor plans it.
		CustomCursor c = CustomCursor.Instance;
		c.pathPlannerItems.Clear();
		for (int x = d.x + 1; x <= i.x - 1; x++)
		{
			PathPlannerItem item = new PathPlannerItem();
			item.type = StructureType.ManaPipe;
			item.position = new GridPos(x, GridPos.manaLayer, d.z);
			item.facingDir = GridData.dirE;
			item.pathDir = 1;
			item.layerResult = StructureLayerResult.DefaultValid;
			item.inletDir = x == d.x + 1 ? MoveDir.None : MoveDir.W;
			item.outletDir = x == i.x - 1 ? MoveDir.None : MoveDir.E;
			c.pathPlannerItems.Add(item);
		}
		bm.CreateStructurePathFromCursor();
		c.pathPlannerItems.Clear();

		StructureLayerResult result;
		n.source = (ManaConnector)bm.CreateStructureFromCursor(StructureType.ManaConsumer, new GridPos(d.x + 1, GridPos.manaLayer, d.z), GridData.dirE, 0, out result);
		n.destination = (ManaConnector)bm.CreateStructureFromCursor(StructureType.ManaConsumer, new GridPos(i.x - 1, GridPos.manaLayer, d.z), GridData.dirE, 0, out result);
		bm.ProcessMetadataQueue();
		Assert.Same(n.diffuser, n.source.sourceBuilding);
		Assert.Same(n.infuser, n.destination.destinationBuilding);
		return n;
	}

	/// <summary>Two free, dry 3x3 sites of one height each, their centres 6 apart east-west (maps are random).</summary>
	static GridPos FlatSite(out GridPos east)
	{
		for (int r = 4; r < 60; r++)
		{
			for (int x = -r; x <= r; x++)
			{
				for (int z = -r; z <= r; z++)
				{
					int y, y2;
					if (IsFlat(x, z, out y) && IsFlat(x + 6, z, out y2))
					{
						east = new GridPos(x + 6, y2, z);
						return new GridPos(x, y, z);
					}
				}
			}
		}
		throw new System.InvalidOperationException("no flat site");
	}

	static bool IsFlat(int cx, int cz, out int y)
	{
		BlockManager bm = BlockManager.Instance;
		y = bm.GetTerrainGlobalMinY(cx, cz);
		for (int x = cx - 1; x <= cx + 1; x++)
		{
			for (int z = cz - 1; z <= cz + 1; z++)
			{
				GridPos p = new GridPos(x, y, z);
				NavData node = NavManager.Instance.GetData(p);
				if (bm.GetTerrainGlobalMinY(x, z) != y || bm.GetBlock(p) != null || node == null || node.CurrentNavModifier() != NavModifier.None)
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>A logic block on free ground beside the building.</summary>
	static Structure PlaceLogic(StructureType type, Building near)
	{
		BlockManager bm = BlockManager.Instance;
		GridPos c = near.block.Position;
		for (int x = c.x - 3; x <= c.x + 3; x++)
		{
			for (int z = c.z - 4; z <= c.z + 4; z += 8)
			{
				GridPos p = new GridPos(x, bm.GetTerrainGlobalMinY(x, z), z);
				if (bm.GetBlock(p) == null)
				{
					StructureLayerResult result;
					return bm.CreateStructureFromCursor(type, p, 0, 0, out result);
				}
			}
		}
		throw new System.InvalidOperationException("no room");
	}

	static void RunSeconds(float seconds)
	{
		EngineLoop.Run(Mathf.CeilToInt(seconds / Time.deltaTime));
	}

	static IEnumerable<ManaPipeItem> PipeItems()
	{
		return AgentManager.Instance.manaPipeItemPool.Where(m => m.gameObject.activeInHierarchy);
	}
}
