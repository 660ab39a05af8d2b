/*
 * Stores keyed values as a flat list of string pairs that XML serialization writes as a Properties
 * element of Property entries. Add methods append without checking for an existing key, and every
 * getter goes through GetProperty, which returns the first match. A duplicate key is therefore
 * hidden behind the earlier entry unless UpdateInt or RemoveProperty is used. Positions and item
 * lists are joined with semicolons, bools are written as "1" or "0", and numbers go through
 * GameUtility's converters. Typed getters return a default or null for a missing key rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class PropertyList {
    [XmlArray("Properties"), XmlArrayItem("Property")]
    public List<BehaviorProperty> properties;

    #region AddProperty
    // Store an int
    public void AddInt(string key, int value) {
        // The list is created lazily, so a PropertyList that was never written to keeps properties
        // null, and every reader checks for that.
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        properties.Add(new BehaviorProperty(key, GameUtility.ConvertToString(value)));
    }

    public void RemoveProperty(string keyToRemove) {
        // Removes every entry with the key, not just the first, so duplicates added by the Add
        // methods are cleared too.
        properties?.RemoveAll(x => x.key.Equals(keyToRemove));
    }

    /// <summary>
    /// Overwrites the first entry with this key in place, or appends one when none exists.
    /// </summary>
    public void UpdateInt(string key, int value) {
        if (properties != null) {
            foreach (BehaviorProperty p in properties) {
                if (p.key == key) {
                    p.value = GameUtility.ConvertToString(value);
                    return;
                }
            }
        }
        AddInt(key, value);
    }

    // Store a float
    public void AddFloat(string key, float value) {
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        properties.Add(new BehaviorProperty(key, GameUtility.ConvertToString(value)));
    }

    // Store a bool
    public void AddBool(string key, bool value) {
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        string boolString = value ? "1" : "0";
        properties.Add(new BehaviorProperty(key, boolString));
    }

    // Store a target id
    public void AddTarget(string key, BehaviorTarget target) {
        // A null target adds nothing, so a later lookup of the key finds no entry rather than an
        // empty one.
        if (null == target) {
            return;
        }
        AddTargetId(key,target.targetID);
    }

    public void AddTargetId(string key, uint targetId) {
        AddProperty(key, targetId.ToString());
    }

    public void AddProperty(string key, string value) {
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        properties.Add(new BehaviorProperty(key, value));
    }

    // Store a list of positions
    public void AddPosList(string key, List<GridPos> value) {
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        // The result looks like "a;b;c" with no trailing separator. An empty list stores an empty
        // string, which PosListForProperty reads back as an empty list.
        StringBuilder posList = new StringBuilder();
        for (int i=0; i < value.Count; i++) {
            if (i > 0) {
                posList.Append(";");
            }
            posList.Append(PositionData.Write(value[i]));
        }
        properties.Add(new BehaviorProperty(key, posList.ToString()));
    }

    // Store a single item of ItemType
    public void AddItem(string key, ItemType item) {
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        properties.Add(new BehaviorProperty(key, Item.Serialized(item)));
    }

    // Store a list of items of ItemType
    public void AddItemList(string key, List<ItemType> value) {
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        StringBuilder posList = new StringBuilder();
        for (int i=0; i < value.Count; i++) {
            if (i > 0) {
                posList.Append(";");
            }
            posList.Append(Item.Serialized(value[i]));
        }
        properties.Add(new BehaviorProperty(key, posList.ToString()));
    }

    // Store a single position
    public void AddPosition(string key, GridPos value) {
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        properties.Add(new BehaviorProperty(key, PositionData.Write(value)));
    }
    #endregion

    #region GetProperty

    public bool HasProperty(string key) {
        if (properties == null) {
            return false;
        }

        foreach (BehaviorProperty p in properties) {
            if (p.key == key) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A linear scan that stops at the first key match. Null means the key is absent, as opposed to
    /// an empty stored string.
    /// </summary>
    public string GetProperty(string key) {
        if (properties == null) {
            return null;
        }
        foreach (BehaviorProperty p in properties) {
            if (p.key == key) {
                return p.value;
            }
        }
        return null;
    }

    public void SetNodeProperty(string key, NavData node) {
        if (node == null) {
            return;
        }
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        properties.Add(new BehaviorProperty(key, node.SerializedValue()));
    }

    public NavData NodeForProperty(string key) {
        return NavData.DeserializedNode(GetProperty(key));
    }

    public GridPos PosForProperty(string key) {
        var posString = GetProperty(key);
        if (posString == null) {
            // A missing key and an unreadable position both give GridPos.Zero, so callers cannot
            // tell them from a stored zero position.
            return GridPos.Zero;
        }
        GridPos targetPos;
        if (PositionData.ReadPosition(posString, out targetPos)) {
            return targetPos;
        }
        return GridPos.Zero;
    }

    public Vector3 VectorForProperty(string key) {
        return PositionData.ReadVector(GetProperty(key));
    }

    public bool TryGetInt(string key, out int result) {
        string intString = GetProperty(key);
        if (intString == null) {
            result = 0;
            return false;
        }
        // The lenient styles with the invariant culture accept forms such as "-5", "(5)" or
        // "1,000".
        return int.TryParse(intString, NumberStyles.AllowLeadingSign |
                                       NumberStyles.AllowTrailingSign |
                                       NumberStyles.AllowDecimalPoint |
                                       NumberStyles.AllowParentheses |
                                       NumberStyles.AllowThousands    |
                                       NumberStyles.AllowExponent     |
                                       NumberStyles.AllowCurrencySymbol |
                                       NumberStyles.Integer,
                                       CultureInfo.InvariantCulture, out result);
    }

    /// <summary>
    /// targetId is left untouched when the key is missing or does not parse, so the caller's value
    /// acts as the default.
    /// </summary>
    public void TryGetTargetId(string key, ref uint targetId) {
        string idString = GetProperty(key);
        if (idString == null) {
            return;
        }
        if (uint.TryParse(idString, out uint loadedId)) {
            targetId = loadedId;
        }
    }

    public BehaviorTarget BehaviorTargetForProperty(string key) {
        string idString = GetProperty(key);
        if (idString == null) {
            return null;
        }
        if (uint.TryParse(idString, out uint targetId)) {
            return TargetManager.Get(targetId);
        }
        return null;
    }

    public bool BoolProperty(string key) {
        string boolString = GetProperty(key);
        if (boolString == null) {
            return false;
        }
        // Any stored text other than "0" counts as true here, whereas TryGetBool only treats "1"
        // as true.
        return boolString != "0";
    }

    public int IntProperty(string key) {
        string intString = GetProperty(key);
        if (intString == null) {
            return 0;
        }
        if (int.TryParse(intString, NumberStyles.AllowLeadingSign |
                                       NumberStyles.AllowTrailingSign |
                                       NumberStyles.AllowDecimalPoint |
                                       NumberStyles.AllowParentheses |
                                       NumberStyles.AllowThousands    |
                                       NumberStyles.AllowExponent     |
                                       NumberStyles.AllowCurrencySymbol |
                                       NumberStyles.Integer,
        CultureInfo.InvariantCulture, out int result)) {
            return result;
        }
        // Unparsable text is logged and read as 0, which looks the same as a stored 0.
        Debug.LogError("Unable to parse int property: " + intString);
        return 0;
    }

    public float FloatProperty(string key) {
        var floatString = GetProperty(key);
        return GameUtility.ParsedFloat(floatString);
    }

    public bool TryGetBool(string key, out bool result) {
        string boolString = GetProperty(key);
        if (boolString == null) {
            result = false;
            return false;
        }
        // Only the exact string "1" gives true. The method still reports success for any other
        // stored text.
        result = boolString == "1";
        return true;
    }

    public bool TryGetFloat(string key, out float result) {
        string floatString = GetProperty(key);
        if (floatString == null) {
            result = 0;
            return false;
        }
        result = GameUtility.ParsedFloat(floatString);
        return true;
    }

    public bool TryGetString(string key, out string result) {
        string strVal = GetProperty(key);
        result = strVal;
        return result != null;
    }

    public List<GridPos> PosListForProperty(string key) {
        List<GridPos> resultPositions = new List<GridPos>();
        string posListString = GetProperty(key);
        if (string.IsNullOrEmpty(posListString)) {
            return resultPositions;
        }
        string[] posList = posListString.Split(new char[]{';'});
        foreach (string nextPos in posList) {
            GridPos targetPos;
            // Unreadable entries are logged and dropped, so the returned list can be shorter than
            // the stored one.
            if (PositionData.ReadPosition(nextPos, out targetPos)) {
                resultPositions.Add(targetPos);
            } else {
                Debug.LogError("Can't read pos " + nextPos);
            }
        }
        return resultPositions;
    }

    public ItemType ItemForProperty(string key) {
        return Item.Deserialized(GetProperty(key));
    }

    public List<ItemType> ItemListForProperty(string key) {
        List<ItemType> resultItems = new List<ItemType>();
        string itemListString = GetProperty(key);
        if (string.IsNullOrEmpty(itemListString)) {
            return resultItems;
        }
        string[] itemList = itemListString.Split(new char[]{';'});
        foreach (string nextItem in itemList) {
            // Each entry is passed to Item.Deserialized without a validity check, so the result
            // has one item per stored entry.
            resultItems.Add(Item.Deserialized(nextItem));
        }
        return resultItems;
    }

    // SPECIFICALLY an enum property string
    public void TryLoadEnumProperty<T>(string key, PropertyItem<T> targetProperty) {
        string enumString = GetProperty(key);
        if (enumString == null) {
            return;
        }
        // Enum.IsDefined with a string matches only declared member names, with exact casing, so
        // numeric strings are ignored. T must be an enum type. The value goes through
        // InitializeValue, which does not fire the change delegate.
        if (Enum.IsDefined(typeof(T), enumString)) {
            T parsedEnum = (T)Enum.Parse(typeof(T), enumString);
            targetProperty.InitializeValue(parsedEnum);
        }
    }

    public void TryGetEnumProperty<T>(string key, ref T parsedEnum) {
        TryLoadEnumFromString<T>(GetProperty(key), ref parsedEnum);
    }

    // STATIC version for loading _other_ property item that is of an enum property.
    public static void TryLoadEnumFromString<T>(string propertyString, ref T parsedEnum) {
        if (propertyString == null) {
            return;
        }
        if (Enum.IsDefined(typeof(T), propertyString)) {
            parsedEnum = (T)Enum.Parse(typeof(T), propertyString);
        }
    }

    public void AddList<T>(string key, List<T> list, char separatorChar) {
        if (list == null) {
            return;
        }
        if (properties == null) {
            properties = new List<BehaviorProperty>();
        }
        StringBuilder valueString = new StringBuilder();
        bool isFirst = true;
        foreach (T element in list) {
            if (!isFirst) {
                valueString.Append(separatorChar);
            }
            // Each element is written through its ToString form, separated by separatorChar.
            valueString.Append(element);
            isFirst = false;
        }
        properties.Add(new BehaviorProperty(key, valueString.ToString()));
    }

    public List<T> ParsedList<T>(string key, char separatorChar) {
        var listString = GetProperty(key);
        if (listString == null) {
            return null;
        }
        // An empty stored string also gives null, so a list saved with AddList when it had no
        // elements reads back as null rather than as an empty list.
        if (listString.Length == 0) {
            return null;
        }

        // Each piece is converted to T with Convert.ChangeType, so T must be a type convertible
        // from a string.
        var ret = listString?.Split(new char[]{ separatorChar }).Select(x => Convert.ChangeType(x, typeof(T))).Cast<T>().ToList();
        return ret;
    }
    #endregion

    public virtual void Clear() {
        properties?.Clear();
    }

    // Implement this in derived classes to swap
    // values around when the Source path is reversed
    public virtual void RotateData(bool reverse) { }
}
