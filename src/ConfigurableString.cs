using UnityEngine;

/// <summary>
/// A text (label, signal tag), typed in the NumberInputPanel.
/// </summary>
public class ConfigurableString : ConfigurableProperty<string>
{
	/// <summary>
	/// Header of the input panel.
	/// </summary>
	public string localizationKey;

	public ConfigurableString(PropertyItem<string> propertyItem, string localizationKey) : base(propertyItem)
	{
		this.localizationKey = localizationKey;
	}

	protected override void OpenEditor()
	{
		Menu.Instance.numberInputPanel.ShowProperty(propertyItem.value, OnTextSubmitted, false, localizationKey);
	}

	void OnTextSubmitted(string text)
	{
		Assign(text);
	}

	protected override string ValueLabel()
	{
		return propertyItem.value ?? string.Empty;
	}

	protected override Sprite ValueSprite()
	{
		return null;
	}
}
