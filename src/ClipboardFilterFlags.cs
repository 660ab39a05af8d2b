using UnityEngine;

/// <summary>
/// Flags to specify which type of open spaces can be interpreted by the clipboard save/load system
/// </summary>
public enum  ClipboardFilterFlags
{
    /// <summary>
    /// Single-bit values, so filters combine with |; Buildings | Workers is 5.
    /// </summary>
    None                = 0,
	Buildings           = 1 << 0,
	BuildingInventories = 1 << 1,
    Workers             = 1 << 2
}
