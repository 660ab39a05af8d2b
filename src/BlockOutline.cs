using UnityEngine;

/// <summary>
/// A block-sized preview outline with an icon sprite on it (connector access, one-way arrow...).
/// </summary>
public class BlockOutline : MonoBehaviour
{
	public SpriteRenderer spriteRenderer;
}
