using System.Globalization;
using UnityEngine;

/// <summary>
/// A number (set value, comparator, timer duration), typed in the NumberInputPanel.
/// </summary>
public class ConfigurableFloat : ConfigurableProperty<float>
{
	/// <summary>
	/// Header of the input panel.
	/// </summary>
	public string localizationKey;

	public ConfigurableFloat(PropertyItem<float> propertyItem, string localizationKey) : base(propertyItem)
	{
		this.localizationKey = localizationKey;
	}

	protected override void OpenEditor()
	{
		Menu.Instance.numberInputPanel.ShowProperty(TextDisplay.LocalizedNumber(propertyItem.value), OnTextSubmitted, true, localizationKey);
	}

	/// <summary>
	/// Text that is not a number (e.g. empty) keeps the value. Read with the invariant culture,
	/// as LocalizedNumber writes it.
	/// </summary>
	void OnTextSubmitted(string text)
	{
		float value;
		if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			Assign(value);
		}
	}

	protected override string ValueLabel()
	{
		return TextDisplay.LocalizedNumber(propertyItem.value);
	}

	protected override Sprite ValueSprite()
	{
		return null;
	}
}
