using System.Collections.Generic;

/// <summary>
/// Compares by value without boxing, for use in dictionary keys.
/// </summary>
public class TerrainDetailEqualityComparer : IEqualityComparer<TerrainDetailType>
{
	public bool Equals(TerrainDetailType a, TerrainDetailType b)
    {
        return a == b;
    }

	public int GetHashCode(TerrainDetailType obj)
    {
        return (int) obj;
    }
}
