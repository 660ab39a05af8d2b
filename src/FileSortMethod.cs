/*
 * File sort orders with explicit codes; None (0) is the default.
 */
using UnityEngine;

public enum FileSortMethod
{
	None = 0,
	AlphabeticalAscending = 1,
	ModifiedDescending = 2,
}
