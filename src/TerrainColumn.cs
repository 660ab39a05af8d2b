/*
 * Keeps the four corner heights of one grid column and the summary values derived from them, and
 * makes every height edit also keep other systems in step. Most edits follow one pattern: queue
 * block metadata over the affected vertical range, write the corners, then run CalcColumnMetadata,
 * which recomputes globalMax, globalMin and globalMinBlockY and pushes the column into its
 * TerrainContainer heightmap. Neighbouring columns are read through BlockManager to smooth shared
 * corners. ApplyHeightsToMesh and LoadDataFromHeightmap move heights between the column and the
 * terrain heightmaps.
 */
using UnityEngine;

/// <summary>
/// Two classes. Anything exposed to save will be here. The memory intensive stuff will be in BlockColumn
/// </summary>
[System.Serializable]
public class TerrainColumn {

    public Coord coord;
    /// <summary>
    /// Indexed 0 to 3, the same index that GridPos.CornerIndexForSide returns; the summary fields
    /// below are only valid after CalcColumnMetadata runs on these values.
    /// </summary>
    public float[] globalCorners;


    // Lookups
    // Max Y for all corners, used for combining columns with matching top heights
    public float globalMax;
    // Min height of a bottom corner
    public float globalMin;
    // min Integer block y
    public int globalMinBlockY;


    /// <summary>
    /// Looks up the singleton again on every access instead of holding a reference.
    /// </summary>
    BlockManager bm { get { return BlockManager.Instance; } }

    public TerrainColumn(Coord c, float c0, float c1, float c2, float c3)
    {
        coord = c;
        globalCorners = new float[] { c0, c1, c2, c3 };
        // Passes false so building a column only computes the summaries and does not write into a
        // TerrainContainer heightmap.
        CalcColumnMetadata(false);
    }

    /// <summary>
    /// Midpoint of the highest and lowest corner, e.g. corners 1, 1, 3, 3 give 2.
    /// </summary>
    public float entityHeight { get { return (globalMax + globalMin) / 2; } }

    public void CalcColumnMetadata()
    {
        CalcColumnMetadata(true);
    }
    /// <summary>
    /// The summaries are recomputed here before the heightmap push, so ApplyColumnToHeightmap sees
    /// current values; with no container for the coord, only the summaries change.
    /// </summary>
    private void CalcColumnMetadata(bool adjustHeightmap)
    {
        globalMax = GlobalCornerMax();
        globalMin = GlobalCornerMin();
        // Divides by block height and floors, so a globalMin of half a block height below zero
        // gives -1, not 0.
        globalMinBlockY = Mathf.FloorToInt(globalMin / GridPos.blockHeight);

        if (adjustHeightmap) {
            TerrainContainer tc = TerrainManager.Instance.TerrainForPos(coord);
            if (tc != null) {
                tc.ApplyColumnToHeightmap(this);
            }
        }
    }
    /// <summary>
    /// Changes the corner only if it moves down, going through SetCorner so the metadata queue and
    /// heightmap push still happen.
    /// </summary>
    public void LowerCorner(int dirInt, float h)
    {
        if (globalCorners[dirInt] > h)
        {
            SetCorner(dirInt, h);
        }
    }
    public void RaiseCorner(int dirInt, float h)
    {
        if (globalCorners[dirInt] < h)
        {
            SetCorner(dirInt, h);
        }
    }
    /// <summary>
    /// QueueMetadataForHeightChange runs before the write because it reads globalMin and globalMax,
    /// so the queued range spans the old heights plus the new value h.
    /// </summary>
    public void SetCorner(int dirInt, float h, bool queueMetadata = true)
    {
        if (queueMetadata) {
            QueueMetadataForHeightChange(h);
        }
        globalCorners[dirInt] = h;
        CalcColumnMetadata();
    }


    public float GetGlobalCorner(int dirInt)
    {
        return globalCorners[dirInt];
    }

    /// <summary>
    /// Turns block index y into the world height of that block's bottom and lets BlockManager
    /// derive the fill for the corners from that base.
    /// </summary>
    public GroundFillData FillDataForBlock(int y)
    {
        float bottom = y * GridPos.blockHeight;
        return BlockManager.FillDataForCorners(globalCorners, bottom);
    }

