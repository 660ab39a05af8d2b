/*
 * Holds per-cell grid state and the direction-index scheme shared across the grid: N, E, S and W
 * are 0–3, the diagonals NE, SE, SW and NW are 4–7, then Up, Down and Self. Static helpers rotate,
 * invert, convert and test these indices, including in bitmasks. For a cell, SetParentBlock must
 * run before LoadLocalFillMetadata, which combines terrain and structure heights at the cell's
 * four corners into fill data. It then decides whether the cell is on terrain and whether it can
 * support blocks above.
 */
using UnityEngine;
using System;

[Serializable]
public class GridData
{
    public static readonly MoveDir[] cardinalMoveDirections = { MoveDir.N, MoveDir.E, MoveDir.S, MoveDir.W };
    public static readonly MoveDir[] moveDirections = { MoveDir.N, MoveDir.E, MoveDir.S, MoveDir.W, MoveDir.Up, MoveDir.Down };
    public static readonly int[] faceDirections = { dirN, dirE, dirS, dirW, dirUp, dirDown };
    public const int dirN = 0, dirE = 1, dirS = 2, dirW = 3, dirNE = 4, dirSE = 5, dirSW = 6, dirNW = 7, dirUp = 8, dirDown = 9, dirSelf = 10;   // don't reorder these sequences, binary dependent elsewhere
    // dirSelf is intended for use in grid callbacks
    public const int cardinalMax = 4, waterSourceMax = 8, sameLevelMax = 8, surroundMax = 10, dirMax = 11;
    public const int dirNone = -1;
    public const int dirArbitraryBuildingFace = 0; // Doesn't really need to be North

    public int numWaterNeighbors = 0;  // these don't belong here, I'm reusing them in a totally different context
    public int numWaterSources = 0;
    public GridPos position;
    Block parentBlock;
    public GroundFillData terrainFillData;
    public GroundFillData structureFillData;
    public GroundFillData combinedFillData;

    public bool isOnTerrain;
    public bool canSupportBlocksAbove;

    public GridData()
    {
    }

    public void Reset()
    {

    }

    public void LoadTerrainFlag()
    {

    }

    public void LoadLocalFillMetadata()
    {
        // Cell floor height in world units from the parent block's grid y; with a block height of
        // 0.5, y 4 gives 2.
        float positionHeight = parentBlock.Position.y * GridPos.blockHeight;
        terrainFillData = BlockManager.Instance.TerrainFillStateForPos(position);
        // An empty cell still counts as on terrain when the cell directly below has any fill.
        if (terrainFillData.fillState == GroundFillState.None)
        {
            var downFill = BlockManager.Instance.TerrainFillStateForPos(position.Down);
            isOnTerrain = downFill.fillState != GroundFillState.None;
        }
        else
        {
            isOnTerrain = true;
        }
        // createsurface and navdata cases
        var structureCorners = GameUtility.reusableHeightCorners;
        Structure structure = null;
        if (null != parentBlock.structure)
        {
            structure = parentBlock.structure;
        }
        // Corner i reads the structure edge at direction i + dirNE, so corners 0–3 are NE, SE, SW,
        // NW; with no structure the terrain corner heights are used instead.
        for (int i = 0; i < 4; i++)
        {
            if (null == structure)
            {
                structureCorners[i] = terrainFillData.GetGlobalCornerHeight(i);
            }
            else
            {
                structureCorners[i] = structure.NavEdgeHeightForWorldDir(i + GridData.dirNE) + positionHeight;
            }
        }
        structureFillData = BlockManager.FillDataForCorners(structureCorners, positionHeight);
        // This is the same shared array as structureCorners, so the loop below overwrites the
        // structure heights; structureFillData has already been built from them by then.
        var combinedCorners = GameUtility.reusableHeightCorners;
        for (int i = 0; i < 4; i++)
        {
            combinedCorners[i] = Mathf.Max(terrainFillData.GetGlobalCornerHeight(i), structureFillData.GetGlobalCornerHeight(i));
        }
        combinedFillData = BlockManager.FillDataForCorners(combinedCorners, positionHeight);
        // Full terrain supports blocks above outright; otherwise a full structure fill counts only
        // when the structure type has a top nav path.
        if (terrainFillData.fillState == GroundFillState.Full)
        {
            canSupportBlocksAbove = true;
            return;
        }
        if (structureFillData.fillState == GroundFillState.Full && null != structure
            && Structure.PathTypeForStructureTop(parentBlock.structure.type) != NavPathType.None)
        {
            canSupportBlocksAbove = true;
            return;
        }
        canSupportBlocksAbove = false;
    }

    public void SetParentBlock(Block b)
    {
        parentBlock = b;
    }

    public GridPos Position
    {
        get
        {
            return position;
        }
    }

    public static Quaternion IconRotationForDir(int dirInt)
    {
        if (dirInt != dirNone) // this should not ever be a valid result for these special helpers here.
        {
            return Quaternion.Euler(90, dirInt * 90, 0);
        }
        return Quaternion.identity;
    }

