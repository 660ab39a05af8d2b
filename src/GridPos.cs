/*
 * Immutable integer grid position with value equality, used as a set key and as the unit of grid
 * geometry. y counts blocks of blockHeight world units, but y values from 1000 upward are overlay
 * layer slots rather than heights, and world conversions place them at a fixed overlay height.
 * GridData direction indices map to unit offsets, with +z as north and +x as east. The helpers
 * build on that mapping for rotation, neighbour tests, distances, one-axis runs and a one-byte
 * height encoding.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics.CodeAnalysis;

public readonly struct GridPos : IEquatable<GridPos>
{

    public int x { get; }
    public int y { get; }
    public int z { get; }
    public static GridPos Zero = new GridPos(0, 0, 0);
    public static float CornerMax = 0.5f;
    public static float CornerMid = .25f;
    /// <summary>
    /// World units per grid y step; WorldVector, worldY, the byte height helpers and
    /// RoundedPosFromWorldVector all scale by it.
    /// </summary>
    public static float blockHeight = 0.5f;
    public static float logicHeight = -2;
    public static float steamHeight = -2;
    public static float miningHeight = -2;
    public static float overlayWorldHeight = -2;

    /// <summary>
    /// Every y at or above this value, 1000, is treated as an overlay slot rather than a height;
    /// the layer constants below are spaced 100 apart.
    /// </summary>
    public static int minOverlayLayer = manaLayer;
    public const int manaLayer = 1000;
    public const int steamLayer = 1100;
    public const int omniLayer = 1200;
    public const int miningLayer = 1300;
    public const int waterLayer = 1400;

    public GridPos(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    /// <summary>
    /// Truncates each component toward zero and does not divide y by blockHeight, unlike
    /// RoundedPosFromWorldVector: (1.7, 1.2, -0.6) gives (1, 1, 0) here but (2, 2, -1) there.
    /// </summary>
    public GridPos(Vector3 v)
    {
        this.x = (int)v.x;
        this.y = (int)v.y;
        this.z = (int)v.z;
    }

    public float worldY
    {
        get
        {
            return WorldY(y);
        }
    }

    /// <summary>
    /// Normal heights scale by blockHeight, so y 3 becomes 1.5; any overlay slot collapses to
    /// overlayWorldHeight.
    /// </summary>
    static float WorldY(int testY)
    {
        if (testY >= minOverlayLayer)
        {
            return overlayWorldHeight;
        }
        return testY * blockHeight;
    }

    public static int GridHeightForOverlayLayer(StructureOverlayLayer layer)
    {
        switch (layer)
        {
            case StructureOverlayLayer.Mana: return manaLayer;
            case StructureOverlayLayer.Steam: return steamLayer;
            case StructureOverlayLayer.Omni: return omniLayer;
            case StructureOverlayLayer.Mining: return miningLayer;
            case StructureOverlayLayer.Water: return waterLayer;

            // An unknown layer gives 0, which is an ordinary ground height rather than an overlay
            // slot.
            default:
                return 0;
        }
    }

    public static StructureOverlayLayer OverlayLayerForGridHeight(int y)
    {
        switch (y)
        {
            case manaLayer: return StructureOverlayLayer.Mana;
            case steamLayer: return StructureOverlayLayer.Steam;
            case omniLayer: return StructureOverlayLayer.Omni;
            case miningLayer: return StructureOverlayLayer.Mining;
            case waterLayer: return StructureOverlayLayer.Water;

            // Any y that is not exactly one of the layer constants gives None.
            default:
                return StructureOverlayLayer.None;
        }
    }

    public Vector3 WorldVector
    {
        get
        {
            // Overlay slots are drawn one unit above overlayWorldHeight, which is -1 with the
            // default of -2.
            if (y >= minOverlayLayer)
            {
                return OverlayWorldVector;
            }
            return new Vector3(x, y * blockHeight, z);
        }
    }

    public GridPos OverlayLayerPos(StructureOverlayLayer layer)
    {
        int overlayY = GridHeightForOverlayLayer(layer);
        return new GridPos(x, overlayY, z);
    }

    Vector3 OverlayWorldVector
    {
        get
        {
            return new Vector3(x, overlayWorldHeight + 1, z);
        }
    }

    /// <summary>
    /// Returns the raw grid components without blockHeight scaling; the direction helpers use it to
    /// get unit vectors.
    /// </summary>
    public Vector3 Vector
    {
        get
        {
            return new Vector3(x, y, z);
        }
    }

    public GridPos Offset(GridPos offset)
    {
        return new GridPos(x + offset.x, y + offset.y, z + offset.z);
    }

    public GridPos WithHeight(int gridY)
    {
        return new GridPos(x, gridY, z);
    }

    /// <summary>
    /// Converts the move direction to a direction index first, so Up and Down shift y by one.
    /// </summary>
    public GridPos Offset(MoveDir moveDir)
    {
        var globalDir = GlobalDirForMoveDir(moveDir);
        var offset = OffsetForBlockDir(globalDir);
        return Offset(offset);
    }

    public GridPos Offset(int dirInt)
    {
        var offset = OffsetForBlockDir(dirInt);
        return Offset(offset);
    }

    /// <summary>
    /// Quarter turns clockwise about the y axis: one turn maps (x, y, z) to (z, y, -x), which turns
    /// the north offset (0,0,1) into east (1,0,0). Counts 0 to 3 and -1 are handled; any other
    /// count is logged and the position is returned unchanged.
    /// </summary>
    public GridPos Rotated(int numClockwiseRotations)
    {
        if (numClockwiseRotations == 1)
        {
            return new GridPos(z, y, x * -1);
        }
        if (numClockwiseRotations == 2)
        {
            return new GridPos(x * -1, y, z * -1);
        }
        if (numClockwiseRotations == 3 || numClockwiseRotations == -1)
        {
            return new GridPos(z * -1, y, x);
        }
        if (numClockwiseRotations != 0)
        {
            Debug.LogError("Tried to rotate GridPos with invalid numClockwise: " + numClockwiseRotations);
        }
        return this;
    }

    public static Vector3 VectorForBlockDir(int dirInt)
    {
        return OffsetForBlockDir(dirInt).Vector;
    }

    public static Vector3 VectorForBlockDir(MoveDir d)
    {
        return OffsetForBlockDir(GlobalDirForMoveDir(d)).Vector;
    }

    /// <summary>
    /// Reads the position as a unit offset and checks y, then z, then x, so (1,0,1) counts as
    /// north; zero, longer or other offsets give dirSelf.
    /// </summary>
    public int CalcDir()
    {
        if (y == 1)
        {
            return GridData.dirUp;
        }
        if (y == -1)
        {
            return GridData.dirDown;
        }
        if (z == 1)
        {
            return GridData.dirN;
        }
        if (z == -1)
        {
            return GridData.dirS;
        }
        if (x == 1)
        {
            return GridData.dirE;
        }
        if (x == -1)
        {
            return GridData.dirW;
        }
        return GridData.dirSelf;
    }

    /// <summary>
    /// Values 0–3 pass through; anything else logs an error and falls back to 0.
    /// </summary>
    public static int CardinalIndexForMoveDir(MoveDir dir)
    {
        var index = (int)dir;
        if (index >= 0 && index < GridData.cardinalMax)
        {
            return (int)dir;
        }
        Debug.LogError("Can't get cardinal dir for move dir " + dir);
        return 0;
    }

    /// <summary>
    /// Only Up and Down are renumbered; every other value is cast straight across, so the
    /// horizontal values of both schemes are treated as the same ints.
    /// </summary>
    public static MoveDir MoveDirForGlobalDir(int dir)
    {
        switch (dir)
        {
            case GridData.dirUp: return MoveDir.Up;
            case GridData.dirDown: return MoveDir.Down;
            default: return (MoveDir)dir;
        }
    }

    public static int GlobalDirForMoveDir(MoveDir d)
    {
        switch (d)
        {
            case MoveDir.Up: return GridData.dirUp;
            case MoveDir.Down: return GridData.dirDown;
            default: return (int)d;
        }
    }

    /// <summary>
    /// +z is north and +x is east; Self and any unlisted index give the zero offset.
    /// </summary>
    public static GridPos OffsetForBlockDir(int dirInt)
    {
        switch (dirInt)
        {
            case GridData.dirN:
                return new GridPos(0, 0, 1);
            case GridData.dirNE:
                return new GridPos(1, 0, 1);
            case GridData.dirE:
                return new GridPos(1, 0, 0);
            case GridData.dirSE:
                return new GridPos(1, 0, -1);
            case GridData.dirS:
                return new GridPos(0, 0, -1);
            case GridData.dirSW:
                return new GridPos(-1, 0, -1);
            case GridData.dirW:
                return new GridPos(-1, 0, 0);
            case GridData.dirNW:
                return new GridPos(-1, 0, 1);
            case GridData.dirUp:
                return new GridPos(0, 1, 0);
            case GridData.dirDown:
                return new GridPos(0, -1, 0);
            case GridData.dirSelf:
                return Zero;
            default:
                return Zero;
        }
    }


    public GridPos Up
    {
        get
        {
            return new GridPos(x, y + 1, z);
        }
    }

    public GridPos Down
    {
        get
        {
            return new GridPos(x, y - 1, z);
        }
    }

    public bool Matches(GridPos other)
    {
        return other.x == x && other.y == y && other.z == z;
    }

    public override string ToString()
    {
        return String.Format("({0},{1},{2})", x, y, z);
    }

    /// <summary>
    /// Standard 17/31 polynomial hash, computed unchecked so that overflow wraps instead of
    /// throwing.
    /// </summary>
    public override int GetHashCode()
    {
        unchecked
        {
            var prime = 31;
            int result = 17;
            result = result * prime + x;
            result = result * prime + y;
            result = result * prime + z;
            return result;
        }
    }

    /// <summary>
    /// Boxed comparison; an object that is null or not a GridPos is never equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (!(obj is GridPos))
        {
            return false;
        }
        return Equals((GridPos)obj);
    }

    public bool Equals(GridPos other)
    {
        return x == other.x && y == other.y && z == other.z;
    }

    /*------------not object agnostic, dont't use for save file gridPositions-----------------------------------*/

    public Vector3 VectorWithHeight(float h)
    {
        return new Vector3(x, h, z);
    }

    /// <summary>
    /// Compares the squared horizontal distance, ignoring y, with sqrRadius: offsets (2, 1) give 4
    /// + 1 = 5, which is inside a sqrRadius of 5. The first check rejects large positive offsets
    /// before squaring.
    /// </summary>
    public bool IsInSqrRadius(GridPos other, int sqrRadius)
    {
        int xOffset = x - other.x;
        int zOffset = z - other.z;
        if (xOffset > sqrRadius || zOffset > sqrRadius)
        {
            return false;
        }
        return xOffset * xOffset + zOffset * zOffset <= sqrRadius;
    }


    /// <summary>
    /// A square test: each horizontal axis may differ by up to radius, so a diagonal offset of
    /// (radius, radius) is inside.
    /// </summary>
    public bool IsInRadius(GridPos other, int radius)
    {
        return Mathf.Abs(x - other.x) <= radius && Mathf.Abs(z - other.z) <= radius;
    }

    public bool IsInBlockDistance(GridPos other, int distance)
    {
        return BlockDistance(other) <= distance;
    }

    /// <summary>
    /// Manhattan distance over x and z only; (0,5,0) to (2,0,-3) is 5.
    /// </summary>
    public int BlockDistance(GridPos other)
    {
        return Mathf.Abs(other.x - x) + Mathf.Abs(other.z - z);
    }

    /// <summary>
    /// Euclidean horizontal distance compared in squared form, which avoids a square root; y is
    /// ignored.
    /// </summary>
    public bool IsInWorldDistance(GridPos other, float distance)
    {
        return Vector2.SqrMagnitude(new Vector2(x, z) - new Vector2(other.x, other.z)) <= distance * distance;
    }

    /// <summary>
    /// Reverses WorldVector for ordinary heights: rounds x and z, and rounds y after dividing it by
    /// blockHeight.
    /// </summary>
    public static GridPos RoundedPosFromWorldVector(Vector3 v)
    {
        return new GridPos(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y / blockHeight), Mathf.RoundToInt(v.z));
    }

    public GridPos Minus(GridPos other)
    {
        return new GridPos(x - other.x, y - other.y, z - other.z);
    }

    /// <summary>
    /// Maps a side or diagonal to a corner index 0–3, ordered NE, SE, SW, NW, the same order
    /// GridData uses for corner heights. Diagonals map directly, so dirSW gives 2. A cardinal side
    /// takes its clockwise corner when clockwiseOffset is set, so N gives 0 (NE); otherwise it
    /// takes its counter-clockwise corner, so N gives 3 (NW) and E gives 0 (NE).
    /// </summary>
    public static int CornerIndexForSide(int dirInt, bool clockwiseOffset)
    {
        if (dirInt >= GridData.dirNE)
        {
            return dirInt - GridData.dirNE;
        }
        if (clockwiseOffset)
        {
            return dirInt;
        }
        if (dirInt == GridData.dirN)
        {
            return GridData.dirW;
        }
        return dirInt - 1;
    }

    /// <summary>
    /// Adds the positions from start up to but not including end along z, in either direction,
    /// keeping start's x and y; equal z adds nothing. z 2 to 5 adds 2, 3, 4, and z 5 to 2 adds 5,
    /// 4, 3. The Y and X versions below work the same way on their own axis.
    /// </summary>
    public static void AddDeltaZToList(GridPos start, GridPos end, List<GridPos> list)
    {
        int test = start.z;
        if (test < end.z)
        {
            for (; test < end.z; test++)
            {
                list.Add(new GridPos(start.x, start.y, test));
            }
            return;
        }
        if (test > end.z)
        {
            for (; test > end.z; test--)
            {
                list.Add(new GridPos(start.x, start.y, test));
            }
            return;
        }
    }

    public static void AddDeltaYToList(GridPos start, GridPos end, List<GridPos> list)
    {
        int test = start.y;
        if (test < end.y)
        {
            for (; test < end.y; test++)
            {
                list.Add(new GridPos(start.x, test, start.z));
            }
            return;
        }
        if (test > end.y)
        {
            for (; test > end.y; test--)
            {
                list.Add(new GridPos(start.x, test, start.z));
            }
            return;
        }
    }

    public static void AddDeltaXToList(GridPos start, GridPos end, List<GridPos> list)
    {
        int test = start.x;
        if (test < end.x)
        {
            for (; test < end.x; test++)
            {
                list.Add(new GridPos(test, start.y, start.z));
            }
            return;
        }
        if (test > end.x)
        {
            for (; test > end.x; test--)
            {
                list.Add(new GridPos(test, start.y, start.z));
            }
            return;
        }
    }

    /// <summary>
    /// Gives the direction to a face-adjacent neighbour only; the same position, diagonals and
    /// anything farther give dirNone.
    /// </summary>
    public int DirTo(GridPos other)
    {
        if (other.z == z)
        {
            if (other.y == y)
            {
                if (other.x == x + 1)
                {
                    return GridData.dirE;
                }
                if (other.x == x - 1)
                {
                    return GridData.dirW;
                }
            }
            else
            {
                if (other.x == x)
                {
                    if (other.y == y + 1)
                    {
                        return GridData.dirUp;
                    }
                    if (other.y == y - 1)
                    {
                        return GridData.dirDown;
                    }
                }
            }
        }
        else
        {
            if (other.x == x && other.y == y)
            {
                if (other.z == z + 1)
                {
                    return GridData.dirN;
                }
                if (other.z == z - 1)
                {
                    return GridData.dirS;
                }
            }
        }
        return GridData.dirNone;
    }

    /// <summary>
    /// Coarse direction by axis order. With equal z, x decides before y; with differing z and equal
    /// x, z decides. When both x and z differ only y can decide, so (x+3, y, z+2) gives dirNone
    /// while (x, y+5, z+2) gives dirN.
    /// </summary>
    public int FuzzyDirTo(GridPos other)
    {
        if (other.z == z)
        {
            if (other.x > x)
            {
                return GridData.dirE;
            }
            if (other.x < x)
            {
                return GridData.dirW;
            }
            if (other.y > y)
            {
                return GridData.dirUp;
            }
            if (other.y < y)
            {
                return GridData.dirDown;
            }
        }
        else
        {
            if (other.x == x)
            {
                if (other.z > z)
                {
                    return GridData.dirN;
                }
                if (other.z < z)
                {
                    return GridData.dirS;
                }
                if (other.y > y)
                {
                    return GridData.dirUp;
                }
                if (other.y < y)
                {
                    return GridData.dirDown;
                }
            }
            else
            {
                if (other.y > y)
                {
                    return GridData.dirUp;
                }
                if (other.y < y)
                {
                    return GridData.dirDown;
                }
            }
        }
        return GridData.dirNone;
    }

    /// <summary>
    /// Formats as "Count:2;(0,0,0),(1,0,0)," with a trailing comma; a null list gives "Empty".
    /// </summary>
    public static string PrintedPosList(List<GridPos> list)
    {
        if (list == null)
        {
            return "Empty";
        }
        StringBuilder sb = new StringBuilder();
        sb.Append("Count:" + list.Count + ";");
        foreach (var p in list)
        {
            sb.Append(p.ToString());
            sb.Append(",");
        }
        return sb.ToString();
    }
    /// <summary>
    /// Drops y, keeping only the horizontal column.
    /// </summary>
    public Coord GetCoord()
    {
        return new Coord(x, z);
    }

    /// <summary>
    /// World height is rounded to grid steps first: 1.3 / 0.5 = 2.6 rounds to 3 and is stored as
    /// 131, which WorldHeightFromByte reads back as 1.5.
    /// </summary>
    public static byte ByteFromWorldHeight(float h)
    {
        return ByteFromGridHeight(Mathf.RoundToInt(h / blockHeight));
    }

    /// <summary>
    /// Clamps y to -128..127 and adds 128 so it fits a byte, so y -3 becomes 125; any y above 127,
    /// including every overlay slot, becomes 255. GridHeightFromByte undoes the offset.
    /// </summary>
    public static byte ByteFromGridHeight(int y)
    {
        return Convert.ToByte(Mathf.Clamp(y, SByte.MinValue, SByte.MaxValue) + -SByte.MinValue);
    }

    public static int GridHeightFromByte(byte b)
    {
        return b + SByte.MinValue;
    }

    public static float WorldHeightFromByte(byte b)
    {
        return GridHeightFromByte(b) * blockHeight;
    }

    /// <summary>
    /// Picks the position with the least Manhattan distance, keeping the first one in the set's
    /// enumeration order on ties. Returns false with result Zero for a null or empty set.
    /// </summary>
    public static bool TryGetClosestGridPosInList(GridPos origin, HashSet<GridPos> testValues, out GridPos result)
    {
        result = Zero;
        if (testValues != null)
        {
            bool isFirst = false;
            int closest = int.MaxValue;
            foreach (var p in testValues)
            {
                int dist = origin.BlockDistance(p);
                if (dist < closest)
                {
                    closest = dist;
                    result = p;
                    isFirst = true;
                }
            }
            return isFirst;
        }
        return false;
    }

    /// <summary>
    /// Returns true as soon as any position of smallerSet is in largerSet, so an empty smallerSet
    /// gives false.
    /// </summary>
    public static bool IsSetInSet(HashSet<GridPos> largerSet, HashSet<GridPos> smallerSet)
    {
        foreach (var p in smallerSet)
        {
            if (largerSet.Contains(p))
            {
                return true;
            }
        }
        return false;
    }
}
