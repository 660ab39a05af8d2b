using UnityEngine;

/// <summary>
/// The trigger type of an agent trigger, picked in the FilterConfigPanel.
/// </summary>
public class ConfigurableTriggerType : ConfigurableProperty<AgentTriggerType>
{
	public ConfigurableTriggerType(PropertyItem<AgentTriggerType> propertyItem) : base(propertyItem)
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
		return IconManager.SpriteForTriggerType(propertyItem.value);
	}
}
