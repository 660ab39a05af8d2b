using UnityEngine;

/// <summary>
/// A pooled model of one item, shown on belts, chutes and carriers. The shared models show their
/// item's icon.
/// </summary>
public class PhysicalItemRender : MonoBehaviour
{
	/// <summary>
	/// The pool the render was taken from and goes back to.
	/// </summary>
	public DynamicPool<PhysicalItemRender> parentPool;
	public Renderer iconRenderer;

	[System.NonSerialized] public ItemType item;

	public void LoadItem(ItemType itemType)
	{
		item = itemType;
		if (null != iconRenderer)
		{
			Sprite icon = IconManager.SpriteForItem(itemType);
			iconRenderer.material.mainTexture = (null != icon) ? icon.texture : null;
		}
	}

	public void ReturnToPool()
	{
		if (null == parentPool || !parentPool.TryReturnToPool(this))
		{
			Destroy(gameObject);
		}
	}
}
