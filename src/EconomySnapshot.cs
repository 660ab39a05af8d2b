/*
 * Records one interval's coin transactions together with player inventory totals for the chosen
 * item types. CountItem returns 0 when the totals list is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class EconomySnapshot {
  public ItemList inventoryTotals;
  public List<CoinTransactionLog> coinTransactions;

  public EconomySnapshot(List<CoinTransactionLog> transactions) {
    this.inventoryTotals = new ItemList();
    this.coinTransactions = transactions;
  }

  public void LoadPlayerItem(ItemType t) {
    this.inventoryTotals.AddItem(t, GameManager.Instance._playerInventory.Count(t));
  }

  public int CountItem(ItemType t) {
    if(inventoryTotals == null) {
      return 0;
    }

    return this.inventoryTotals.Count(t);
  }
}
