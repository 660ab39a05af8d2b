/*
 * Bounds a ProgressValue to the range 0 to maxValue, reporting progress as a fraction of maxValue
 * and clamping every change into that range before notifying listeners and refreshing the fill.
 */
using UnityEngine;

public class ProgressValueCounter : ProgressValue {

    public int maxValue;

    public override float GetProgress() {
        if (maxValue > 0) {
            return Mathf.Clamp01(currentValue / maxValue);
        } else {
            // When maxValue is zero or negative there is no range to divide by, so the raw value
            // is returned unscaled.
            return currentValue;
        }
    }

    public override float RemainingCapacity() {
        return maxValue - currentValue;
    }

    public override bool IsFull() {
        return currentValue >= maxValue;
    }

    public override void ModifyValue(float amount) {
        // Unlike ModifyValue in ProgressValueHappiness, this caps the value at maxValue as well as
        // at zero.
        _currentValue = Mathf.Clamp(_currentValue + amount, 0, maxValue);
        onChangedDelegate?.Invoke();
        UpdateFillValue();
    }
}
