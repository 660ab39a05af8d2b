/*
 * Tracks one household need as two linked values: a consumption amount set to 1 when an item is
 * consumed, and a happiness value that starts decaying once consumption runs out. Consume loads
 * per-item drain rates from Crafting.houseSellData, and a periodic Deplete call drains them.
 * Deplete returns true when either value has just reached zero. State round-trips through
 * SerializedValue and LoadFromSerialized as an item-type integer, optionally followed by a Base64
 * block of four floats.
 */
using System;
using UnityEngine;

public class ProgressValueHappiness : ProgressValue {

    public float consumptionRate;
    public float happinessDecayRate;
    public int maxValue;
    public ItemType consumedItemType;
    public SatisfactionCategory satisfactionCategory;
    public bool isLocked;

    public ProgressValueHappiness() { }

    /// <summary>
    /// The category constructor sets maxValue to 1, while the ItemType constructor leaves it at 0,
    /// so GetProgress returns currentValue unscaled for instances built that way.
    /// </summary>
    public ProgressValueHappiness(SatisfactionCategory category) {
        satisfactionCategory = category;
        progressType = category.requestedGoodsCategory;
        _currentValue = 0;
        happinessValue = 0;
        maxValue = 1;
    }

    public ProgressValueHappiness(ItemType type) {
        progressType = type;
        _currentValue = 0;
    }

    public override float GetProgress() {
        if (maxValue > 0) {
            return Mathf.Clamp01(currentValue / maxValue);
        } else {
            return currentValue;
        }
    }

    public override float RemainingCapacity() {
        return maxValue - currentValue;
    }

    public override bool IsFull() {
        return currentValue >= maxValue;
    }

    /// <summary>
    /// Zero or negative delta changes nothing. remainder acts as a flag: it stays positive only
    /// when consumption was already at zero or ran out during this step, and only then does
    /// happiness decay, by the full delta.
    /// </summary>
    public bool Deplete(float delta) {
        float remainder = delta;
        if (delta <= 0) {
            return false;
        }
        bool wasEmptied = false;
        if (_currentValue > 0) {
            // We may have spare time after depleting this
            remainder = 0;
            _currentValue -= consumptionRate * delta;
            if (_currentValue <= 0) {
                wasEmptied = true;
                // Leftover time after fulfillment ends
                remainder = -_currentValue / delta;
                _currentValue = 0;
            }
        }
        if (remainder > 0 && happinessValue > 0) {
            happinessValue -= happinessDecayRate * delta;
            if (happinessValue <= 0) {
                // Once happiness is gone the consumed item is forgotten, and this path returns
                // true even if consumption was not emptied this call.
                consumedItemType = ItemType.None;
                happinessValue = 0;
                return true;
            }
        }
        return wasEmptied;
    }

    public int HappinessValue() {
        if (happinessValue > 0) {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Refills both values to 1 and takes drain rates from the item. For an item missing from
    /// houseSellData, the previous rates are kept.
    /// </summary>
    public void Consume(ItemType fulfillmentItem) {
        consumedItemType = fulfillmentItem;
        _currentValue = 1;
        happinessValue = 1;
        LoadDecayRatesFromItem(fulfillmentItem);
    }

    private void LoadDecayRatesFromItem(ItemType t) {
        if (Crafting.houseSellData.TryGetValue(t, out HouseSellData sellData)) {
            // A zero or negative duration gives a maximal rate, so the next Deplete empties the
            // value in one step.
            if (sellData.consumptionDuration <= 0) {
                consumptionRate = float.MaxValue;
            } else {
                // The rate is per unit time. A duration of 20 with multiplier 1 gives 0.05, so a
                // full value of 1 lasts 20.
                consumptionRate = 1 / sellData.consumptionDuration * Crafting.consumptionSpeedMultiplier;
            }
            if (sellData.happinessDuration <= 0) {
                happinessDecayRate = float.MaxValue;
            } else {
                happinessDecayRate = 1 / sellData.happinessDuration * Crafting.happinessDecayMultiplier;
            }
        }
    }

    public string SerializedValue() {
        // With nothing left to track, only the item type is written, without the comma or float
        // block.
        if (currentValue <= 0 && happinessValue <= 0) {
            return ((int)consumedItemType).ToString();
        }
        float[] values = new float[] {
            currentValue,
            happinessValue,
            consumptionRate,
            happinessDecayRate
        };
        return ((int)consumedItemType).ToString() + "," + GameUtility.ToBase64String(values);
    }

    public void LoadFromSerialized(string storedValue) {
        string[] splitValues = storedValue.Split(new char[] { ',' });
        if (splitValues.Length == 0) {
            return;
        }
        if (int.TryParse(splitValues[0], out int itemTypeInt)) {
            consumedItemType = (ItemType)itemTypeInt;
        }
        // Only the "item,data" form carries values. A string with only the item type sets nothing
        // else, and extra commas skip the block entirely.
        if (splitValues.Length == 2) {
            byte[] bytes = Convert.FromBase64String(splitValues[1]);
            // Each float takes four bytes, so the byte count divided by 4 is how many values were
            // stored.
            int floatCount = bytes.Length / 4;
            float[] values = new float[floatCount];
            Buffer.BlockCopy(bytes, 0, values, 0, bytes.Length);
            if (floatCount >= 2) {
                _currentValue = values[0];
                happinessValue = values[1];
            }
            // Data holding only the two values has its rates rebuilt from the item's sell data
            // when an item is set.
            if (floatCount >= 4) {
                consumptionRate = values[2];
                happinessDecayRate = values[3];
            } else {
                if (consumedItemType != ItemType.None) {
                    LoadDecayRatesFromItem(consumedItemType);
                }
            }
        }
    }

    /// <summary>
    /// Only the lower bound is enforced here, so additions can take the value above maxValue.
    /// </summary>
    public override void ModifyValue(float amount) {
        _currentValue += amount;
        if (_currentValue < 0) {
            _currentValue = 0;
        }
        onChangedDelegate?.Invoke();
        UpdateFillValue();
    }
}
