using System;
using UnityEngine;

/// <summary>
/// A charge from 0 to 1 for one item type (subclasses set their own bounds). fillState is true
/// while the value is above zero: onValueFlippedDelegate fires when it changes, onChangedDelegate
/// on every change.
/// </summary>
public class ProgressValue {

    public ItemType progressType;
    protected float _currentValue;
    public float currentValue { get { return _currentValue; } }
    public bool fillState { get; private set; }
    /// <summary>
    /// Happiness that a satisfied need gives; only ProgressValueHappiness uses it.
    /// </summary>
    public float happinessValue;

    public Action onChangedDelegate;
    public Action<ProgressValue> onValueFlippedDelegate;

    public ProgressValue() { }

    public ProgressValue(ItemType type) {
        progressType = type;
    }

    public virtual float GetProgress() {
        return Mathf.Clamp01(currentValue);
    }

    public virtual float RemainingCapacity() {
        return 1f - currentValue;
    }

    public virtual bool IsFull() {
        return currentValue >= 1f;
    }

    /// <summary>
    /// Keeps the value within 0 to 1 before notifying listeners.
    /// </summary>
    public virtual void ModifyValue(float amount) {
        _currentValue = Mathf.Clamp01(_currentValue + amount);
        onChangedDelegate?.Invoke();
        UpdateFillValue();
    }

    public void SetValue(float value) {
        _currentValue = value;
        onChangedDelegate?.Invoke();
        UpdateFillValue();
    }

    /// <summary>
    /// Sets a loaded or starting value without notifying anyone; later flips are measured from it.
    /// </summary>
    public void InitializeValue(float value) {
        _currentValue = value;
        fillState = _currentValue > 0;
    }

    /// <summary>
    /// Raises onValueFlippedDelegate when the value has crossed zero since the last check.
    /// </summary>
    protected void UpdateFillValue() {
        bool nextState = _currentValue > 0;
        if (nextState != fillState) {
            fillState = nextState;
            onValueFlippedDelegate?.Invoke(this);
        }
    }
}
