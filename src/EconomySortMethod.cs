using UnityEngine;

/// <summary>
/// How the ShowEconomyPanel will place the producer rows.
/// </summary>
public enum EconomySortMethod
{
    /// <summary>
    /// Code 0; an unset method is None, not Name.
    /// </summary>
    None,
    Name,
    Fulfillment,
    SellValue
}
