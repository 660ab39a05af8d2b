using UnityEngine;

/// <summary>
/// An on/off property (active state, set value, hold until complete); a click flips it.
/// </summary>
public class ConfigurableToggle : ConfigurableProperty<bool>
{
	public ConfigurableToggle(PropertyItem<bool> propertyItem) : base(propertyItem)
	{
	}

	protected override void OpenEditor()
	{
		Assign(!propertyItem.value);
	}

	protected override string ValueLabel()
	{
		return TextDisplay.LabelForBoolActiveState(propertyItem.value);
	}

	protected override Sprite ValueSprite()
	{
		return IconManager.SpriteForToggleState(propertyItem.value);
	}
}
