using UnityEngine;
using Pool;

/// <summary>
/// "IsRecipeValid" return value, and message key
/// </summary>
public enum CraftResult
{
    /// <summary>
    /// Valid is code 0, so an unset result reads as success.
    /// </summary>
    Valid,
    AlreadyProduing,
    NotEnoughHouses,
    NotEnoughGold,
    MissingPlayerItems,
    MissingBuildingItems,
    NotEnoughHappiness
}
