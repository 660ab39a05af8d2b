/*
 * Treats two grid positions as equal when their x, y and z all match; hashing uses GridPos's own
 * hash.
 */
using System.Collections.Generic;

public class GridPosEqualityComparer : IEqualityComparer<GridPos> {
	public bool Equals(GridPos a, GridPos b) {
		return a.x == b.x && a.y == b.y && a.z == b.z;
	}

	public int GetHashCode(GridPos p) {
		return p.GetHashCode();
	}
}
