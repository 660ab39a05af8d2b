using UnityEngine;

/// <summary>
/// Can be deleted only when it is linked to no building.
/// </summary>
public class ManaProducer : ManaConnector
{
	public override bool IsDeletable()
	{
		if (null == sourceBuilding)
		{
			return null == destinationBuilding;
		}
		return false;
	}
}
