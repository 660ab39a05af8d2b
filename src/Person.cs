using UnityEngine;

/// <summary>
/// A worker. It seeks food (SeekItem) once it has none left.
/// </summary>
[SelectionBase]
public class Person : ItemAgent
{
	public int food;
	public int maxFood;
}
