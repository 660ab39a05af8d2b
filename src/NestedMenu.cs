/*
 * Drives a two-level drill-down menu over propertyDictionary, which maps each property to its
 * child properties. The children of rootProperty fill the category column, filtered by
 * ShouldDisplayProperty, and the children of selectedProperty fill the item list. PushRootCategory
 * and PushCategory save the current root and selection on two parallel stacks before moving
 * deeper. OnBackPressed pops those stacks to go back and calls BackFromRoot once they are empty.
 * Subclasses supply the dictionary and configure each category item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Nested menu with support for back button.
/// </summary>
public class NestedMenu : MenuCategoryListPanel
{
	public Dictionary<CreateGameProperty, List<CreateGameProperty>> propertyDictionary;

	protected readonly Stack<CreateGameProperty> rootPropertyStack = new Stack<CreateGameProperty>();
	protected readonly Stack<CreateGameProperty> selectedPropertyStack = new Stack<CreateGameProperty>();

	protected CreateGameProperty rootProperty;
	protected CreateGameProperty selectedProperty;
	public Button backButton;
	protected bool displayRootState;

	public override void Show()
	{
		if (propertyDictionary == null) {
			LoadPropertyDictionary();
			// A freshly loaded dictionary makes the first Show start from the root level.
			displayRootState = true;
		}

		if (displayRootState) {
			selectedPropertyStack.Clear();
			rootPropertyStack.Clear();
			rootProperty = CreateGameProperty.None;
			selectedProperty = CreateGameProperty.None;
			DisplayAllCurrent();
			displayRootState = false;
		} else {
			// Reopening keeps the previous level and only refreshes the category labels and
			// highlights.
			ReloadAllCategories();
			ResetCategoryItems();
		}

		UpdateBackButton();
		base.Show();
	}

	protected virtual void LoadPropertyDictionary()
	{
		this.propertyDictionary = new Dictionary<CreateGameProperty, List<CreateGameProperty>>();
	}

	protected void ReloadAllCategories()
	{
		foreach (var c in categoryItems) {
			// Every category button must be a CreateGameCategoryItem, or this cast throws.
			var p = (CreateGameCategoryItem)c;
			this.ConfigureCategoryItem(p);
			c.highlightAnimator.highlightProgress = 1;
		}
	}

	protected void DisplayAllCurrent()
	{
		this.ClearCategoryItems();
		List<CreateGameProperty> L;
		// A root with no dictionary entry leaves the category column empty.
		if (propertyDictionary.TryGetValue(this.rootProperty, out L)) {
			foreach (var forProperty in L) {
				if (this.ShouldDisplayProperty(forProperty)) {
					this.AddCategory(forProperty);
				}
			}
		}

		this.DisplayCurrentList();
	}

	protected virtual bool ShouldDisplayProperty (CreateGameProperty p)
	{
		return true;
	}

	protected void RefreshCategoryDisplay( CreateGameProperty modifiedProperty )
	{
		var c = CategoryItemWithObject(modifiedProperty) as CreateGameCategoryItem;
		if (c != null) {
			ConfigureCategoryItem(c);
		}
	}

	protected void DisplayCurrentList()
	{
		this.ClearListItems();

		// With no selection the item list stays empty.
		if (selectedProperty != CreateGameProperty.None) {

			this.SelectCategoryWithObject(this.selectedProperty);

			List<CreateGameProperty> L;
			if (propertyDictionary.TryGetValue(this.selectedProperty, out L)) {
				foreach (var forProperty in L) {
					AddItem(forProperty);
				}
			}

			ShowListItemsForCategory(selectedProperty);
		}

		UpdateBackButton();
	}

	void AddCategory(CreateGameProperty category)
	{
		CreateGameCategoryItem li = (CreateGameCategoryItem)this.GetCategoryItem();
		li.loadedObject = category;
		this.ConfigureCategoryItem(li);
	}

	protected ListButton AddItem(object itemObject)
	{
		var li = this.GetListItem();
		li.loadedObject = itemObject;
		li.buttonText.text = TextDisplay.GetLabel(itemObject);
		return li;
	}

	protected virtual void ConfigureCategoryItem(CreateGameCategoryItem categoryItem)
	{
	}

	protected virtual void ShowListItemsForCategory(CreateGameProperty type)
	{
	}

	public override void OnSelectedCategory( ListButton selectedItem )
	{
		base.OnSelectedCategory(selectedItem);

		// Only buttons whose loaded object is a CreateGameProperty change the selection and
		// rebuild the list.
		if (selectedItem.loadedObject is CreateGameProperty category) {
			selectedProperty = category;

			this.DisplayCurrentList();
		}
	}

	protected void PushRootCategory( CreateGameProperty nextRoot )
	{
		rootPropertyStack.Push( rootProperty );
		selectedPropertyStack.Push( selectedProperty );
		rootProperty = nextRoot;
		selectedProperty = CreateGameProperty.None;
		DisplayAllCurrent();
		UpdateBackButton();
	}

	protected void PushCategory( CreateGameProperty nextSelected)
	{
		rootPropertyStack.Push( rootProperty );
		selectedPropertyStack.Push( selectedProperty );
		// Example: at root A with B selected, PushCategory(C) saves A and B, then shows B's
		// children as categories with C selected; OnBackPressed afterwards restores root A and
		// selection B.
		rootProperty = selectedProperty;
		selectedProperty = nextSelected;
		DisplayAllCurrent();
		UpdateBackButton();
	}

	public void OnBackPressed()
	{
		if (rootPropertyStack.Count > 0) {
			if (selectedPropertyStack.Count > 0) {
				selectedProperty = selectedPropertyStack.Pop();
			} else {
				selectedProperty = rootProperty;
			}
			rootProperty = rootPropertyStack.Pop();
			DisplayAllCurrent();
			UpdateBackButton();
		} else {
			BackFromRoot();
		}
	}

	public virtual void BackFromRoot()
	{
	}

	protected virtual void UpdateBackButton()
	{
		// The base version keeps the back button enabled at every level; subclasses may override
		// this.
		backButton.interactable = true;
	}
}
