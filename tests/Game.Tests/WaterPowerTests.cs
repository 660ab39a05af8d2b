/*
 * Sandbox tests for water and power. A spring stone spreads water to a sensor's cell and beyond
 * it, and the sensor reads a positive value. A water column removed from under a sensor brings its
 * reading to exactly zero. A power gear over seven powered rails links three of them, and one
 * steam power in its inventory powers a rail beneath it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Job 23: water flowing from its source and read by a sensor; power gears driving powered rails.</summary>
public class WaterPowerTests
{
	[Fact]
	public void SpringStoneWaterFlowsOutOverTheGroundAndTheWaterSensorReadsIt()
	{
		Sandbox.Start();
		Sandbox.Place(StructureType.SpringStone, 12, 12, GridData.dirN);
		WaterSensor sensor = (WaterSensor)Sandbox.Place(StructureType.WaterSensor, 13, 12, GridData.dirN);
		// 120 frames let the water spread from x 12 to the sensor at x 13 and on to x 15.
		EngineLoop.Run(120);

		WaterColumn reached = WaterManager.Instance.GetWater(new GridPos(13, 0, 12));
		Assert.NotNull(reached);
		Assert.True(reached.fillAmount > 0f);
		Assert.True(sensor.logicStructure.floatValue.value > 0f);
		Assert.NotNull(WaterManager.Instance.GetWater(new GridPos(15, 0, 12)));
	}

	[Fact]
	public void TheWaterSensorReadsZeroOnceItsWaterIsGone()
	{
		Sandbox.Start();
		WaterSensor sensor = (WaterSensor)Sandbox.Place(StructureType.WaterSensor, 13, 12, GridData.dirN);
		// A 0.2 fill column is made directly on the sensor's cell.
		WaterColumn water = WaterManager.Instance.CreateWaterColumn(new GridPos(13, 0, 12), 0.2f, true);
		// A few frames let the sensor read the new water.
		EngineLoop.Run(5);
		Assert.True(sensor.logicStructure.floatValue.value > 0f);

		water.RemoveFromGame(true);
		EngineLoop.Run(5);
		Assert.Null(WaterManager.Instance.GetWater(new GridPos(13, 0, 12)));
		// Once the column is gone, the reading is exactly zero, not just small.
		Assert.Equal(0f, sensor.logicStructure.floatValue.value);
	}

	[Fact]
	public void PowerGearTurnsSteamIntoPowerForThePoweredRailsBesideIt()
	{
		Sandbox.Start();
		List<Rail> rails = new List<Rail>();
		for (int x = 10; x <= 16; x++)
		{
			rails.Add((Rail)Sandbox.Place(StructureType.RailPowered, x, 10, GridData.dirE, MultiPath.path1_StraightEW));
		}
		Building gear = BlockManager.Instance.CreateBuildingFromCursor(BuildingType.PowerGear, new GridPos(13, 0, 12), GridData.dirS);
		// The gear stands on 12..14 along the rails, so the three rails below it take its power.
		Assert.Equal(3, gear.linkedStructures.childEntities.Count);
		gear.inventory.AddItem(ItemType.UtilitySteamPower, 1);
		// Tells the gear its inventory gained the steam power.
		gear.OnInventoryChanged(InventoryChangeMode.Add);

		Rail powered = null;
		// Runs up to 700 frames and stops at the first rail that reports rotational power.
		for (int i = 0; i < 700 && powered == null; i++)
		{
			EngineLoop.RunFrame();
			powered = rails.Find(r => r.isRotationalPowerSupplied);
		}

		Assert.NotNull(powered);
		// The powered rail lies under the gear, between x 12 and 14.
		Assert.InRange(powered.block.Position.x, 12, 14);
		// The steam power was consumed in making the power.
		Assert.Equal(0, gear.inventory.Count(ItemType.UtilitySteamPower));
	}
}
