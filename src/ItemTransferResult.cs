/// <summary>
/// Outcome of moving items between inventories.
/// </summary>
public enum ItemTransferResult
{
    /// <summary>
    /// Code 0, distinct from Success (1), so an unset result does not read as success.
    /// </summary>
    None,
    Success,
    Partial,
    InsufficientSourceItem,
    NotEnoughSpace,
    NoItemSpecified,
    IncompatibleType,
    NoValidOutputSlots
}
