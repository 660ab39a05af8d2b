/*
 * Equality for CreateGameProperty values uses ==, and the hash is the value cast to int.
 */
using System.Collections.Generic;

public class CreateGamePropertyComparer : IEqualityComparer<CreateGameProperty>
{
	public bool Equals(CreateGameProperty a, CreateGameProperty b)
    {
        return a == b;
    }

	public int GetHashCode(CreateGameProperty obj)
    {
        return (int) obj;
    }
}
