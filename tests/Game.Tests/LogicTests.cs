/*
 * Places logic structures on unused ground around the base of a new default game, links them with
 * the cursor's own link command, and runs frames so values travel from block to block before each
 * assertion. StartGame begins a fresh game and forgets the cells already handed out; FreeGround
 * hands out a distinct cell for every Place call; Link selects one block, puts the other under the
 * cursor and performs the AddLogicLink action. The tests cover toggles, gates, set, delta, pusher,
 * timer, math and inventory sensor blocks, removal of a linked block, a path gate's walkability,
 * and links and values surviving a save and resume.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Job 20: logic blocks placed in a game relay their values over the logic step that TimeManager
/// runs each frame.
/// </summary>
public class LogicTests
{
	[Fact]
	public void ToggleSensorLinkedThroughAGateTurnsALampOn()
	{
		StartGame();
		Structure toggle = Place(StructureType.PlayerToggleSensor);
		LogicGate gate = (LogicGate)Place(StructureType.LogicGate);
		LogicLamp lamp = (LogicLamp)Place(StructureType.LogicLamp);
		Link(toggle, gate);
		Link(gate, lamp);
		EngineLoop.Run(2);
		// With nothing activated yet the lamp must be dark.
		Assert.False(lamp.lampLight.enabled);

		// The ActivateBlock key over the toggle.
		CustomCursor.Instance.highlightedTarget.Load(toggle.gameObject, toggle.block.Position);
		CustomCursor.Instance.TryActivateCurrent();
		// Three frames give the value time to pass from the toggle through the gate to the lamp.
		EngineLoop.Run(3);

		Assert.True(gate.logicStructure.currentBoolValue);
		Assert.True(lamp.lampLight.enabled);
	}

	[Fact]
	public void SetPusherAndDeltaBlocksFromTheBuildDataFollowTheirRules()
	{
		StartGame();
		Structure source = Place(StructureType.LogicFunctionNumber);
		Structure set = Place(StructureType.LogicFunctionSet);
		Structure target = Place(StructureType.LogicFunctionNumber);
		Structure targetCounter = Place(StructureType.LogicFunctionCounter);
		Structure delta = Place(StructureType.LogicFunctionDelta);
		Structure deltaCounter = Place(StructureType.LogicFunctionCounter);
		Structure pusher = Place(StructureType.LogicFunctionPusher);
		Link(source, set);
		Link(set, target);
		Link(target, targetCounter);
		Link(source, delta);
		Link(delta, deltaCounter);
		// The pusher is linked as a parent of the source, so activating it reaches the source.
		Link(pusher, source);

		source.logicStructure.floatValue.ChangeValue(7f);
		EngineLoop.Run(3);
		Assert.Equal(7f, target.logicStructure.currentValue);
		Assert.Equal(7f, delta.logicStructure.currentValue);
		// Setting the source to 7 reaches the target through the set block and the delta, and the
		// delta's counter records one message.
		Assert.Equal(1f, deltaCounter.logicStructure.currentValue);

		// The pusher makes the source send its value again; the delta holds back a repeat.
		pusher.logicStructure.ManuallyActivate();
		EngineLoop.Run(3);
		// Pushing the same 7 again leaves the delta's counter at 1.
		Assert.Equal(1f, deltaCounter.logicStructure.currentValue);
		source.logicStructure.floatValue.InitializeValue(2f);
		pusher.logicStructure.ManuallyActivate();
		EngineLoop.Run(3);
		Assert.Equal(2f, target.logicStructure.currentValue);
		// The source is set to 2 and the pusher is activated: 2 reaches the target and passes the
		// delta, so its counter rises from 1 to 2.
		Assert.Equal(2f, deltaCounter.logicStructure.currentValue);
		// What the set block writes is not sent on by its child.
		Assert.Equal(0f, targetCounter.logicStructure.currentValue);
	}

	[Fact]
	public void GateTypesCombineTheirParentsValues()
	{
		StartGame();
		Structure a = Place(StructureType.PlayerToggleSensor);
		Structure b = Place(StructureType.PlayerToggleSensor);
		LogicGate and = (LogicGate)Place(StructureType.LogicGate);
		LogicGate xor = (LogicGate)Place(StructureType.LogicGate);
		LogicGate nor = (LogicGate)Place(StructureType.LogicGate);
		and.booleanFunctionProcessor.logicGateType.ChangeValue(LogicGateType.And);
		xor.booleanFunctionProcessor.logicGateType.ChangeValue(LogicGateType.Xor);
		// All three gates take the same two toggles as parents but use different gate types.
		nor.booleanFunctionProcessor.logicGateType.ChangeValue(LogicGateType.Nor);
		foreach (Structure gate in new Structure[] { and, xor, nor })
		{
			Link(a, gate);
			Link(b, gate);
		}

		a.logicStructure.ManuallyActivate();
		EngineLoop.Run(2);
		Assert.False(and.logicStructure.currentBoolValue);
		Assert.True(xor.logicStructure.currentBoolValue);
		// With only a on: And is false, Xor true, Nor false.
		Assert.False(nor.logicStructure.currentBoolValue);

		b.logicStructure.ManuallyActivate();
		EngineLoop.Run(2);
		Assert.True(and.logicStructure.currentBoolValue);
		// With both on: And is true and Xor false.
		Assert.False(xor.logicStructure.currentBoolValue);

		a.logicStructure.ManuallyActivate();
		b.logicStructure.ManuallyActivate();
		EngineLoop.Run(2);
		Assert.False(and.logicStructure.currentBoolValue);
		// Activating both again turns them both off, so And is false and Nor true.
		Assert.True(nor.logicStructure.currentBoolValue);
	}

	[Fact]
	public void FunctionGatePassesValuesOnlyWhileOpen()
	{
		StartGame();
		Structure number = Place(StructureType.LogicFunctionNumber);
		LogicFunctionGate gate = (LogicFunctionGate)Place(StructureType.LogicFunctionGate);
		LogicLamp lamp = (LogicLamp)Place(StructureType.LogicLamp);
		Link(number, gate);
		Link(gate, lamp);

		number.logicStructure.floatValue.ChangeValue(5f);
		EngineLoop.Run(3);
		// While the gate is closed, the number's 5 does not light the lamp.
		Assert.False(lamp.lampLight.enabled);

		gate.logicStructure.ManuallyActivate();
		// ManuallyActivate opens the gate at once, before any frame runs.
		Assert.True(gate.gateLogicProcessor.isGateOpen.value);
		// A new value is sent after opening; the 5 sent earlier is not what is checked.
		number.logicStructure.floatValue.ChangeValue(6f);
		EngineLoop.Run(3);
		Assert.Equal(6f, gate.logicStructure.currentValue);
		Assert.True(lamp.lampLight.enabled);
	}

	[Fact]
	public void TimerFlipsOnceEachDurationUntilSwitchedOff()
	{
		StartGame();
		LogicFunctionTimer timer = (LogicFunctionTimer)Place(StructureType.LogicFunctionTimer);
		Structure counter = Place(StructureType.LogicFunctionCounter);
		Structure off = Place(StructureType.LogicFunctionNumber);
		Link(timer, counter);
		Link(off, timer);
		// The timer's period is set to 0.5 seconds.
		timer.timerLogicProcessor.maxTime.ChangeValue(0.5f);

		// About 1.6 seconds of frames cover flips at 0.5, 1.0 and 1.5 seconds and end before the
		// fourth at 2.0, so the counter must read 3.
		EngineLoop.Run(Mathf.CeilToInt(1.6f / Time.deltaTime));
		Assert.Equal(3f, counter.logicStructure.currentValue);

		// A message of 0 switches the timer off.
		off.logicStructure.floatValue.ChangeValue(0f);
		// A further second of frames follows the 0; the counter staying at 3 shows no more flips
		// happened.
		EngineLoop.Run(Mathf.CeilToInt(1f / Time.deltaTime));
		Assert.False(timer.IsActive());
		Assert.Equal(3f, counter.logicStructure.currentValue);
	}

	[Fact]
	public void RemovingALinkedBlockUnlinksItFromItsNeighbours()
	{
		StartGame();
		Structure toggle = Place(StructureType.PlayerToggleSensor);
		Structure gate = Place(StructureType.LogicGate);
		Structure lamp = Place(StructureType.LogicLamp);
		Link(toggle, gate);
		Link(gate, lamp);

		// Removal must clear the gate from both neighbours' link lists and from the manager's list
		// of logic structures.
		gate.DeleteFromCursor();

		Assert.DoesNotContain(gate.logicStructure, toggle.logicStructure.linkedStructures);
		Assert.DoesNotContain(gate.logicStructure, lamp.logicStructure.parentLinks);
		Assert.DoesNotContain(gate.logicStructure, BuildingManager.Instance.logicStructures);
		toggle.logicStructure.ManuallyActivate();
		EngineLoop.Run(3);
		// With the gate gone, toggling no longer reaches the lamp.
		Assert.False(lamp.logicStructure.currentBoolValue);
	}

	[Fact]
	public void MathBlockComparesItsInputWithItsValue()
	{
		StartGame();
		Structure number = Place(StructureType.LogicFunctionNumber);
		LogicFunctionMath math = (LogicFunctionMath)Place(StructureType.LogicFunctionMath);
		LogicLamp lamp = (LogicLamp)Place(StructureType.LogicLamp);
		Link(number, math);
		Link(math, lamp);
		math.mathProcessor.mathOperator.ChangeValue(MathOperator.GreaterThan);
		// The math block compares its input with 3 using greater-than.
		math.mathProcessor.comparatorValue.ChangeValue(3f);

		number.logicStructure.floatValue.ChangeValue(2f);
		EngineLoop.Run(3);
		Assert.False(lamp.lampLight.enabled);
		number.logicStructure.floatValue.ChangeValue(5f);
		EngineLoop.Run(3);
		// 2 is not greater than 3, so the lamp stays off; 5 is, so it lights.
		Assert.True(lamp.lampLight.enabled);

		// A new comparator is applied to the last input at once.
		math.mathProcessor.comparatorValue.ChangeValue(10f);
		// The last input, 5, is not greater than 10, so the lamp goes off without any new input.
		EngineLoop.Run(3);
		Assert.False(lamp.lampLight.enabled);
	}

	[Fact]
	public void InventorySensorCountsTheItemsOfACarrierEnteringItsNode()
	{
		StartGame();
		InventorySensor sensor = (InventorySensor)Place(StructureType.InventorySensor);
		LogicLamp lamp = (LogicLamp)Place(StructureType.LogicLamp);
		Link(sensor, lamp);
		NavData watched = NavManager.Instance.GetData(FreeGround());
		// The sensor is pointed at the watched node by its world position.
		sensor.SetOffsetFromWorld(watched.position);
		ItemAgent worker = System.Linq.Enumerable.First(AgentManager.Instance.agents);
		worker.inventory.AddItem(ItemType.Plank, 3, SlotFilter.None);
		sensor.itemFilter.ChangeValue(ItemType.Stone);

		worker.SetTerrainAndOccupied(watched);
		EngineLoop.Run(3);
		// The worker carries only planks, so a Stone filter counts 0.
		Assert.Equal(0f, sensor.logicStructure.currentValue);
		Assert.False(lamp.lampLight.enabled);

		sensor.itemFilter.ChangeValue(ItemType.None);
		// The worker is moved away and back so that it enters the watched node again under the
		// None filter.
		worker.SetTerrainAndOccupied(NavManager.Instance.GetData(FreeGround()));
		worker.SetTerrainAndOccupied(watched);
		EngineLoop.Run(3);
		// With the None filter all three planks are counted, and a count of 3 lights the lamp.
		Assert.Equal(3f, sensor.logicStructure.currentValue);
		Assert.True(lamp.lampLight.enabled);
	}

	[Fact]
	public void PathGateBlocksItsNodeUntilLogicOpensIt()
	{
		StartGame();
		Structure toggle = Place(StructureType.PlayerToggleSensor);
		GridPos p = FreeGround();
		Place(StructureType.FootPath, p);
		// The path gate goes on the same cell as the foot path laid before it.
		Structure gate = Place(StructureType.PathGate, p);
		Link(toggle, gate);
		EngineLoop.Run(2);
		NavData node = NavManager.Instance.GetData(p);
		// Before the toggle is activated, the gate blocks a worker from the node.
		Assert.Equal(WalkabilityResultType.GateBlocked, node.GetWalkabilityPotential(ItemType.Worker));

		toggle.logicStructure.ManuallyActivate();
		EngineLoop.Run(3);
		// Activating the toggle opens the gate, and the node becomes walkable.
		Assert.Equal(WalkabilityResultType.Walkable, node.GetWalkabilityPotential(ItemType.Worker));
	}

	[Fact]
	public void SavedLinksAndValuesComeBackOnResume()
	{
		StartGame();
		Structure toggle = Place(StructureType.PlayerToggleSensor);
		Structure gate = Place(StructureType.LogicGate);
		Structure lamp = Place(StructureType.LogicLamp);
		// Positions are kept because after the resume the blocks are looked up again by position.
		GridPos togglePos = toggle.block.Position, gatePos = gate.block.Position, lampPos = lamp.block.Position;
		Link(toggle, gate);
		Link(gate, lamp);
		toggle.logicStructure.ManuallyActivate();
		EngineLoop.Run(3);
		// The save must succeed before the resume reloads it.
		Assert.True(FileManager.SaveGameFileAs("logic links", FileType.SaveFile, false));

		InGame.ResumeLastGame();
		LogicStructure toggleLogic = BlockManager.Instance.GetBlock(togglePos).GetLogicStructure();
		LogicStructure gateLogic = BlockManager.Instance.GetBlock(gatePos).GetLogicStructure();
		LogicLamp loadedLamp = (LogicLamp)BlockManager.Instance.GetBlock(lampPos).structure;
		// A different LogicStructure instance shows that the block was rebuilt from the save, not
		// reused.
		Assert.NotSame(toggle.logicStructure, toggleLogic);
		Assert.True(toggleLogic.IsLinkedToOther(gateLogic));
		Assert.True(gateLogic.IsLinkedToOther(loadedLamp.logicStructure));
		// The lamp's lit value comes back with the links.
		Assert.True(loadedLamp.logicStructure.currentBoolValue);

		toggleLogic.ManuallyActivate();
		EngineLoop.Run(3);
		// Toggling the reloaded sensor turns the lamp off, so the restored links still carry
		// values.
		Assert.False(loadedLamp.logicStructure.currentBoolValue);
	}

	static void StartGame()
	{
		InGame.Start();
		// Cells handed out in an earlier game are forgotten, since every new game starts on a
		// fresh map.
		used.Clear();
	}

	/// <summary>
	/// Every cell handed out by FreeGround in the current game; the comparer lets the set match
	/// GridPos values as keys.
	/// </summary>
	static readonly System.Collections.Generic.HashSet<GridPos> used = new System.Collections.Generic.HashSet<GridPos>(new GridPosEqualityComparer());

	/// <summary>The next free, dry ground node around the base (maps are random).</summary>
	static GridPos FreeGround()
	{
		BlockManager bm = BlockManager.Instance;
		// Searches square rings 3 to 59 cells out from the origin, nearer rings first.
		for (int d = 3; d < 60; d++)
		{
			for (int x = -d; x <= d; x++)
			{
				// On the ring's left and right columns (|x| equal to d) every z is tried;
				// elsewhere z jumps from -d straight to d, so only the top and bottom edges are
				// visited. For d = 3 and x = 0 the cells tried are z = -3 and z = 3.
				for (int z = -d; z <= d; z += (System.Math.Abs(x) == d) ? 1 : 2 * d)
				{
					// The cell is taken at the column's lowest terrain height.
					GridPos p = new GridPos(x, bm.GetTerrainGlobalMinY(x, z), z);
					NavData node = NavManager.Instance.GetData(p);
					// A cell is taken only if no block stands there, it has a nav node with no
					// modifier, and Add shows it has not been handed out yet.
					if (bm.GetBlock(p) == null && node != null && node.CurrentNavModifier() == NavModifier.None && used.Add(p))
					{
						return p;
					}
				}
			}
		}
		// Fails the test once every ring up to 59 is used up or unsuitable.
		throw new System.InvalidOperationException("no free ground");
	}

	/// <summary>Places the structure as the cursor does.</summary>
	static Structure Place(StructureType type, GridPos p)
	{
		StructureLayerResult result;
		// Facing and path direction are both 0, and the layer result is not used.
		return BlockManager.Instance.CreateStructureFromCursor(type, p, 0, 0, out result);
	}

	static Structure Place(StructureType type)
	{
		return Place(type, FreeGround());
	}

	/// <summary>With from selected and to under the cursor, the cursor's command links them.</summary>
	static void Link(Structure from, Structure to)
	{
		CustomCursor c = CustomCursor.Instance;
		c.SetSelection(from);
		// The target goes under the cursor while the source stays selected, as when the player
		// points at the second block.
		c.highlightedTarget.Load(to.gameObject, to.block.Position);
		CursorActionCommand command = new CursorActionCommand();
		command.AssessTarget(c.highlightedTarget);
		// A pair that cannot be linked fails here instead of later in a value check.
		Assert.Equal(PreviewType.AddLogicLink, command.derivedPreviewType);
		c.PerformCursorAction(command);
		// Clearing the selection keeps the next Link from starting with this source still
		// selected.
		c.ClearSelection();
	}
}