    /// <summary>
    /// The loop starts from -100, so if every corner lies below -100 the result is -100;
    /// GlobalCornerMin likewise returns 100 if every corner is above 100.
    /// </summary>
    public float GlobalCornerMax()
    {
        float max = -100;
        for (int i = 0; i < numLocalCorners; i++)
            if (globalCorners[i] > max)
                max = globalCorners[i];
        return max;
    }

    public float GlobalCornerMin()
    {
        float min = 100;
        for (int i = 0; i < numLocalCorners; i++)
            if (globalCorners[i] < min)
                min = globalCorners[i];
        return min;
    }
    public float GlobalCornerAverage()
    {
        return (globalCorners[0] + globalCorners[1] + globalCorners[2] + globalCorners[3]) / 4;
    }

    /// <summary>
    /// Reads the height the neighbour across side dirInt holds on its facing side; h is 0 and the
    /// result false when no neighbour column exists.
    /// </summary>
    public bool TryGetInverseCornerHeight(int dirInt, bool clockwise, out float h)
    {
        h = 0;
        TerrainColumn col = BlockManager.Instance.GetTerrain(coord.Offset(dirInt));

        if (col == null) {
            return false;
        }
        // Inverse(dirInt) picks the neighbour's side that faces back toward this column.
        int cornerIndex = GridPos.CornerIndexForSide(GridData.Inverse(dirInt), clockwise);
        h = col.GetGlobalCorner(cornerIndex);
        return true;
    }

    /// <summary>
    /// Raises each corner to the highest value among itself and the two neighbour corners that the
    /// index math maps onto it, leaving corners without neighbours as they are.
    /// </summary>
    public void SmoothCornersUp()
    {
        bool changed = false;
        for (int i = 0; i < numLocalCorners; i++) {
            int myCornerInd = GridPos.CornerIndexForSide(i, true);
            float baseline = globalCorners[myCornerInd];

            float inverse;
            // Neighbour straight across side i, using its counter-clockwise corner on the facing
            // side.
            if (TryGetInverseCornerHeight(i, false, out inverse)) {
                if (inverse > baseline) {
                    baseline = inverse;
                    changed = true;
                    Debug.Log("   same dir higher " + baseline);
                }
            }

            float clockwise;
            // Neighbour across the rotated side, using its clockwise corner on the facing side, so
            // each corner is checked against two neighbours.
            if (TryGetInverseCornerHeight(GridData.Rotate(i), true, out clockwise)) {
                if (clockwise > baseline) {
                    baseline = clockwise;
                    changed = true;
                    Debug.Log("   clockwise dir higher " + baseline);
                }
            }

            Debug.Log("   Using new hieght " + baseline);
            globalCorners[myCornerInd] = baseline;
        }

        // Corners were written directly, so the summaries and heightmap are refreshed only here;
        // queueing runs after the recalculation, so the queued range is the new min to max.
        if (changed) {
            CalcColumnMetadata();
            QueueMetadataForHeightChange(globalMax);
        }
    }

    /// <summary>
    /// Mirror of SmoothCornersUp that lowers each corner to the lowest of itself and the two mapped
    /// neighbour corners.
    /// </summary>
    public void SmoothCornersDown()
    {
        bool changed = false;
        for (int i = 0; i < numLocalCorners; i++) {
            int myCornerInd = GridPos.CornerIndexForSide(i, true);
            float baseline = globalCorners[myCornerInd];

            float inverse;
            Debug.Log("Smooth down. int: " + i + " baseline: " + baseline);
            if (TryGetInverseCornerHeight(i, false, out inverse)) {
                if (inverse < baseline) {
                    baseline = inverse;
                    changed = true;
                    Debug.Log("   same dir higher " + baseline);
                }
            }
            float clockwise;
            if (TryGetInverseCornerHeight(GridData.Rotate(i), true, out clockwise)) {
                if (clockwise < baseline) {
                    baseline = clockwise;
                    changed = true;
                    Debug.Log("   clockwise dir higher " + baseline);
                }
            }

            Debug.Log("   Using new hieght " + baseline);
            globalCorners[myCornerInd] = baseline;
        }

        // oldMax is kept because lowering can drop globalMax, and the queued range must still
        // reach up to where the top used to be.
        if (changed) {
            float oldMax = globalMax;
            CalcColumnMetadata();
            QueueMetadataForHeightChange(oldMax);
        }
    }

