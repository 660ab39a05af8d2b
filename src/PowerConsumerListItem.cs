using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Selection panel row for one member of a power network, with the structure's icon and name: a
/// consumer shows the power it draws (red while its network is unpowered), a producer whether it
/// is turning.
/// </summary>
public class PowerConsumerListItem : GridItem
{
	public Text valueLabel;

	public void LoadPowerConsumer(PowerConsumer c)
	{
		LoadStructure(c.structure);
		valueLabel.text = TextDisplay.LocalizedNumber(c.powerConsumed);
		valueLabel.color = c.isPowered ? Color.white : Color.red;
	}

	public void LoadPowerProducer(PowerProducer p)
	{
		LoadStructure(p.structure);
		valueLabel.text = TextDisplay.Text(p.IsProducing() ? "On" : "Off");
		valueLabel.color = Color.white;
	}

	void LoadStructure(Structure structure)
	{
		buttonText.text = TextDisplay.GetLabel(structure.type);
		iconImage.sprite = IconManager.SpriteForStructure(structure.type);
	}
}
