/*
 * Equality for PreviewMaterialType values uses ==, and the hash is the value cast to int.
 */
using System.Collections.Generic;

public class PreviewTypeComparer : IEqualityComparer<PreviewMaterialType>
{
	public bool Equals(PreviewMaterialType a, PreviewMaterialType b)
    {
        return a == b;
    }

	public int GetHashCode(PreviewMaterialType obj)
    {
        return (int) obj;
    }
}
