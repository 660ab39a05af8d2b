/*
 * Snapshot of one terrain chunk for saving: its chunk coordinate, its minimum grid coordinate, the
 * condensed heightmap and the first detail layer. Each map is flattened to bytes and stored as
 * Base64. RestoreTerrain writes the heightmap back into the matching container and reapplies it to
 * the columns and mesh. LoadDetail separately writes the detail values back into the container's
 * grass array and the terrain's detail layer.
 */
using System;
using UnityEngine.Serialization;

[Serializable]
public class TerrainChunkData
{
    public int[] chunkCoord;
    public int[] startCoords;
    public string columnDataString;
    public string detailDataString;

    public TerrainChunkData(TerrainContainer container)
    {
        chunkCoord = new int[] {container.coord.x, container.coord.z};
        startCoords = new int[] {container.minGridPosCoord.x, container.minGridPosCoord.z};

        int terrainSize = TerrainManager.terrainSize;

        // Condensed heightmaps have a size of (interior rows + 2). 
        // However, The terrain uses the border values as part
        // of the heightmap for smooth transitions. We need to
        // copy all the values including the border.
        byte[] columnData = new byte[(terrainSize + 1) * (terrainSize + 1)];

        for (var i = 0; i <= terrainSize; i++)
        {
            for (var j = 0; j <= terrainSize; j++)
            {
                // To convert into a 1D array
                var rawCoord = j * (terrainSize + 1) + i;
                columnData[rawCoord] = container.heightmapCondensed[i, j];
            }
        }

        columnDataString = Convert.ToBase64String(columnData);
        
        byte[] detailData = new byte[terrainSize * terrainSize];
        var detailLayer = 0;
        var detailMap = container.terrain.terrainData.GetDetailLayer(0, 0, terrainSize, terrainSize, detailLayer);
        for (var i = 0; i < terrainSize; i += 1)
        {
            for (var j = 0; j < terrainSize; j += 1)
            {
                int rawCoord = j * (terrainSize) + i;
                // Each detail value is cast to a byte, so only values from 0 to 255 round-trip
                // unchanged.
                detailData[rawCoord] = (byte)detailMap[i, j];
            }
        }
        
        detailDataString = Convert.ToBase64String(detailData);
    }

    public Coord GetRestoredCoord()
    {
        return new Coord(chunkCoord[0], chunkCoord[1]);
    }

    public void RestoreTerrain()
    {
        var _ = BlockManager.Instance;

        Coord restoredCoord = GetRestoredCoord();
        var container = TerrainManager.Instance.TerrainForCoord(restoredCoord);
        // A chunk with no matching container is logged and left unrestored.
        if (container == null)
        {
            UnityEngine.Debug.LogError("No container found at coord " + restoredCoord);
            return;
        }

        // Re-constitute heightmap
        int terrainSize = TerrainManager.terrainSize;
        byte[] columnData = Convert.FromBase64String(columnDataString);
        for (var i = 0; i <= terrainSize; i += 1)
        {
            for (var j = 0; j <= terrainSize; j += 1)
            {
                int rawCoord = j * (terrainSize + 1) + i;
                byte val = columnData[rawCoord];
                container.heightmapCondensed[i, j] = val;
            }
        }

        // The condensed heightmap is applied to the columns and then to the mesh before the
        // container is flagged as having its heightmap loaded.
        container.ApplyHeightmapToAllColumns();
        container.ApplyHeightmapToMesh();
        container.hasLoadedHeightmap = true;
    }

    public void LoadDetail()
    {
        int terrainSize = TerrainManager.terrainSize;

        Coord restoredCoord = GetRestoredCoord();
        var container = TerrainManager.Instance.TerrainForCoord(restoredCoord);
        // A missing container or absent detail data skips the restore silently. Otherwise the
        // container's own grass array is overwritten in place and then passed to SetDetailLayer.
        if (container != null && detailDataString != null)
        {
            byte[] detailData = Convert.FromBase64String(detailDataString);
            int[,] detailArray = container.grassAmountArray;
            for (var i = 0; i < terrainSize; i += 1)
            {
                for (var j = 0; j < terrainSize; j += 1)
                {
                    int rawCoord = j * terrainSize + i;
                    byte val = detailData[rawCoord];
                    detailArray[i, j] = (int)val;
                }
            }

            var detailLayer = 0;
            container.terrain.terrainData.SetDetailLayer(0, 0, detailLayer, detailArray);
        }
    }
}
