/*
 * Holds shared helpers: a singleton that owns reusable collections, invariant-culture number
 * formatting and parsing, editor-only logging and debug drawing, a lazily built white-noise table,
 * and bit-flag arithmetic on ints. Each GetFresh helper clears and returns the same instance every
 * time, so a caller must be done with one result before that getter runs again. The singleton must
 * be constructed before any of them run, and constructing again replaces Instance and the static
 * corner arrays.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using System.IO;
using System;
using System.Globalization;
using Debug = UnityEngine.Debug;

public class GameUtility
{
    public HashSet<ItemType> reusableItemHashSet;
    List<ItemType> reusableItemList;
    public List<RecipeType> reusableRecipeTypeList;
    List<GridPos> reusableGridPosList;
    HashSet<GridPos> reusableGridPosSet;
    static int[,] UniformWhiteNoise;
    public static float[] reusableHeightCorners;
    public static float[] flatHeightCorners;
    const int whiteNoiseSize = 128;
    public static List<QueuedResourceRemoval> reusableResourceRemovalQueue = new List<QueuedResourceRemoval>();
    Dictionary<ItemType, int> reusableItemDictionary;
    public static Dictionary<BuildingType, int> reusableBuildingCounter = new Dictionary<BuildingType, int>();
    public HashSet<Coord> miningCoordSet;
    public static ItemList reusableItemListObj = new ItemList();
    static GameUtility _instance;
    public static GameUtility Instance
    {
        get
        {
            return _instance;
        }
    }
    /// <summary>
    /// Each construction points the static Instance at the new object; the item collections compare
    /// with ItemEqualityComparer and the mining set with CoordEqualityComparer instead of default
    /// equality.
    /// </summary>
    public GameUtility()
    {
        _instance = this;
        reusableItemHashSet = new HashSet<ItemType>(new ItemEqualityComparer());
        reusableItemDictionary = new Dictionary<ItemType, int>(new ItemEqualityComparer());
        reusableItemList = new List<ItemType>();
        reusableRecipeTypeList = new List<RecipeType>();
        reusableGridPosList = new List<GridPos>();
        reusableGridPosSet = new HashSet<GridPos>();
        miningCoordSet = new HashSet<Coord>(new CoordEqualityComparer());
        reusableHeightCorners = new float[4];
        flatHeightCorners = new float[4];
    }

    /// <summary>
    /// Commas become dots before parsing; int.TryParse in its default integer style accepts neither
    /// separator, so input holding either returns false with i set to 0.
    /// </summary>
    public static bool TryParse(string s, out int i)
    {
        // this is obv a half measure but a lot of places recalc with this
        return int.TryParse(s.Replace(',', '.'), out i);
    }

    public static string FloatStorageValue(float valueToStore)
    {
        return valueToStore.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns 0 for null or unparseable text, logging an error for the latter; commas become dots,
    /// so "1,5" and "1.5" both give 1.5 under the invariant culture that FloatStorageValue writes
    /// with.
    /// </summary>
    public static float ParsedFloat(string floatAsString)
    {
        if (floatAsString == null)
        {
            return 0f;
        }
        string sanitized = floatAsString.Replace(',', '.');
        if (float.TryParse(sanitized, NumberStyles.Any, CultureInfo.InvariantCulture, out float test))
        {
            return test;
        }
        Debug.LogError("Unable to parse float property: " + sanitized);
        return 0f;
    }

    public static int Trunc(float f)
    {
        return (int)f;
    }

    public static string ConvertToString(float f)
    {
        return f.ToString(CultureInfo.InvariantCulture);
    }

    public static string ConvertToString(int i)
    {
        return i.ToString(CultureInfo.InvariantCulture);
    }

    public static string ConvertToString(uint i)
    {
        return i.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Because of the Conditional attribute, calls and their argument expressions are dropped from
    /// builds where UNITY_EDITOR is not defined; the same holds for the methods below with their
    /// own symbols.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void SetEditorName(GameObject go, string s)
    {
        go.name = s;
    }

    [Conditional("UNITY_EDITOR")]
    public static void DrawDebugLine(GridPos p, Color c)
    {
        Debug.DrawLine(p.WorldVector, p.WorldVector + new Vector3(0, 5, 0), c, 2);
    }

    [Conditional("UNITY_EDITOR_X")]
    public static void DebugItemTransfer(string s)
    {
        Debug.Log("DebugItemTransfer: " + s);
    }

    [Conditional("UNITY_EDITOR")]
    public static void LogEditor(string s)
    {
        Debug.Log("EDITOR: " + s);
    }

    [Conditional("UNITY_EDITOR")]
    public static void InternalLog(DataLog log, string s, bool print)
    {
        log.Log(s, print);
    }

    public static float WhiteNoiseFloat(int x, int z)
    {
        // Scales the raw noise down by 100, and WhiteNoiseRotation uses the result directly as a
        // yaw in degrees.
        return GetWhiteNoise(x, z) / 100f;
    }

    public static float WhiteNoiseFloatNormalized(int x, int z)
    {
        // Dividing by int.MaxValue maps any non-negative table entry into the range 0 to 1.
        return GetWhiteNoise(x, z) / (float)int.MaxValue;
    }

    public static Quaternion WhiteNoiseRotation(int x, int z)
    {
        return Quaternion.Euler(0, WhiteNoiseFloat(x, z), 0);
    }

    /// <summary>
    /// Builds the 128x128 table on first use from a RepeatableRandom seeded with a constant, then
    /// reuses it; both coordinates go through Utility.PositiveModulo with the table size before
    /// indexing.
    /// </summary>
    public static int GetWhiteNoise(int x, int z)
    {
        if (UniformWhiteNoise == null)
        {
            var r = RepeatableRandom.SeededInstance(82);
            UniformWhiteNoise = new int[whiteNoiseSize, whiteNoiseSize];
            for (int xtemp = 0; xtemp < whiteNoiseSize; xtemp++)
            {
                for (int ztemp = 0; ztemp < whiteNoiseSize; ztemp++)
                {
                    UniformWhiteNoise[xtemp, ztemp] = r.Next(int.MaxValue);
                }
            }
        }
        return UniformWhiteNoise[Utility.PositiveModulo(x, whiteNoiseSize), Utility.PositiveModulo(z, whiteNoiseSize)];
    }

    /// <summary>
    /// Returns the shared list after clearing it, so whatever an earlier caller put in it is lost
    /// and a result must not be held across calls.
    /// </summary>
    public static List<ItemType> GetFreshItemList()
    {
        Instance.reusableItemList.Clear();
        return Instance.reusableItemList;
    }

    public static Dictionary<ItemType, int> GetFreshItemDictionary()
    {
        Instance.reusableItemDictionary.Clear();
        return Instance.reusableItemDictionary;
    }

    public static List<GridPos> GetFreshGridPosList()
    {
        Instance.reusableGridPosList.Clear();
        return Instance.reusableGridPosList;
    }

    public static HashSet<GridPos> GetFreshGridPosSet()
    {
        Instance.reusableGridPosSet.Clear();
        return Instance.reusableGridPosSet;
    }
    public static HashSet<ItemType> GetFreshItemHashSet()
    {
        Instance.reusableItemHashSet.Clear();
        return Instance.reusableItemHashSet;
    }

    /// <summary>
    /// Shares the set returned by GetFreshItemHashSet, so either call wipes what the other
    /// returned.
    /// </summary>
    public static HashSet<ItemType> ReusableHashSetWithItem(ItemType t)
    {
        Instance.reusableItemHashSet.Clear();
        Instance.reusableItemHashSet.Add(t);
        return Instance.reusableItemHashSet;
    }

    public static GridPos OverlayPosition(Coord c, StructureOverlayLayer layer)
    {
        return new GridPos(c.x, GridPos.GridHeightForOverlayLayer(layer), c.z);
    }

    /// <summary>
    /// Copies the raw float bytes, 4 per value, into a byte array before encoding: 3 floats make 12
    /// bytes and 16 Base64 characters.
    /// </summary>
    public static string ToBase64String(float[] floatArray)
    {
        var byteArray = new byte[floatArray.Length * 4];
        Buffer.BlockCopy(floatArray, 0, byteArray, 0, byteArray.Length);
        return Convert.ToBase64String(byteArray);
    }
    public static bool IsFlagSet(int summaryValue, int flag)
    {
        return (summaryValue & (1 << flag)) > 0;
    }
    /// <summary>
    /// flag is a bit index: flag 3 set to true turns 0b0001 into 0b1001, and set to false turns it
    /// back.
    /// </summary>
    public static void SetFlag(ref int summaryValue, int flag, bool nextState)
    {
        if (nextState)
        {
            summaryValue = summaryValue | (1 << flag);
        }
        else
        {
            summaryValue = summaryValue & ~(1 << flag);
        }
    }
    /// <summary>
    /// Unlike SetFlag, flag is already a mask here, so several bits can be set or cleared at once.
    /// </summary>
    public static void SetShiftedFlag(ref int summaryValue, int flag, bool nextState)
    {
        if (nextState)
        {
            summaryValue = summaryValue | flag;
        }
        else
        {
            summaryValue = summaryValue & ~flag;
        }
    }
    public static bool IsShiftedFlagSet(int summaryValue, int flag)
    {
        return (summaryValue & flag) > 0;
    }
    /// <summary>
    /// ORs into summaryValue the bits of testValue that lie in the window [offset, offset+size),
    /// each moved one place up (down when reverse) and wrapped within the window. Bits outside the
    /// window are not copied, and bits already in summaryValue are never cleared. With offset 0,
    /// size 4 and testValue 0b1001, bit 0 moves to 1 and bit 3 wraps to 0, giving 0b0011.
    /// </summary>
    public static void RotateFlag(ref int summaryValue, int testValue, int offset, int size, bool reverse)
    {
        int increment = reverse ? -1 : 1;
        for (int i = offset, end = offset + size; i < end; i++)
        {
            if (IsFlagSet(testValue, i))
            {
                int newI = i + increment;
                if (newI < offset)
                {
                    newI += size;
                }
                else if (newI >= end)
                {
                    newI -= size;
                }
                SetFlag(ref summaryValue, newI, true);
            }
        }
    }
    /// <summary>
    /// Shift and subtraction bind tighter than &amp;, so this is ((1 &lt;&lt; numBits) - 1) &amp;
    /// (number &gt;&gt; offset): number 0b110100 with 3 bits at offset 2 gives 0b101, which is 5.
    /// </summary>
    public static int ExtractedBits(int number, int numBits, int offset)
    {
        return (1 << numBits) - 1 & number >> offset;
    }

    static public void ShowFile(string fullName)
    {   // not sure if this is going to be exploitable without future security measures.
        Application.OpenURL(Path.GetDirectoryName(fullName));
    }
    // invalid for gameobjects
    public static PropertyItem<T> DeepCopyProperty<T>(PropertyItem<T> propertyToCopy)
    {
        if (propertyToCopy == null)
        {
            return null;
        }
        PropertyItem<T> copy = new PropertyItem<T>();
        copy.InitializeValue(propertyToCopy.value);
        return copy;
    }
}
