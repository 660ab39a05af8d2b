/*
 * Equality for PlayerActionMode values uses ==, and the hash is the value cast to int.
 */
using System.Collections.Generic;

public class PlayerActionModeComparer : IEqualityComparer<PlayerActionMode>
{
    public bool Equals(PlayerActionMode a, PlayerActionMode b)
    {
        return a == b;
    }

    public int GetHashCode(PlayerActionMode obj)
    {
        return (int)obj;
    }
}
