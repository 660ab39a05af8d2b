/*
 * Save record for one terrain column: its grid position at height 0, written through PositionData,
 * and its four corner heights as a comma-separated string from DataString. RestoreTerrain parses
 * both and pushes the corners into the live column, then recalculates the column's metadata and
 * mesh.
 */
using System;
using UnityEngine.Serialization;

public class TerrainSaveData
{
    [System.Xml.Serialization.XmlAttribute("p")]
    public string positionString;

    [System.Xml.Serialization.XmlAttribute("c")]
    public string cornerString;

    public TerrainSaveData()
    {
    }


    public TerrainSaveData(TerrainColumn c)
    {
        this.positionString = PositionData.Write(new GridPos(c.coord.x, 0, c.coord.z));
        this.cornerString = c.DataString();
    }

    public void RestoreTerrain()
    {
        var _ = BlockManager.Instance;

        GridPos pos;
        bool parsedPosition = PositionData.ReadPosition(positionString, out pos);
        if (!parsedPosition)
        {
            UnityEngine.Debug.LogError("Could not deserialize terrain at " + positionString);
            return;
        }

        // Parts that fail to parse, or are missing, leave their corner at 0: "1.5,2,x,3" gives
        // 1.5, 2, 0, 3 and "1,2" gives 1, 2, 0, 0. Parsing uses the invariant culture, so the
        // decimal separator is always a period.
        var cornerArray = new Single[4];

        // Do we have the data in the correct format? 
        if (cornerString != null && cornerString.Contains(","))
        {
            string[] splitData = cornerString.Split(',');
            for (int i = 0; i < splitData.Length; i++)
            {
                if (float.TryParse(splitData[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var data))
                    cornerArray[i] = data;
                    
            }
            
            var terrainColumn = BlockManager.Instance.GetTerrain(pos);
            if (terrainColumn != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    terrainColumn.globalCorners[i] = cornerArray[i];
                }
                terrainColumn.CalcColumnMetadata();
                terrainColumn.ApplyHeightsToMesh(true);
            }
        }
        else
        {
            UnityEngine.Debug.LogWarning("Tried loading with null or non-comma terrain corners: " + cornerString);
        }
    }
}
