using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drop-off straight into the house the player chose, rather than into storage.
/// </summary>
public class HouseDeliver : DropOffItem
{
	public static HouseDeliver CreateHouseDeliver()
	{
		HouseDeliver h = ScriptableObject.CreateInstance<HouseDeliver>();
		h.type = BehaviorType.HouseDeliver;
		h.category = BehaviorCategory.Command;
		h.title = "Deliver";
		h.OnCreated();
		return h;
	}

	/// <summary>
	/// The house is kept as the specified target; an empty item set delivers anything carried.
	/// </summary>
	public void AssignHouseDeliverTarget(TargetData houseTarget, HashSet<ItemType> items)
	{
		AssignTarget(houseTarget, null, items);
		moveItemTarget.isSpecified = true;
	}
}
