/*
 * Connector that can be deleted only when it has neither a source nor a destination building.
 */
using UnityEngine;

public class ManaDiffuser : ManaConnector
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
