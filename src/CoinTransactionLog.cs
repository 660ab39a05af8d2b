/// <summary>
/// One coin payment logged by EconomyTracker: the target entity it went to or came from, the coin
/// item and the amount.
/// </summary>
public class CoinTransactionLog
{
    public uint targetID;
    public ItemType coinType;
    public int coinAmount;

    public CoinTransactionLog(uint targetID, ItemType coinType, int coinAmount)
    {
        this.targetID = targetID;
        this.coinType = coinType;
        this.coinAmount = coinAmount;
    }
}
