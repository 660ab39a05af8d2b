using UnityEngine;

/// <summary>
/// The operator of a math logic block, picked in the FilterConfigPanel.
/// </summary>
public class ConfigurableMathFunction : ConfigurableProperty<MathOperator>
{
	public ConfigurableMathFunction(PropertyItem<MathOperator> propertyItem) : base(propertyItem)
	{
	}

	protected override void OpenEditor()
	{
		Menu.Instance.filterConfigPanel.ShowFiltersForGridItem(this);
	}

	/// <summary>
	/// Operators with a description show it; the others show their label.
	/// </summary>
	public override void OnHover()
	{
		string description = TextDisplay.DescriptionForMathOperator(propertyItem.value);
		if (string.IsNullOrEmpty(description))
		{
			base.OnHover();
			return;
		}
		Menu.Instance.ShowTooltip(description);
	}

	protected override string ValueLabel()
	{
		return TextDisplay.LabelForMathOperator(propertyItem.value);
	}

	/// <summary>
	/// Only some operators have an icon; the others show none.
	/// </summary>
	protected override Sprite ValueSprite()
	{
		return IconManager.GetSprite(propertyItem.value);
	}
}
