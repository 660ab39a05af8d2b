using UnityEngine;

/// <summary>
/// The access type (in, out, both) of a connector or a rail stop, picked in the FilterConfigPanel.
/// </summary>
public class ConfigurableAccess : ConfigurableProperty<AccessType>
{
	/// <summary>
	/// Rail stops load and unload carts, so they use the loading labels.
	/// </summary>
	public bool isLoader;

	/// <summary>
	/// Offers InOut besides In and Out.
	/// </summary>
	public bool allowInOut;

	public ConfigurableAccess(PropertyItem<AccessType> propertyItem, bool isLoader, bool allowInOut) : base(propertyItem)
	{
		this.isLoader = isLoader;
		this.allowInOut = allowInOut;
	}

	protected override void OpenEditor()
	{
		Menu.Instance.filterConfigPanel.ShowFiltersForGridItem(this);
	}

	protected override string ValueLabel()
	{
		if (isLoader)
		{
			return TextDisplay.LabelForLoadAccessType(propertyItem.value);
		}
		return TextDisplay.LabelForAccessType(propertyItem.value);
	}

	protected override Sprite ValueSprite()
	{
		return IconManager.SpriteForAccess(propertyItem.value);
	}
}
