/*
 * Transfers charge from a mana pipe item into up to two progress meters of the destination
 * building: a power meter and a booster. TryAttachPipeItem picks both meters for the item's
 * carried element and records this connector as the item's consumer. TryDisperse then spends a
 * slice of simulation time filling the power meter first and hands any time left over to the
 * booster. DetachPipeItem clears the meters and the consumer link, and Diffuser destinations never
 * accept items.
 */
using UnityEngine;

public class ManaConnector : PipeItemTransmitter
{
	private ProgressValue activeManaPowerMeter;

	private ProgressValue activeManaBooster;

	public override void UpdateDisplay()
	{
		base.UpdateDisplay();
		if (!queueDefaultAccessAssignment)
		{
			// The power-connector arrow is shown only off the overlay and when feeding a building
			// other than a Diffuser.
			if (!block.isOverlay && null != destinationBuilding && destinationBuilding.type != BuildingType.Diffuser)
			{
				forwardDirectionalSprite.sprite = IconManager.Instance.powerManaConnector;
			}
		}
	}

	public bool TryDisperse(ManaPipeItem pipeItem, float simulationTime)
	{
		bool result = false;
		if (pipeItem.chargeRemaining <= 0f || simulationTime <= 0f)
		{
			return false;
		}
		// simulationTime is passed by reference, so the booster gets only the time the power meter
		// did not use; the result is true if either meter took charge.
		result |= TryDisperse(pipeItem, activeManaPowerMeter, ref simulationTime);
		return result | TryDisperse(pipeItem, activeManaBooster, ref simulationTime);
	}

	private bool TryDisperse(ManaPipeItem pipeItem, ProgressValue linkedProgressValue, ref float simulationTime)
	{
		if (simulationTime <= 0f)
		{
			return false;
		}
		if (linkedProgressValue == null || linkedProgressValue.IsFull())
		{
			return false;
		}
		if (pipeItem.chargeRemaining <= 0f)
		{
			return false;
		}
		// Remembered so that crossing a whole consumed-unit boundary can be detected after the
		// transfer.
		int unitsConsumedBefore = Mathf.FloorToInt(linkedProgressValue.currentValue / Data.ChargeUnitsConsumedPerUnit);
		float chargeToTransfer = simulationTime * Data.ManaTransferRate;
		float progressToGive = chargeToTransfer * Data.ManaProgressProvidedByPipeItem;
		float chargeFraction = 1f;
		float roomFraction = 1f;
		if (pipeItem.chargeRemaining < chargeToTransfer)
		{
			chargeFraction = pipeItem.chargeRemaining / chargeToTransfer;
		}
		float remainingCapacity = linkedProgressValue.RemainingCapacity();
		if (remainingCapacity < progressToGive)
		{
			roomFraction = remainingCapacity / progressToGive;
		}
		// The tighter limit wins. Example: if the item holds half of chargeToTransfer
		// (chargeFraction 0.5) and the meter has room for a quarter of progressToGive
		// (roomFraction 0.25), time is scaled by 0.25, the meter is set full and the item loses a
		// quarter of chargeToTransfer, leaving 0.75 of the time for the booster.
		if (chargeFraction < 1f || roomFraction < 1f)
		{
			if (chargeFraction < roomFraction)
			{
				simulationTime *= chargeFraction;
				pipeItem.chargeRemaining = 0f;
				linkedProgressValue.ModifyValue(progressToGive * chargeFraction);
			}
			else
			{
				simulationTime *= roomFraction;
				linkedProgressValue.SetValue(1f);
				pipeItem.chargeRemaining -= chargeToTransfer * roomFraction;
			}
		}
		else
		{
			// With neither limit binding, all the time is used, so the booster gets nothing on
			// this call.
			simulationTime = 0f;
			pipeItem.chargeRemaining -= chargeToTransfer;
			linkedProgressValue.ModifyValue(progressToGive);
		}
		// The building rescans for recipes stalled on external input only when the meter passes
		// into a new whole unit.
		if (Mathf.FloorToInt(linkedProgressValue.currentValue / Data.ChargeUnitsConsumedPerUnit) > unitsConsumedBefore && null != destinationBuilding)
		{
			destinationBuilding.ScanForRecipeState(ProductionState.ExternalInputStarved);
		}
		return true;
	}

	public override string Title()
	{
		return TextDisplay.LabelForStructureType(type);
	}

	/// <summary>
	/// Attaches only if the carried element has at least one linkable meter on the destination and
	/// the item still has charge.
	/// </summary>
	public bool TryAttachPipeItem(ManaPipeItem pipeItem)
	{
		if (null == destinationBuilding || destinationBuilding.type == BuildingType.Diffuser)
		{
			return false;
		}
		if (pipeItem.chargeRemaining <= 0f)
		{
			return false;
		}
		activeManaPowerMeter = destinationBuilding.LinkablePowerProgressForManaPipeElement(pipeItem.carriedItem);
		activeManaBooster = destinationBuilding.LinkableBoosterProgressForManaPipeElement(pipeItem.carriedItem);
		if (activeManaPowerMeter != null || activeManaBooster != null)
		{
			pipeItem.activeConsumer = this;
			return true;
		}
		return false;
	}

	public void DetachPipeItem(ManaPipeItem pipeItem)
	{
		pipeItem.activeConsumer = null;
		activeManaPowerMeter = null;
		activeManaBooster = null;
	}

	public override void RemoveFromGame(bool updateMetadata)
	{
		// Disabled before removal; an item in this node is detached only when it is using this
		// connector and updateMetadata is set.
		base.enabled = false;
		if (updateMetadata && cachedNavNode != null && null != cachedNavNode.occupyingAgent)
		{
			ManaPipeItem manaPipeItem = (ManaPipeItem)cachedNavNode.occupyingAgent;
			if (manaPipeItem.activeConsumer == this)
			{
				manaPipeItem.DetachFromConsumer();
			}
		}
		base.RemoveFromGame(updateMetadata);
	}
}
