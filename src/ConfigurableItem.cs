using UnityEngine;

/// <summary>
/// An item filter, picked in the ItemFilterPanel.
/// </summary>
public class ConfigurableItem : ConfigurableProperty<ItemType>
{
	/// <summary>
	/// A fixed filter (e.g. a building's given goods category) is shown but not edited.
	/// </summary>
	public bool isFixed;

	/// <summary>
	/// When not None, the picker offers only this filter and what it holds (see
	/// ItemFilterPanel.overrideFilter).
	/// </summary>
	public ItemType overrideFilter = ItemType.None;

	public ConfigurableItem(PropertyItem<ItemType> propertyItem, bool isFixed = false) : base(propertyItem)
	{
		this.isFixed = isFixed;
	}

	/// <summary>
	/// The picker offers physical items and all filters. It writes the pick to the property itself;
	/// the entity delegate only redraws the item.
	/// </summary>
	protected override void OpenEditor()
	{
		if (isFixed)
		{
			return;
		}
		ItemFilterPanel panel = Menu.Instance.itemFilterPanel;
		panel.SetFlags(true, false, true);
		panel.overrideFilter = overrideFilter;
		panel.ShowFromProperty(this);
		panel.onSelectedEntity = OnSelectedEntity;
	}

	void OnSelectedEntity(EntityId selectedEntity)
	{
		Redraw();
	}

	/// <summary>
	/// A chosen item shows the item tooltip; None shows its label.
	/// </summary>
	public override void OnHover()
	{
		if (propertyItem.value == ItemType.None)
		{
			base.OnHover();
			return;
		}
		Menu.Instance.itemTooltipPanel.ShowItem(propertyItem.value);
	}

	protected override string ValueLabel()
	{
		return TextDisplay.LabelForItem(propertyItem.value);
	}

	protected override Sprite ValueSprite()
	{
		if (propertyItem.value == ItemType.None)
		{
			return IconManager.SpriteForNoneItem();
		}
		return IconManager.SpriteForItem(propertyItem.value);
	}
}
