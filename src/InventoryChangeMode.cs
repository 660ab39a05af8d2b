/// <summary>
/// Inventory change kinds, from None 0 to the combined AddAndRemove at 3.
/// </summary>
public enum InventoryChangeMode
{
    None,
    Add,
    Remove,
    AddAndRemove
}
