using UnityEngine;

/// <summary>
/// The gate type of a logic gate, picked in the FilterConfigPanel.
/// </summary>
public class ConfigurableLogicType : ConfigurableProperty<LogicGateType>
{
	public ConfigurableLogicType(PropertyItem<LogicGateType> propertyItem) : base(propertyItem)
	{
	}

	protected override void OpenEditor()
	{
		Menu.Instance.filterConfigPanel.ShowFiltersForGridItem(this);
	}

	protected override string ValueLabel()
	{
		return TextDisplay.GetLabel(propertyItem.value);
	}

	protected override Sprite ValueSprite()
	{
		return IconManager.SpriteForLogic(propertyItem.value);
	}
}