    public float GlobalEdgeMin(int edgeDir)
    {
        return Mathf.Min(globalCorners[GridPos.CornerIndexForSide(edgeDir, true)],
                                   globalCorners[GridPos.CornerIndexForSide(edgeDir, false)]);
    }
    /// <summary>
    /// For sides 0 to 3 returns the mean of that side's two corners, e.g. 2 and 4 give 3; values 4
    /// to 7 return corners 0 to 3.
    /// </summary>
    public float GlobalEdgeHeight(int edgeDir)
    {
        if (globalCorners == null) {
            Debug.LogWarning("Null global corners on terrain column. pos " + coord + " dir " + edgeDir);
            return 0;
        }

        if (edgeDir >= 4) {
            // is center 
            return globalCorners[edgeDir - 4];
        }
        else {
            float a = globalCorners[GridPos.CornerIndexForSide(edgeDir, true)];
            float b = globalCorners[GridPos.CornerIndexForSide(edgeDir, false)];
            return (a + b) * 0.5f;
        }
    }

    public static int numLocalCorners = 4;

    public void DebugPrintCorners()
    {
        Debug.Log("c0: " + globalCorners[0]);
        Debug.Log("c1: " + globalCorners[1]);
        Debug.Log("c2: " + globalCorners[2]);
        Debug.Log("c3: " + globalCorners[3]);
    }


    /// <summary>
    /// Queues only the bottom block and the top block of the range and, when the range crosses it,
    /// the sea-level block, not every block between them.
    /// </summary>
    public void QueueMetadataForHeightChange(float h)
    {
        // Example: globalMin of one block height, globalMax of two and h of five block heights
        // give minBlock 1 and maxBlock 5.
        int minBlocK = Mathf.FloorToInt(Mathf.Min(h, globalMin) / GridPos.blockHeight);
        int maxBlock = Mathf.CeilToInt(Mathf.Max(h, globalMax) / GridPos.blockHeight);

        GridPos pos = new GridPos(coord.x, minBlocK, coord.z);
        bm.TryQueueMetadata(pos);

        GridPos pos2 = new GridPos(coord.x, maxBlock, coord.z);
        bm.TryQueueMetadata(pos2);

        // Both comparisons are strict, so a range that only starts or ends at the sea-level block
        // does not queue it a third time.
        if (maxBlock > BlockManager.seaLevelBlockY && minBlocK < BlockManager.seaLevelBlockY) {
            GridPos pos3 = new GridPos(coord.x, BlockManager.seaLevelBlockY, coord.z);
            bm.TryQueueMetadata(pos3);
        }
    }


    /// <summary>
    /// Flattens all four corners to h without any up or down condition.
    /// </summary>
    public void SetCornersToGlobalHeight(float h, bool queueMetadata = true)
    {
        if (queueMetadata) {
            QueueMetadataForHeightChange(h);
        }

        for (int i = 0; i < 4; i++) {
            globalCorners[i] = h;
        }
        CalcColumnMetadata();
    }

    /// <summary>
    /// Result is in blocks, rounded up, for the deepest corner below h; e.g. a corner 1.2 block
    /// heights under h gives 2, and 0 when no corner is below h.
    /// </summary>
    public int AmountToFillToGlobalHeight(float h)
    {
        float maxFill = 0;
        for (int i = 0; i < 4; i++) {
            if (globalCorners[i] < h) {
                float fill = h - globalCorners[i];
                if (fill > maxFill) {
                    maxFill = fill;
                }
            }
        }

        return Mathf.CeilToInt(maxFill / GridPos.blockHeight);
    }
    /// <summary>
    /// Same counting as AmountToFillToGlobalHeight, but for the corner that sticks out highest
    /// above h.
    /// </summary>
    public int AmountToClampToGlobalHeight(float h)
    {
        float maxClamp = 0;
        for (int i = 0; i < 4; i++) {
            if (globalCorners[i] > h) {
                float clamp = globalCorners[i] - h;
                if (clamp > maxClamp) {
                    maxClamp = clamp;
                }
            }
        }

        return Mathf.CeilToInt(maxClamp / GridPos.blockHeight);
    }

    /// <summary>
    /// Counts both directions, so it equals the larger of the fill and clamp amounts.
    /// </summary>
    public int AbsDiffFromGlobalHeight(float h)
    {
        float maxDiff = 0;
        for (int i = 0; i < 4; i++) {
            float diff = Mathf.Abs(globalCorners[i] - h);
            if (diff > maxDiff) {
                maxDiff = diff;
            }
        }
        return Mathf.CeilToInt(maxDiff / GridPos.blockHeight);
    }

