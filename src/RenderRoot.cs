using UnityEngine;

/// <summary>
/// Marks the visual part of a prefab: cursor previews copy only this subtree. With excludeSelf
/// set, only its children are copied, without the root object itself.
/// </summary>
public class RenderRoot : MonoBehaviour
{
	public bool excludeSelf;
}
