using System.Collections.Generic;

public class ItemHistory
{
    public ItemType itemType;
    float duration;
    public List<int> playerInventoryHistory;
    public Dictionary<uint, int> targetConsumptionOverPeriod;

    /// <summary>
    /// Both collections start empty, so AveragePerMinute returns 0 until two snapshots exist.
    /// </summary>
    public ItemHistory()
    {
        playerInventoryHistory = new List<int>();
        targetConsumptionOverPeriod = new Dictionary<uint, int>();
    }

    /// <summary>
    /// Sums coin amounts per target ID across logs.
    /// </summary>
    public void AddLog(CoinTransactionLog log)
    {
        int existingVal;
        if (targetConsumptionOverPeriod.TryGetValue(log.targetID, out existingVal))
        {
            targetConsumptionOverPeriod[log.targetID] = existingVal + log.coinAmount;
        } else
        {
            targetConsumptionOverPeriod[log.targetID] = log.coinAmount;
        }
    }

    /// <summary>
    /// With 12 entries, count is 10. The nine deltas add up to the last entry minus the entry nine
    /// before it. That total is divided by 9 and multiplied by 60 / SnapshotInterval.
    /// </summary>
    public int AveragePerMinute()
    {
        int entryCount = playerInventoryHistory.Count;
        if (entryCount < 2)
        {
            return 0;
        }

        // average the changes between the most recent entries
        int count = UnityEngine.Mathf.Min(entryCount, 10);
        int total = 0;
        for (var i = count-1; i >= 1; i--)
        {
            int delta = playerInventoryHistory[entryCount - i] - playerInventoryHistory[entryCount - (i+1)];
            total += delta;
        }

        float avg = (float)total / ((float)count-1);
        float multiplier = 60f / EconomyTracker.SnapshotInterval;  // snapshot intervals per minute
        return UnityEngine.Mathf.RoundToInt(multiplier * avg);
    }
}
