/*
 * Equality for SlotType values uses ==, with the int cast as the hash.
 */
using System.Collections.Generic;

public class SlotTypeComparer : IEqualityComparer<SlotType>
{
	public bool Equals(SlotType a, SlotType b)
    {
        return a == b;
    }

	public int GetHashCode(SlotType obj)
    {
        return (int) obj;
    }
}