    /// <summary>
    /// Raises only corners below h; when nothing changes, nothing is queued and the heightmap is
    /// not touched.
    /// </summary>
    public void FillToGlobalHeight(float h)
    {
        bool changed = false;
        for (int i = 0; i < 4; i++) {
            if (globalCorners[i] < h) {
                globalCorners[i] = h;
                changed = true;
            }
        }
        if (changed) {
            // Queued before the recalculation so the old globalMin is still the bottom of the
            // range.
            QueueMetadataForHeightChange(h);
            CalcColumnMetadata();
        }
    }
    public void ClampToGlobalHeight(float h)
    {
        bool changed = false;
        for (int i = 0; i < 4; i++) {
            if (globalCorners[i] > h) {
                globalCorners[i] = h;
                changed = true;
            }
        }
        if (changed) {
            QueueMetadataForHeightChange(h);
            CalcColumnMetadata();
        }
    }
    #region debug stuff output
    public string DataString()
    {
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3}", globalCorners[0], globalCorners[1], globalCorners[2], globalCorners[3]);
    }

    public void RemoveFromGame()
    {
        BlockManager.Instance.RemoveTerrainColumn(this);
    }

    public override string ToString()
    {
        return string.Format("c1:{0} c2:{1} c3:{2} c3:{3}", globalCorners[0], globalCorners[1], globalCorners[2], globalCorners[3]);
    }

    #endregion

    public void SetHeightForCorner(int dirInt, bool clockwise, float h)
    {
        SetCorner(GridPos.CornerIndexForSide(dirInt, clockwise), h);
    }
    /// <summary>
    /// Applies to the two corners of side dirInt and moves each only downward;
    /// RaiseHeightForCornersOnSide is the upward version.
    /// </summary>
    public void LowerHeightForCornersOnSide(int dirInt, float h)
    {
        int clockwiseCorner = GridPos.CornerIndexForSide(dirInt, true);
        int counterClockwiseCorner = GridPos.CornerIndexForSide(dirInt, false);
        bool changed = false;
        if (globalCorners[clockwiseCorner] > h) {
            globalCorners[clockwiseCorner] = h;
            changed = true;
        }
        if (globalCorners[counterClockwiseCorner] > h) {
            globalCorners[counterClockwiseCorner] = h;
            changed = true;
        }
        if (changed) {
            QueueMetadataForHeightChange(h);
            CalcColumnMetadata();
        }
    }

    public void RaiseHeightForCornersOnSide(int dirInt, float h)
    {
        int clockwiseCorner = GridPos.CornerIndexForSide(dirInt, true);
        int counterClockwiseCorner = GridPos.CornerIndexForSide(dirInt, false);
        bool changed = false;
        if (globalCorners[clockwiseCorner] < h) {
            globalCorners[clockwiseCorner] = h;
            changed = true;
        }
        if (globalCorners[counterClockwiseCorner] < h) {
            globalCorners[counterClockwiseCorner] = h;
            changed = true;
        }
        if (changed) {
            QueueMetadataForHeightChange(h);
            CalcColumnMetadata();
        }
    }

    /// <summary>
    /// Sets both corners on the side whether they go up or down.
    /// </summary>
    public void SetHeightForCornersOnSide(int dirInt, float h, bool queueMetadata = true)
    {
        if (queueMetadata) {
            QueueMetadataForHeightChange(h);
        }
        globalCorners[GridPos.CornerIndexForSide(dirInt, true)] = h;
        globalCorners[GridPos.CornerIndexForSide(dirInt, false)] = h;
        CalcColumnMetadata();
    }

    /// <summary>
    /// Compares in world units, not blocks: a difference must be strictly below 1.
    /// </summary>
    public static bool CanAutoFlatten(float h1, float h2)
    {
        return Mathf.Abs(h1 - h2) < 1;
    }

    /// <summary>
    /// Returns false, if there is not a viable position that ignores non-full block fills.
    /// Picks pos that is within 5 of the initial Y block position that is at least partially filled.
    /// i.e if both 5 blocks above and 5 blokcs bleow are empty, we choose false;
    /// </summary>
    /// <param name="initialBlockY"></param>
    /// <param name="previewPos"></param>
    /// <returns></returns>
    public bool TryGetPreviewActionPos(int initialBlockY, out GridPos previewPos)
    {
        int maxDist = 5;
        // At or below the lowest corner block, it searches up for the first block whose combined
        // fill is not Full; above it, down for the first foundation fill. Offsets 0 to 4 are tried
        // in each direction.
        if (initialBlockY <= globalMinBlockY) {
            for (int i = 0; i < maxDist; i++) {
                GridPos pos = new GridPos(coord.x, initialBlockY + i, coord.z);
                if (BlockManager.Instance.CombinedFillDataForPos(pos).fillState != GroundFillState.Full) {
                    previewPos = pos;
                    return true;
                }
            }
        }
        else if (initialBlockY > globalMinBlockY) {
            for (int i = 0; i < maxDist; i++) {
                GridPos pos = new GridPos(coord.x, initialBlockY - i, coord.z);

                if (BlockManager.Instance.FoundationDataForPos(pos).IsFoundationFill()) {
                    previewPos = pos;
                    return true;
                }
            }
        }


        // GridPos.Zero is only a placeholder for the out value; callers must check the returned
        // false.
        previewPos = GridPos.Zero;


        return false;
    }

    /// <summary>
    /// Corner 2 is the height written at the column's own heightmap point; the other corners are
    /// written only where coord lies on a terrainSize boundary.
    /// </summary>
    public void ApplyHeightsToMesh(bool delayed)
    {
        float h = globalCorners[2];
        BlockManager bm = BlockManager.Instance;
        TerrainManager tm = TerrainManager.Instance;

        TerrainContainer tc = tm.TerrainForPos(coord);
        if (tc != null) {
            tc.SetWorldPosToHeight(coord.x, coord.z, h, delayed);
            // Uses plain coord.x, while the neighbour checks below subtract terrainOffset first,
            // so the two sets of conditions can hold at different coordinates.
            if (coord.x % TerrainManager.terrainSize == 0) {
                float h1 = globalCorners[1];
                tc.SetWorldPosToHeight(coord.x + 1, coord.z, h1, delayed);
            }
            if (coord.z % TerrainManager.terrainSize == 0) {
                float h2 = globalCorners[3];
                tc.SetWorldPosToHeight(coord.x, coord.z + 1, h2, delayed);

            }
            if (coord.x % TerrainManager.terrainSize == 0 && coord.z % TerrainManager.terrainSize == 0) {
                float h3 = globalCorners[0];
                tc.SetWorldPosToHeight(coord.x + 1, coord.z + 1, h3, delayed);
            }
        }
        // Writes the same height h at this coord into the container one step west, then south,
        // then southwest, so those containers hold the value too.
        if ((coord.x - TerrainManager.terrainOffset) % TerrainManager.terrainSize == 0) {
            TerrainContainer tcX = tm.TerrainForPos(coord.Offset(GridData.dirW));
            if (tcX != null) {
                tcX.SetWorldPosToHeight(coord.x, coord.z, h, delayed);
            }
        }
        if ((coord.z - TerrainManager.terrainOffset) % TerrainManager.terrainSize == 0) {
            TerrainContainer tcZ = tm.TerrainForPos(coord.Offset(GridData.dirS));
            if (tcZ != null) {
                tcZ.SetWorldPosToHeight(coord.x, coord.z, h, delayed);
            }
        }
        if ((coord.x - TerrainManager.terrainOffset) % TerrainManager.terrainSize == 0 &&
            (coord.z - TerrainManager.terrainOffset) % TerrainManager.terrainSize == 0) {
            TerrainContainer tcC = tm.TerrainForPos(coord.Offset(GridData.dirS).Offset(GridData.dirW));
            if (tcC != null) {
                tcC.SetWorldPosToHeight(coord.x, coord.z, h, delayed);
            }
        }
    }

    /// <summary>
    /// Reads the four corner values from the container's heightmap, then CalcColumnMetadata pushes
    /// the column back into the heightmap.
    /// </summary>
    public void LoadDataFromHeightmap(TerrainContainer parentContainer)
    {
        if (parentContainer == null) {
            Debug.LogError("Null terrainContainer at " + coord);
            return;
        }
        for (int i = 0; i < 4; i++) {
            globalCorners[i] = parentContainer.GetHeightmapValue(coord.x, coord.z, i);
        }

        CalcColumnMetadata();
    }

    /// <summary>
    /// Grass is refused below block 0 or when the corners differ by one world unit or more.
    /// </summary>
    public bool CanGrassGrow()
    {
        // is underwater
        if (globalMinBlockY < 0)
            return false;
        // is on a cliff
        if (globalMax - globalMin >= 1)
            return false;
        return true;
    }
}
