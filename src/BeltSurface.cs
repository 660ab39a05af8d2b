using UnityEngine;

/// <summary>
/// Marks a moving surface of a belt or powered-rail render; its owner assigns the scrolling
/// material to the renderer, picking by materialId where it needs to.
/// </summary>
public class BeltSurface : MonoBehaviour
{
	public int materialId;

	public MeshRenderer r;
}
