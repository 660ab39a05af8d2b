/*
 * Equality for FarmingAction values uses ==, and the hash is the value cast to int.
 */
using System.Collections.Generic;

public class FarmingActionEqualityComparer : IEqualityComparer<FarmingAction>
{
    public bool Equals(FarmingAction a, FarmingAction b)
    {
        return a == b;
    }

    public int GetHashCode(FarmingAction obj)
    {
        return (int)obj;
    }
}
