/// <summary>
/// Outcome of moving items from one inventory to another.
/// </summary>
public class InventoryTransferResult
{
	/// <summary>
	/// Slot-to-slot moves made. MoveItem's failure results carry the moves it attempted.
	/// </summary>
	public int numTransfers;
	public int numItemsTransferred;
	public ItemTransferResult resultCode;

	public InventoryTransferResult(int numTransfers, int numItemsTransferred, ItemTransferResult resultCode)
	{
		this.numTransfers = numTransfers;
		this.numItemsTransferred = numItemsTransferred;
		this.resultCode = resultCode;
	}
}
