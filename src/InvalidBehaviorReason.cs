/// <summary>
/// Why a behavior could not be carried out.
/// </summary>
public enum InvalidBehaviorReason
{
    /// <summary>
    /// Code 0, so an unset reason reads as None, not as a failure.
    /// </summary>
    None,
    IncompatibleItemType,
    Unassigned,
    InvalidTargetNode,
    NoSleepTarget,
    MissingTarget,
    ItemTransferFailed,
    ShouldNotBeCurrent,
    WaitForInventoryChange,
    ProductionBlocked,
    PermanentInventoryError,
    InventoryFullAndWontChange,
    PermanentFailure,
    PermanentlyRanOutOfHarvestTarget,
    TemporarilyCanNotHarvestItem
}