    public static Quaternion RotationForDir(int dirInt)
    {
        if (dirInt != dirNone) // this should not ever be a valid result for these special helpers here.
        {
            return Quaternion.LookRotation(GridPos.OffsetForBlockDir(dirInt).Vector);
        }
        return Quaternion.identity;
    }
    public static bool BitwiseContainsDir(int bitwise, int dirInt)
    {
        return (bitwise & 1 << dirInt) > 0;
    }

    /// <summary>
    /// Returns the lowest direction bit set below dirMax; a mask with no bits set also returns
    /// dirN, the same result as a mask holding only the north bit.
    /// </summary>
    public static int FirstDirFromBitwise(int bitwise)
    {
        for (int i = 0; i < dirMax; i++)
        {
            if (BitwiseContainsDir(bitwise, i))
            {
                return i;
            }
        }
        return dirN;
    }

    /// <summary>
    /// Vertical directions are logged and returned unchanged; horizontal ones are rotated as
    /// direction ints.
    /// </summary>
    public static MoveDir RotateMoveDir(MoveDir dir, int numClockwiseRotations)
    {
        if (dir == MoveDir.Up || dir == MoveDir.Down)
        {
            Debug.LogError("Tried rotating vertical move dir");
            return dir;
        }
        return (MoveDir)Rotate((int)dir, numClockwiseRotations);
    }

    /// <summary>
    /// Cardinals 0–3 wrap within 0–3 and anything at 4 or above wraps within 4–7, so a rotation
    /// never turns a cardinal into a diagonal. A negative sum is raised by 4 until it is
    /// non-negative: dirN with -1 gives -1+4 = 3, which is dirW, and dirNW with 1 gives 8 % 4 + 4 =
    /// 4, which is dirNE.
    /// </summary>
    public static int Rotate(int dirInt, int numClockwiseRotations)
    {
        // ignoring the NESW style "81, 91, 11, 21" expecting them to always be
        // cardinal directions.
        int temp = dirInt + numClockwiseRotations;
        if (dirInt >= 4)
        {
            while (temp < 0)
            {
                temp += 4;
            }
            temp %= 4;
            return temp + 4;
        }
        else
        {
            while (temp < 0)
            {
                temp += 4;
            }
            return temp % 4;
        }
    }

    /// <summary>
    /// One clockwise quarter turn for cardinals only; diagonals and vertical directions come back
    /// unchanged.
    /// </summary>
    public static int Rotate(int dirInt)
    {
        switch (dirInt)
        {
            case dirN:
                return dirE;
            case dirE:
                return dirS;
            case dirS:
                return dirW;
            case dirW:
                return dirN;
            default:
                return dirInt;
        }
    }

    public static MoveDir InverseMove(MoveDir d)
    {
        switch (d)
        {
            case MoveDir.N:
                return MoveDir.S;
            case MoveDir.E:
                return MoveDir.W;
            case MoveDir.S:
                return MoveDir.N;
            case MoveDir.W:
                return MoveDir.E;
            case MoveDir.Up:
                return MoveDir.Down;
            case MoveDir.Down:
                return MoveDir.Up;

            default:
                break;
        }
        return MoveDir.None;
    }

    /// <summary>
    /// Returns the opposite for every named index, leaves Self and None as they are, and turns any
    /// other value into dirNone.
    /// </summary>
    public static int Inverse(int dirInt)
    {
        switch (dirInt)
        {
            case dirN:
                return dirS;
            case dirNE:
                return dirSW;
            case dirE:
                return dirW;
            case dirSE:
                return dirNW;
            case dirS:
                return dirN;
            case dirSW:
                return dirNE;
            case dirW:
                return dirE;
            case dirNW:
                return dirSE;
            case dirUp:
                return dirDown;
            case dirDown:
                return dirUp;
            case dirSelf:
                return dirSelf;
            case dirNone:
                return dirNone;

            default:
                break;
        }
        return dirNone;
    }

    /// <summary>
    /// Floors rather than rounds: with a block height of 0.5, world height 1.2 gives floor(2.4) =
    /// 2, and -0.1 gives -1.
    /// </summary>
    public static int GridPlacementForWorldHeight(float worldHeight)
    {
        return Mathf.FloorToInt(worldHeight / GridPos.blockHeight);
    }

    /// <summary>
    /// Up and Down return before Rotate, which would otherwise treat their indices as diagonals.
    /// Horizontal directions are turned back by the structure's facing, so global E on a structure
    /// facing E (1) becomes local N.
    /// </summary>
    public static int LocalDirFromGlobalFacing(int globalTestDir, int structureFacingDir)
    {
        if (globalTestDir == dirUp || globalTestDir == dirDown)
        {
            return globalTestDir;
        }
        int localDir = Rotate(globalTestDir, -structureFacingDir);
        return localDir;
    }

    /// <summary>
    /// A quarter turn per index step: dirE gives PI/2 and dirW gives 3PI/2.
    /// </summary>
    public static float RadiansForDir(int dirInt)
    {
        return (dirInt * Mathf.PI / 2);
    }

}
