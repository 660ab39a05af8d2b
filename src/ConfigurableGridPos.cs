using System.Globalization;
using UnityEngine;

/// <summary>
/// The offset of a sensor from its block, typed in the NumberInputPanel as "x,y,z".
/// </summary>
public class ConfigurableGridPos : ConfigurableProperty<GridPos>
{
	public ConfigurableGridPos(PropertyItem<GridPos> propertyItem) : base(propertyItem)
	{
	}

	protected override void OpenEditor()
	{
		GridPos offset = propertyItem.value;
		string text = offset.x + "," + offset.y + "," + offset.z;
		Menu.Instance.numberInputPanel.ShowProperty(text, OnTextSubmitted, false, "Offset");
	}

	/// <summary>
	/// Text that is not three whole numbers keeps the offset. The sensor shown in the selection
	/// panel moves through SetOffset, which first unlinks it from the node at its old offset.
	/// </summary>
	void OnTextSubmitted(string text)
	{
		GridPos offset;
		if (!TryParse(text, out offset))
		{
			return;
		}
		if (Menu.Instance.selectionPanel.target is SensorStructure sensor && sensor.sensorOffset == propertyItem)
		{
			sensor.SetOffset(offset);
			Redraw();
			return;
		}
		Assign(offset);
	}

	/// <summary>
	/// Reads "x,y,z", with or without the brackets that GridPos.ToString adds.
	/// </summary>
	static bool TryParse(string text, out GridPos pos)
	{
		pos = GridPos.Zero;
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		string[] parts = text.Trim().TrimStart('(').TrimEnd(')').Split(',');
		if (parts.Length != 3)
		{
			return false;
		}
		int[] values = new int[3];
		for (int i = 0; i < 3; i++)
		{
			if (!int.TryParse(parts[i].Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out values[i]))
			{
				return false;
			}
		}
		pos = new GridPos(values[0], values[1], values[2]);
		return true;
	}

	protected override string ValueLabel()
	{
		return propertyItem.value.ToString();
	}

	protected override Sprite ValueSprite()
	{
		return null;
	}
}
