using System;
using UnityEngine;

/// <summary>
/// Holds one value of T with an optional change callback. InitializeValue sets the value silently,
/// while ChangeValue notifies.
/// </summary>
public class PropertyItem<T> {
    public delegate void OnChanged();

    public OnChanged onChangedDelegate;
    private T _value;
    public T value { get { return _value; } }
    public bool isFixed;

    public PropertyItem() { }

    public PropertyItem(T startValue) {
        _value = startValue;
    }

    public PropertyItem(OnChanged changeDelegate) {
        onChangedDelegate = changeDelegate;
    }

    // Sets to the given value
    public void ChangeObject(object obj) {
        // Objects not of type T are ignored without notice.
        if (obj is T dataItem) {
            ChangeValue(dataItem);
        }
    }

    // Compares the internal value of item with the one set as a parameter
    public bool MatchesObject(object obj) {
        if (obj is T dataItem) {
            // A null obj fails the type test and returns false.
            return dataItem.Equals(_value);
        }
        return false;
    }

    // Don't use within item system, use when associating item val with
    // something else, like a UI element
    public void ChangeValue(T nextValue) {
        _value = nextValue;
        onChangedDelegate?.Invoke();
    }

    public void InitializeValue(T initialValue) {
        _value = initialValue;
    }

    public void TryInitEnumFromProperty(string propertyString) {
        if (propertyString == null) {
            return;
        }
        // Only names defined on T are loaded, and the change delegate is not called.
        if (Enum.IsDefined(typeof(T), propertyString)) {
            PropertyList.TryLoadEnumFromString(propertyString, ref _value);
        }
    }

    public void SetFromObject(object obj) {
        // Unlike ChangeObject, an object of the wrong type throws instead of being ignored.
        ChangeValue((T)obj);
    }
}
