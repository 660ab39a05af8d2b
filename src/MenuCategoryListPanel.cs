/*
 * Builds and tracks a second column of category buttons beside the inherited item list.
 * GetCategoryItem instantiates a button under the category grid, records it in categoryItems and
 * wires its hover and select callbacks back to this panel. A click therefore reaches
 * OnSelectedCategory, which marks exactly that button selected and remembers it in
 * selectedCategoryButton. Lookups find buttons by the object loaded into them.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base class for categorized menus.
/// </summary>
public class MenuCategoryListPanel : MenuListPanel
{
	public ScrollRect categoryScrollRect;
	public VerticalLayoutGroup categoryItemGrid;

	protected List<ListButton> categoryItems;
	public GameObject categoryItemPrefab;

	/// <summary>
	/// The most recently selected category button; set to null whenever the grid is cleared or
	/// highlights are reset.
	/// </summary>
	public ListButton selectedCategoryButton;

	protected void ClearCategoryItems()
	{
		Menu.ClearGrid(categoryItemGrid);
		// The list is emptied together with the grid so later lookups do not walk buttons from the
		// previous fill.
		categoryItems?.Clear();
		selectedCategoryButton = null;
	}

	protected virtual void ResetCategoryItems()
	{
		foreach( ListButton lb in categoryItems ) {
			lb.ResetHighlights();
		}
		selectedCategoryButton = null;
	}

	protected ListButton GetCategoryItem()
	{
		if(categoryItems == null) {
			// Created lazily when the first category button is made.
			categoryItems = new List<ListButton>();
		}

		// create a new item in the category grid
		Transform t = categoryItemGrid.transform;
		GameObject item =  GameObject.Instantiate(categoryItemPrefab, t);
		var listButton = item.GetComponent<ListButton>();
		categoryItems.Add(listButton);
		listButton.onHoverDelegate = OnHoverCategoryElement;
		listButton.onHoverOutDelegate = OnHoverOutCategoryElement;
		listButton.onSelectedDelegate = OnSelectedCategoryElement;
		return listButton;
	}

	public virtual void OnSelectedCategory( ListButton selectedItem )
	{
		if (categoryItems != null) {

			foreach( ListButton li in categoryItems ) {
				li.SetSelectionState( li == selectedItem );
			}
		}

		selectedCategoryButton = selectedItem;
	}

	public ListButton CategoryButtonWithObject( object obj )
	{
		foreach (ListButton lb in categoryItems) {
			if( lb.loadedObject.Equals(obj) ) {
				return lb;
			}
		}
		return null;
	}

	public void SelectCategoryWithObject( object obj )
	{
		foreach (ListButton lb in categoryItems) {
			// Each button is set selected or not by its own match, so several can end up selected
			// if they hold equal objects; selectedCategoryButton keeps the last match.
			lb.SetSelectionState( lb.loadedObject.Equals(obj) );
			if(lb.isSelected) {
				selectedCategoryButton = lb;
			}
		}
	}

	protected void ResetBounds()
	{
		// reset the listItemGrids anchored position
		RectTransform rt = listItemGrid.gameObject.GetComponent<RectTransform>();
		// A zero anchored position returns the item grid to its starting scroll offset.
		rt.anchoredPosition = Vector2.zero;
	}

	private void OnHoverCategoryElement(InteractiveMenuElement element)
	{
		this.OnHoverCategory((ListButton)element);
	}

	private void OnHoverOutCategoryElement(InteractiveMenuElement element)
	{
		this.OnHoverOutCategory((ListButton)element);
	}

	private void OnSelectedCategoryElement(InteractiveMenuElement element)
	{
		this.OnSelectedCategory((ListButton)element);
	}

	public virtual void OnHoverCategory( ListButton listItem )
	{

	}

	public virtual void OnHoverOutCategory( ListButton listItem )
	{

	}

	public ListButton CategoryItemWithObject( System.Object obj )
	{
		foreach (ListButton lb in categoryItems) {
			// Buttons with no loaded object are skipped rather than compared.
			if (lb.loadedObject != null && lb.loadedObject.Equals(obj)) {
				return lb;
			}
		}
		return null;
	}
}
