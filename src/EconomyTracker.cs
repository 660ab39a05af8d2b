/*
 * Keeps a rolling history of at most 20 economy snapshots. Log appends transactions to a current
 * list. TakeSnapshotAndAdvance turns that list into a snapshot holding the player's Gold and three
 * coin counts, publishes it as the recent list, and starts a fresh list. GetHistory reads the
 * queue from oldest to newest to build per-item counts and matching logs. Every static member goes
 * through the instance registered by the constructor, so the constructor must run first.
 */
using System.Collections.Generic;
using UnityEngine;

public class EconomyTracker {

  private static EconomyTracker _instance;
  public static float SnapshotInterval = 4;

  public Queue<EconomySnapshot> economySnapshotHistory;

  private List<CoinTransactionLog> currentTransactionList;
  private List<CoinTransactionLog> recentTransactionList;

  public EconomyTracker() {
    // 20 is only the initial capacity; the limit itself comes from the dequeue in
    // TakeSnapshotAndAdvance.
    this.economySnapshotHistory = new Queue<EconomySnapshot>(20);
    _instance = this;
  }

  public static EconomyTracker Instance {
    get { return _instance; }
  }

  public static ItemHistory GetHistory(ItemType t) {

    ItemHistory result = new ItemHistory();
    result.itemType = t;

    // A Queue enumerates oldest first, so the first history entry comes from the oldest snapshot.
    foreach(EconomySnapshot snap in _instance.economySnapshotHistory) {
      result.playerInventoryHistory.Add(snap.CountItem(t));
    }

    foreach(EconomySnapshot snap in _instance.economySnapshotHistory) {
      foreach(CoinTransactionLog log in snap.coinTransactions) {
        if(log.coinType == t) {
          result.AddLog(log);
        }
      }
    }

    return result;
  }

  public static void TakeRateSnapshot() {

  }

  // Query indepedent of snapshot history
  // - useful for occasional client checks that dont need to be in history
  // - returns all transactions that will be added to the next snapshot store
  public static List<CoinTransactionLog> RecentTransactions() {
    return _instance.recentTransactionList;
  }

  public static void TakeSnapshotAndAdvance() {

    // The first call after construction or Clear finds no current list, so it only creates one and
    // records no snapshot.
    if(null != _instance.currentTransactionList) {

      _instance.recentTransactionList = _instance.currentTransactionList;

      EconomySnapshot snapshot = new EconomySnapshot(_instance.currentTransactionList);
      snapshot.LoadPlayerItem(ItemType.Gold);
      snapshot.LoadPlayerItem(ItemType.RedCoin);
      snapshot.LoadPlayerItem(ItemType.BlueCoin);
      snapshot.LoadPlayerItem(ItemType.PurpleCoin);

      _instance.economySnapshotHistory.Enqueue(snapshot);

      int count = 0;
      foreach(CoinTransactionLog log in snapshot.coinTransactions) {
        if(log.coinAmount > 0) {
          count += log.coinAmount;
        }
      }

      // The trim happens after the enqueue, so the queue briefly holds 21 snapshots before the
      // oldest is dropped.
      if(_instance.economySnapshotHistory.Count > 20) {
        _instance.economySnapshotHistory.Dequeue();
      }
    }

    _instance.currentTransactionList = new List<CoinTransactionLog>();
  }

  public static void Log(uint target, ItemType coinType, int coinAmount) {
    // Creates the list on first use, so logging works even before the first snapshot call.
    if(null == _instance.currentTransactionList) {
      _instance.currentTransactionList = new List<CoinTransactionLog>();
    }
    _instance.currentTransactionList.Add(new CoinTransactionLog(target, coinType, coinAmount));
  }

  public void Clear() {
    // Returns the tracker to its starting state; the next TakeSnapshotAndAdvance will only start a
    // new list.
    this.economySnapshotHistory.Clear();

    if(null != this.currentTransactionList) {
      this.currentTransactionList.Clear();
      this.currentTransactionList = null;
    }

    if(null != recentTransactionList) {
      recentTransactionList.Clear();
      recentTransactionList = null;
    }
  }
}
