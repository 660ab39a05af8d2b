/*
 * Runs sandbox scenes for transport: a rail cart carrying wood from a loading stop to an unloading
 * stop, goods riding belts and waiting at the end, a splitter alternating outlets, and a chute
 * moving goods along. Helpers make ground cells at y 0, create workers through the worker
 * placement action, and have a worker drop one wood onto a node. The dropped wood is a
 * PhysicalItemMover whose occupiedNode the tests follow as frames run.
 */
using UnityEngine;
using Xunit;

/// <summary>Job 22: rails, carts and stops; goods moving by themselves on belts, splitters and chutes.</summary>
public class TransportTests
{
	static GridPos Ground(int x, int z)
	{
		return new GridPos(x, 0, z);
	}

	/// <summary>A worker standing at (x, z) drops one piece of wood onto the path beside it.</summary>
	static PhysicalItemMover DropWood(ItemAgent worker, int x, int z)
	{
		// Gives the worker the wood that the mover below is spawned with.
		worker.inventory.AddItem(ItemType.Wood, 1);
		return PhysicalItemMover.SpawnFromTarget(worker, worker.occupiedNode, Sandbox.Node(x, z), ItemType.Wood);
	}

	static ItemAgent Worker(int x, int z)
	{
		return (ItemAgent)CursorActionPlaceWorker.PerformCreateWorker(ItemType.Worker, Ground(x, z));
	}

	[Fact]
	public void RailCartPushedForwardCarriesGoodsFromAnOutStopToAnInStop()
	{
		Sandbox.Start();
		// Rails run straight east-west over x 10 to 17 at z 10; the last one, at x 17, is where
		// the cart is expected to stop.
		for (int x = 10; x < 18; x++)
		{
			Sandbox.Place(StructureType.Rail, x, 10, GridData.dirE, MultiPath.path1_StraightEW);
		}
		// Both stockpiles stand at z 12, beside the line, lined up with the stops at x 11 and x
		// 15.
		Building source = BlockManager.Instance.CreateBuildingFromCursor(BuildingType.Stockpile, Ground(11, 12), GridData.dirN);
		Building target = BlockManager.Instance.CreateBuildingFromCursor(BuildingType.Stockpile, Ground(15, 12), GridData.dirN);
		// A stop with the building behind it loads carts; one facing the building unloads them.
		RailStop loader = (RailStop)Sandbox.Place(StructureType.RailStop, 11, 10, GridData.dirS);
		RailStop unloader = (RailStop)Sandbox.Place(StructureType.RailStop, 15, 10, GridData.dirN);
		// Access type follows from each stop's facing: the south-facing stop is Out, the
		// north-facing one In.
		Assert.Equal(AccessType.Out, loader.accessType.value);
		Assert.Equal(AccessType.In, unloader.accessType.value);
		source.inventory.AddItem(ItemType.Wood, 5);
		CustomCursor.Instance.derivedPlacementDir = GridData.dirE;
		RailCart cart = (RailCart)CursorActionPlaceWorker.PerformCreateWorker(ItemType.RailCart, Ground(10, 10));

		CustomCursor.Instance.SetSelection(cart);
		RailControlsButton controls = Menu.Instance.actionButtonPanel.GetComponentInChildren<RailControlsButton>();
		// Press then release on the forward button acts as a click.
		controls.forwardButton.OnCursorPress();
		controls.forwardButton.OnCursorRelease();
		EngineLoop.Run(150);

		Assert.Equal(0, source.inventory.Count(ItemType.Wood));
		Assert.Equal(5, target.inventory.Count(ItemType.Wood));
		Assert.Equal(0, cart.inventory.totalItemCount);
		// All 5 wood moved from source to target through the cart, which ends empty at x 17, the
		// end of the line.
		Assert.Equal(Ground(17, 10), cart.occupiedNode.position);
	}

	[Fact]
	public void GoodsDroppedOnABeltRideToItsEndWaitThereAndGoOnWhenItIsExtended()
	{
		Sandbox.Start();
		for (int x = 11; x <= 13; x++)
		{
			Sandbox.Place(StructureType.ConveyorBelt, x, 10, GridData.dirE);
		}
		PhysicalItemMover wood = DropWood(Worker(10, 10), 11, 10);
		// The belt ends at x 13, and after 240 frames the wood waits there.
		EngineLoop.Run(240);
		Assert.Equal(Ground(13, 10), wood.occupiedNode.position);

		// Adding a belt at x 14 lets the waiting wood move onto it. Its inventory shows the piece
		// was not lost.
		Sandbox.Place(StructureType.ConveyorBelt, 14, 10, GridData.dirE);
		EngineLoop.Run(90);
		Assert.Equal(Ground(14, 10), wood.occupiedNode.position);
		Assert.Equal(1, wood.inventory.Count(ItemType.Wood));
	}

	[Fact]
	public void SplitterSendsGoodsToEachOfItsOutletsInTurn()
	{
		Sandbox.Start();
		for (int x = 11; x <= 14; x++)
		{
			Sandbox.Place(StructureType.ConveyorBelt, x, 10, GridData.dirE);
		}
		Sandbox.Place(StructureType.ConveyorBelt, 13, 11, GridData.dirN);
		Sandbox.Place(StructureType.ConveyorBelt, 13, 9, GridData.dirS);
		// The splitter sits where the x belt meets the two side belts at z 11 and z 9.
		Sandbox.Place(StructureType.Splitter, 13, 10, GridData.dirE);
		ItemAgent worker = Worker(10, 10);
		PhysicalItemMover[] woods = new PhysicalItemMover[3];
		for (int i = 0; i < 3; i++)
		{
			woods[i] = DropWood(worker, 11, 10);
			// 90 frames between drops space the pieces out along the belt.
			EngineLoop.Run(90);
		}
		EngineLoop.Run(180);

		// The three pieces go to z 11, straight on to x 14, and to z 9: each outlet in turn.
		Assert.Equal(Ground(13, 11), woods[0].occupiedNode.position);
		Assert.Equal(Ground(14, 10), woods[1].occupiedNode.position);
		Assert.Equal(Ground(13, 9), woods[2].occupiedNode.position);
	}

	[Fact]
	public void ChutePushesGoodsDroppedAtItsDeadEndOutToItsOtherEnd()
	{
		Sandbox.Start();
		for (int x = 11; x <= 14; x++)
		{
			Sandbox.Place(StructureType.Chute, x, 10, GridData.dirE, MultiPath.path1_StraightEW);
		}
		// The first chute segment is a dead end that accepts drop-offs.
		Assert.True(((Chute)Sandbox.Node(11, 10).cachedPathStructure).IsValidDropoff());
		PhysicalItemMover wood = DropWood(Worker(10, 10), 11, 10);
		// 330 frames give the wood time to travel the four chute segments to x 14.
		EngineLoop.Run(330);

		Assert.Equal(Ground(14, 10), wood.occupiedNode.position);
		Assert.Equal(1, wood.inventory.Count(ItemType.Wood));
	}
}
