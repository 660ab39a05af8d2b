/*
 * A modal overlay listing one choice per enum value for the ConfigurableProperty being edited,
 * with the property's current value highlighted. ShowFiltersForGridItem calls Show to clear the
 * old rows, stores the property, builds rows for that property's kind and then calls
 * UpdateSelection. When a row is clicked, FilterItem.OnClick calls OnFilterItemClicked, which
 * assigns the value to the property and refreshes the highlights. Hide clears the property, so the
 * click handling depends on the panel being open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FilterConfigPanel : MenuPanel
{
	public LayoutGroup layoutGroup;

	/// <summary>
	/// Kept in step with the layout's children: Show clears both together.
	/// </summary>
	private List<FilterItem> filterItems;

	public GameObject filterItemPrefab;

	public Text headerText;

	public ConfigurableProperty displayedProperty;

	public override void Show()
	{
		base.Show();
		Menu.ClearGrid(layoutGroup);
		if (filterItems == null)
		{
			filterItems = new List<FilterItem>();
		}
		else
		{
			filterItems.Clear();
		}
	}

	public override void Hide()
	{
		// Cleared on hide. OnFilterItemClicked and UpdateSelection dereference it, so they expect
		// an open panel.
		displayedProperty = null;
		base.Hide();
	}

	public void ShowFiltersForGridItem(ConfigurableProperty property)
	{
		Show();
		// Assigned after Show, which does not touch this field.
		displayedProperty = property;
		if (property is ConfigurableTriggerType)
		{
			AddFilterItem().LoadTriggerType(AgentTriggerType.OnAgentEntered);
			AddFilterItem().LoadTriggerType(AgentTriggerType.OnAgentLeft);
			headerText.text = TextDisplay.Text("Trigger");
		}
		else if (property is ConfigurableLogicType)
		{
			AddFilterItem().LoadLogic(LogicGateType.And);
			AddFilterItem().LoadLogic(LogicGateType.Or);
			AddFilterItem().LoadLogic(LogicGateType.Not);
			AddFilterItem().LoadLogic(LogicGateType.Nand);
			AddFilterItem().LoadLogic(LogicGateType.Nor);
			AddFilterItem().LoadLogic(LogicGateType.Xor);
			headerText.text = TextDisplay.Text("LogicType");
		}
		else if (property is ConfigurableAccess configurableAccess)
		{
			AddFilterItem().LoadAccess(AccessType.In, configurableAccess.isLoader);
			AddFilterItem().LoadAccess(AccessType.Out, configurableAccess.isLoader);
			// The InOut row is added only when the property allows it, giving two or three rows.
			if (configurableAccess.allowInOut)
			{
				AddFilterItem().LoadAccess(AccessType.InOut, configurableAccess.isLoader);
			}
			headerText.text = TextDisplay.Text("AccessType");
		}
		else if (property is ConfigurableMathFunction)
		{
			AddFilterItem().LoadOperator(MathOperator.Add);
			AddFilterItem().LoadOperator(MathOperator.Subtract);
			AddFilterItem().LoadOperator(MathOperator.Multiply);
			AddFilterItem().LoadOperator(MathOperator.Divide);
			AddFilterItem().LoadOperator(MathOperator.Equals);
			AddFilterItem().LoadOperator(MathOperator.NotEquals);
			AddFilterItem().LoadOperator(MathOperator.GreaterThan);
			AddFilterItem().LoadOperator(MathOperator.GreaterEqualThan);
			AddFilterItem().LoadOperator(MathOperator.LesserThan);
			AddFilterItem().LoadOperator(MathOperator.LesserEqualThan);
			AddFilterItem().LoadOperator(MathOperator.Modulo);
			headerText.text = TextDisplay.Text("MathFunction");
		}
		// Any other property kind gets no rows and keeps the previous header text.
		UpdateSelection();
	}

	private FilterItem AddFilterItem()
	{
		FilterItem component = Object.Instantiate<GameObject>(filterItemPrefab, layoutGroup.transform).GetComponent<FilterItem>();
		filterItems.Add(component);
		return component;
	}

	public void OnFilterItemClicked(FilterItem filterItem)
	{
		// Passes the enum value held in the row's loadedObject.
		displayedProperty.AssignFromObject(filterItem.loadedObject);
		UpdateSelection();
	}

	private void UpdateSelection()
	{
		foreach (FilterItem filterItem in filterItems)
		{
			filterItem.SetSelectionState(displayedProperty.IsFilterItemSelected(filterItem.loadedObject));
		}
	}

	public void OnConfirmPressed()
	{
		Hide();
	}

	public override MenuClassification IsModal()
	{
		return MenuClassification.ModalOverlay;
	}
}
