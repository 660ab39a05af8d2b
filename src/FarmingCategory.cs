using UnityEngine;

/// <summary>
/// The panel that will be open to assign agents as gatherers.
/// </summary>
public enum FarmingCategory
{
	/// <summary>
	/// Code 0, so an unset category is None, not Maintenance.
	/// </summary>
	None,
    Maintenance,
    Crops,
    Trees,
    Prospecting,
    OrePlanting
}
