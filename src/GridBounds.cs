/*
 * Tracks the smallest box of grid positions enclosing every position passed to Assess since the
 * last Reset, and converts it to a grid center or a world-space Bounds.
 */
using UnityEngine;
using System;

[Serializable]
public class GridBounds
{
    public int minX;
    public int maxX;
    public int minY;
    public int maxY;
    public int minZ;
    public int maxZ;

    public void Reset()
    {
        // Inverted extremes make the first Assess set both min and max to that point; without
        // Reset the fields start at 0, so the box would always include the origin.
        minX = minY = minZ = int.MaxValue;
        maxX = maxY = maxZ = int.MinValue;
    }

    public void Assess(GridPos p)
    {
        if (p.x < minX)
        {
            minX = p.x;
        }
        if (p.y < minY)
        {
            minY = p.y;
        }
        if (p.z < minZ)
        {
            minZ = p.z;
        }
        if (p.x > maxX)
        {
            maxX = p.x;
        }
        if (p.y > maxY)
        {
            maxY = p.y;
        }
        if (p.z > maxZ)
        {
            maxZ = p.z;
        }
    }

    public GridPos GetCenter()
    {
        // Adds half the span to min, with integer division rounding toward min: min 1 and max 4
        // give 2.
        return new GridPos((maxX - minX) / 2 + minX, (maxY - minY) / 2 + minY, (maxZ - minZ) / 2 + minZ);

    }
    public Bounds GetWorldBounds()
    {
        Vector3 min = MinPos().WorldVector;
        Vector3 max = MaxPos().WorldVector;
        return new Bounds(new Vector3((min.x + max.x) / 2, (min.y + max.y) / 2, (min.z + max.z) / 2), new Vector3(max.x - min.x, max.y - min.y, max.z - min.z));
    }

    public GridPos MaxPos()
    {
        return new GridPos(maxX, maxY, maxZ);
    }

    public GridPos MinPos()
    {
        return new GridPos(minX, minY, minZ);
    }

}
