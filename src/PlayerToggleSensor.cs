/*
 * Logic block holding one bool and marked as a toggle, so received signals and manual activation
 * flip it. Its icon shows the on or off state using the material for the current overlay layer.
 */
using UnityEngine;

public class PlayerToggleSensor : LogicBlockStructure
{
	public SpriteRenderer iconRenderer;

	protected override void Awake()
	{
		base.Awake();
		InitLogic();
		logicStructure.AddPropertyBool();
		logicStructure.isToggle = true;
	}

	public override void UpdateDisplay()
	{
		base.UpdateDisplay();
		iconRenderer.sprite = IconManager.SpriteForToggleState(logicStructure.currentBoolValue);
		StructureOverlayLayer layer = block.CurrentGridLayer();
		MaterialManager.AssignToOverlayLogisticSprite(iconRenderer, layer);
	}
}
