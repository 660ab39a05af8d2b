using System.Collections.Generic;

/// <summary>
/// Compares StructureType keys by their number, so dictionary lookups do not box the enum.
/// </summary>
public class StructureEqualityComparer : IEqualityComparer<StructureType> {
	public bool Equals(StructureType a, StructureType b) {
		return (int)a == (int)b;
	}

	public int GetHashCode(StructureType t) {
		return (int)t;
	}
}
