using System;
using UnityEngine;

/// <summary>
/// Used for storing height and filling information for a top face.
/// </summary>
[Serializable]
public struct GroundFillData
{
    /// <summary>
    /// This state is generated based on the heights of corners.
    /// </summary>
    public GroundFillState fillState;
    /// <summary>
    /// This is the direction of uphill for a slope. -1 is for nonsloped or circular pyramid tops.
    /// </summary>
    public int rampDir;
    // Global positions of the 4 corners of the top block top. In NE, SE, SW, Nw ordering to match direction enums
    public float corner0_NE;
    public float corner1_SE;
    public float corner2_SW;
    public float corner3_NW;

    /// <summary>
    /// Marks a block as supported with a flat top: all four corners sit at the same global height,
    /// and there is no ramp direction.
    /// </summary>
    public static GroundFillData FullSupportFill(float globalY) {
        return new GroundFillData(GroundFillState.EmptyButSupported, -1, globalY, globalY, globalY, globalY);
    }
    public static GroundFillData Empty()
    {
        // Every corner is float.MinValue, so any real height compares higher, and GetGlobalMax on
        // an empty fill returns float.MinValue.
        return new GroundFillData(GroundFillState.None, -1, float.MinValue, float.MinValue, float.MinValue, float.MinValue);
    }

    /// <summary>
    /// The array must hold at least four entries in NE, SE, SW, NW order. Extra entries are
    /// ignored.
    /// </summary>
    public GroundFillData(GroundFillState state, int dir, float[] foundationCornerHeights)
    {
        fillState = state;
        rampDir = dir;
        corner0_NE = foundationCornerHeights[0];
        corner1_SE = foundationCornerHeights[1];
        corner2_SW = foundationCornerHeights[2];
        corner3_NW = foundationCornerHeights[3];
    }

    public GroundFillData(GroundFillState state, int dir, float c0, float c1, float c2, float c3)
    {
        fillState = state;
        rampDir = dir;
        corner0_NE = c0;
        corner1_SE = c1;
        corner2_SW = c2;
        corner3_NW = c3;
    }

    /// <summary>
    /// Cliff and uneven states count as irregular. Every other fill state, including Full and None,
    /// does not.
    /// </summary>
    public bool IsIrregular()
    {
        return (fillState == GroundFillState.CliffBase ||
            fillState == GroundFillState.CliffSide ||
            fillState == GroundFillState.PartialUneven ||
            fillState == GroundFillState.SteepUneven);
    }

    public float GetGlobalMax()
    {
        float max = float.NegativeInfinity;
        for (int i = 0; i < 4; i++) {
            float corner = GetGlobalCornerHeight(i);
            if (corner > max) {
                max = corner;
            }
        }
        return max;
    }

    public float GetGlobalMin()
    {
        // The max scan starts from NegativeInfinity but this one starts from float.MaxValue.
        // Either start gives the true extreme of the four corners.
        float min = float.MaxValue;
        for (int i = 0; i < 4; i++) {
            float corner = GetGlobalCornerHeight(i);
            if (corner < min) {
                min = corner;
            }
        }
        return min;
    }


    /// <summary>
    /// Global Corner Height by the global corner index enum
    /// </summary>
    /// <param name="cornerIndex"></param>
    /// <returns></returns>
    public float GetGlobalCornerHeight(int cornerIndex)
    {
        switch (cornerIndex) {
            case 0:
                return corner0_NE;
            case 1:
                return corner1_SE;
            case 2:
                return corner2_SW;
            case 3:
                return corner3_NW;
        }
        // An index outside 0..3 logs an error and returns 0, which callers cannot tell apart from
        // a real height of 0.
        Debug.LogError("Corner index out of bounds " + cornerIndex);
        return 0;
    }

    public float GetGlobalCornerHeightForEdge(int dirInt, bool clockwiseOffset)
    {
        return GetGlobalCornerHeight(GridPos.CornerIndexForSide(dirInt, clockwiseOffset));
    }
    public bool AnyCornerHighOrHigherThan(float globalCompareValue)
    {
        for (int i = 0; i < 4; i++) {
            if (GetGlobalCornerHeight(i) >= globalCompareValue) {
                return true;
            }
        }
        return false;
    }
    public float MaxCornerInDirection(int dirInt)
    {
        return Mathf.Max(GetGlobalCornerHeightForEdge(dirInt, true), GetGlobalCornerHeightForEdge(dirInt, false));
    }
    public float MinCornerInDirection(int dirInt)
    {
        return Mathf.Min(GetGlobalCornerHeightForEdge(dirInt, true), GetGlobalCornerHeightForEdge(dirInt, false));
    }

    public override string ToString()
    {
        // The labels run c1, c2, c3, c3 while the values are corners 0 to 3, so read the log by
        // position, not by label.
        return string.Format("c1:{0} c2:{1} c3:{2} c3:{3} rd:{4} fs:{5}", corner0_NE, corner1_SE, corner2_SW, corner3_NW, rampDir, fillState);
    }

    /// <summary>
    /// Does this fill data give a bottom edge in the specified direction.
    /// </summary>
    /// <returns></returns>
    public bool HasLowerEdgeInDir(int gridDir)
    {
        // Exact float equality is used. Both corners on the edge must equal the minimum, so a
        // sloped edge whose corners are both the lowest still counts, but a nearly equal height
        // does not.
        float min = GetGlobalMin();
        return GetGlobalCornerHeightForEdge(gridDir, true) == min && GetGlobalCornerHeightForEdge(gridDir, false) == min;
    }

    public bool IsFoundationFill()
    {
        return Block.IsBaseFillState(fillState);
    }
}
