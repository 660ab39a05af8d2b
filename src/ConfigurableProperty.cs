using UnityEngine;

/// <summary>
/// An editable property of the selected entity, shown in a TriggerTypeGridItem of the selection
/// panel: it draws its value into the item, opens its editor on a click and writes the edited
/// value back to the entity's PropertyItem, whose change callback tells the entity.
/// </summary>
public abstract class ConfigurableProperty
{
	/// <summary>
	/// The item that shows this property; redrawn after each edit while it still exists.
	/// </summary>
	protected TriggerTypeGridItem gridItem;

	public void Display(TriggerTypeGridItem item)
	{
		gridItem = item;
		Redraw();
	}

	/// <summary>
	/// A disabled item (e.g. a filter locked by its structure) opens no editor.
	/// </summary>
	public void OnClick()
	{
		if (null != gridItem && gridItem.isDisabled)
		{
			return;
		}
		OpenEditor();
	}

	/// <summary>
	/// Shows the value as the tooltip; TriggerTypeGridItem hides it on hover out.
	/// </summary>
	public virtual void OnHover()
	{
		Menu.Instance.ShowTooltip(ValueLabel());
	}

	/// <summary>
	/// Writes an option picked in the FilterConfigPanel (its loadedObject).
	/// </summary>
	public abstract void AssignFromObject(object obj);

	/// <summary>
	/// True when the option of a FilterConfigPanel row is the current value.
	/// </summary>
	public abstract bool IsFilterItemSelected(object obj);

	protected abstract void OpenEditor();

	protected abstract string ValueLabel();

	/// <summary>
	/// Null hides the item's icon.
	/// </summary>
	protected abstract Sprite ValueSprite();

	/// <summary>
	/// Does nothing once the item is gone, e.g. when the selection panel was redrawn while an editor
	/// was open.
	/// </summary>
	protected void Redraw()
	{
		if (null == gridItem)
		{
			return;
		}
		gridItem.buttonText.text = ValueLabel();
		Sprite sprite = ValueSprite();
		gridItem.iconImage.enabled = null != sprite;
		gridItem.iconImage.sprite = sprite;
	}
}

/// <summary>
/// A configurable property bound to one PropertyItem of the entity.
/// </summary>
public abstract class ConfigurableProperty<T> : ConfigurableProperty
{
	public PropertyItem<T> propertyItem;

	protected ConfigurableProperty(PropertyItem<T> propertyItem)
	{
		this.propertyItem = propertyItem;
	}

	/// <summary>
	/// Objects of another type are ignored, as PropertyItem.ChangeObject does.
	/// </summary>
	public override void AssignFromObject(object obj)
	{
		propertyItem.ChangeObject(obj);
		Redraw();
	}

	public override bool IsFilterItemSelected(object obj)
	{
		return propertyItem.MatchesObject(obj);
	}

	/// <summary>
	/// Writes the value through ChangeValue, so the entity's change callback runs.
	/// </summary>
	protected void Assign(T value)
	{
		propertyItem.ChangeValue(value);
		Redraw();
	}
}
