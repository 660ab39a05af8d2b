/*
 * A row in FilterConfigPanel. Each Load method stores an enum value in loadedObject and sets the
 * label and icon, and a click forwards this row to the panel.
 */
using UnityEngine;

public class FilterItem : ListItem
{
	public void LoadTriggerType(AgentTriggerType type)
	{
		loadedObject = type;
		buttonText.text = TextDisplay.GetLabel(type);
		iconImage.sprite = IconManager.SpriteForTriggerType(type);
	}

	public void LoadOperator(MathOperator type)
	{
		loadedObject = type;
		buttonText.text = TextDisplay.LabelForMathOperator(type);
		Sprite sprite = IconManager.GetSprite(type);
		// An operator with no sprite hides the icon instead of showing an empty image; otherwise
		// the icon is enabled again.
		if (null == sprite)
		{
			iconImage.enabled = false;
			return;
		}
		iconImage.enabled = true;
		iconImage.sprite = sprite;
	}

	public void LoadAccess(AccessType type, bool isLoader)
	{
		loadedObject = type;
		// isLoader chooses the loader wording for the same access type.
		if (isLoader)
		{
			buttonText.text = TextDisplay.LabelForLoadAccessType(type);
		}
		else
		{
			buttonText.text = TextDisplay.LabelForAccessType(type);
		}
		iconImage.sprite = IconManager.SpriteForAccess(type);
	}

	public void LoadLogic(LogicGateType type)
	{
		loadedObject = type;
		buttonText.text = TextDisplay.GetLabel(type);
		iconImage.sprite = IconManager.SpriteForLogic(type);
	}

	public override void OnClick()
	{
		Menu.Instance.filterConfigPanel.OnFilterItemClicked(this);
	}
}
