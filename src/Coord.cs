using System;

/// <summary>
/// A 2D grid coordinate on the x / z plane (a terrain column or a chunk). Two coords are equal when
/// x and z match, so it works as a dictionary key and in List.Contains / Remove.
/// </summary>
[Serializable]
public struct Coord : IEquatable<Coord>
{
    public int x;
    public int z;

    public Coord(int x, int z)
    {
        this.x = x;
        this.z = z;
    }

    public Coord Offset(Coord offset)
    {
        return new Coord(x + offset.x, z + offset.z);
    }

    /// <summary>
    /// One step in a GridData direction (dirN is +z, dirE is +x, diagonals included); the vertical
    /// and unknown directions leave the coord unchanged.
    /// </summary>
    public Coord Offset(int dirInt)
    {
        GridPos offset = GridPos.OffsetForBlockDir(dirInt);
        return new Coord(x + offset.x, z + offset.z);
    }

    /// <summary>
    /// True when min.x &lt;= x &lt;= max.x and min.z &lt;= z &lt;= max.z.
    /// </summary>
    public bool IsContainedWithinInclusiveBounds(Coord min, Coord max)
    {
        return x >= min.x && x <= max.x && z >= min.z && z <= max.z;
    }

    public string DisplayValue()
    {
        return x + ", " + z;
    }

    public bool Equals(Coord other)
    {
        return x == other.x && z == other.z;
    }

    public override bool Equals(object obj)
    {
        return obj is Coord && Equals((Coord)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            return x * 100000 + z;
        }
    }

    public override string ToString()
    {
        return String.Format("({0},{1})", x, z);
    }
}
