using UnityEngine;

/// <summary>
/// Terrain grass and texture updates for single world columns, routed to the chunk that holds them.
/// </summary>
public static class TerrainUtility
{
    /// <summary>
    /// Detail density of a fully grown grass column.
    /// </summary>
    public const int MaxGrassDensity = 16;

    /// <summary>
    /// Grass only grows where the normalized amount is above this, so procedural noise leaves
    /// separate grassy patches rather than a thin cover everywhere.
    /// </summary>
    public const float GrassThreshold = 0.5f;

    /// <summary>
    /// Converts a normalized grass amount (0..1) to a detail density: 0 up to GrassThreshold, then
    /// rising linearly to MaxGrassDensity at 1. Any density above 0 makes the column DarkGrass.
    /// </summary>
    public static int GrassAmount(float normalizedAmount)
    {
        if (normalizedAmount <= GrassThreshold)
        {
            return 0;
        }
        float t = Mathf.InverseLerp(GrassThreshold, 1f, normalizedAmount);
        return Mathf.Max(1, Mathf.RoundToInt(t * MaxGrassDensity));
    }

    /// <summary>
    /// Removes the grass from a world column that can no longer grow it (now underwater or a
    /// cliff). Grass that may stay is left as it is.
    /// </summary>
    public static void TestGrassState(int x, int z)
    {
        TerrainColumn column = BlockManager.Instance.GetTerrain(x, z);
        if (column == null || column.CanGrassGrow())
        {
            return;
        }
        TerrainContainer container = TerrainManager.GetContainerForGlobalCoord(x, z);
        if (container == null || container.grassAmountArray == null)
        {
            return;
        }
        int localX = x - container.minGridPosCoord.x;
        int localZ = z - container.minGridPosCoord.z;
        if (container.GetGrassAmount(localX, localZ) > 0)
        {
            container.SetGrassAmount(localX, localZ, 0f);
        }
    }

    /// <summary>
    /// Redraws the procedural ground texture of one world column into its chunk's splat map.
    /// </summary>
    public static void DrawProceduralTerrainTexture(int x, int z)
    {
        TerrainContainer container = TerrainManager.GetContainerForGlobalCoord(x, z);
        if (container == null || container.terrain == null || container.grassAmountArray == null)
        {
            return;
        }
        container.DrawProceduralTerrainTexture(x - container.minGridPosCoord.x, z - container.minGridPosCoord.z);
    }
}
