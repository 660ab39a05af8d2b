using JalleLor.Common;
using System.Collections.Generic;
using static BlockManager;

public class PowerGear : Building
{
	/// <summary>
	/// Links to another gear network in the facing direction, falling back to a single adjacent
	/// building such as a windmill.
	/// </summary>
	public static void LoadPotentialPowerGearLinkedPositions(HashSet<GridPos> targetList, GridPos origin, int facingDir)
	{
		GridPos gridPos = origin.Offset(facingDir);
		NavData data = NavManager.Instance.GetData(gridPos);
		if (data == null)
		{
			return;
		}
		// First approach is assuming we are connecting to a mechanical building with other PowerGears
		NavSearchConditionPowerGear condition = NavManager.Instance.searchConditionPowerGear;
		condition.origin = data.position;
		NavManager.Instance.LoadNavPositionsWithCondition(condition, targetList, data);

		// Second approach is check for a windmill to connect, if there were no other results from the search
		if (targetList.Count == 0)
		{
			Block other = BlockManager.Instance.GetBlock(gridPos);
			if (other != null && other.obstructingBuilding != null
				&& other.obstructingBuilding.CanLinkToPowerGear())
			{
				targetList.Add(other.Position);
			}
		}
	}
}
