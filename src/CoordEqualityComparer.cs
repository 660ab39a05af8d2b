/*
 * Two Coord values are equal when x and z match; the hash is x*100000+z.
 */
using System.Collections.Generic;

public class CoordEqualityComparer : IEqualityComparer<Coord> {
	public bool Equals(Coord a, Coord b) {
		return a.x == b.x && a.z == b.z;
	}

	public int GetHashCode(Coord c) {
		return c.x * 100000 + c.z;
	}
}
