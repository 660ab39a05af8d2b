/*
 * Equality for CursorTool values uses ==, with the int cast as the hash.
 */
using System.Collections.Generic;

public class CursorToolEqualityComparer : IEqualityComparer<CursorTool>
{
	public bool Equals(CursorTool a, CursorTool b)
    {
        return a == b;
    }

	public int GetHashCode(CursorTool obj)
    {
        return (int) obj;
    }
}
