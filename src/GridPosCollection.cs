using System.Collections.Generic;

/// <summary>
/// A reused list of the positions around a center, so neighbour scans do not allocate.
/// </summary>
public class GridPosCollection
{
    public List<GridPos> positionList = new List<GridPos>(26);

    /// <summary>
    /// Fills positionList with the 26 positions of the 3x3x3 cube around center, center excluded.
    /// </summary>
    public void LoadListForCenter(GridPos center)
    {
        positionList.Clear();
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                for (int z = -1; z <= 1; z++)
                {
                    if (x == 0 && y == 0 && z == 0)
                    {
                        continue;
                    }
                    positionList.Add(new GridPos(center.x + x, center.y + y, center.z + z));
                }
            }
        }
    }
}
