using System.Collections.Generic;

/// <summary>
/// Compares BuildingType keys by their number, so dictionary lookups do not box the enum.
/// </summary>
public class BuildingEqualityComparer : IEqualityComparer<BuildingType> {
	public bool Equals(BuildingType a, BuildingType b) {
		return (int)a == (int)b;
	}

	public int GetHashCode(BuildingType t) {
		return (int)t;
	}
}
