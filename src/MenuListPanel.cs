/*
 * Fills a scrollable grid with items instantiated from prefabs and keeps them in listItems for
 * selection and lookup. The GetListItem, GetGenericItem and GetTextElement factories parent each
 * new item under listItemGrid, reset its scale and add it to the list. GetListItem and
 * GetTextElement also route the item's hover and select callbacks through this panel's private
 * handlers to the overridable OnHoverItem, OnHoverOutItem and OnSelectedItem. Selection is
 * exclusive: choosing an item clears every other item's selection state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base class for list menus.
/// </summary>
public class MenuListPanel : MenuPanel 
{

	public ScrollRect listScrollRect;
	public LayoutGroup listItemGrid;
	public GameObject listItemPrefab;
	/// <summary>
	/// Holds every item made by the list factories, but not elements made by GetMenuElement.
	/// </summary>
	protected List<InteractiveMenuElement> listItems;

	public override MenuClassification IsModal()
	{
		// List menus are modal, exclusive and dismissable unless a subclass overrides this.
		return MenuClassification.ModalExclusiveDismissable;
	}

	protected void ClearListItems()
	{
		Menu.ClearGrid( listItemGrid );
		listItems?.Clear();
	}

	protected void ClearListItemsExcept(GameObject excludeObject)
	{
		Menu.ClearGridExcept( listItemGrid, excludeObject );
		listItems?.Clear();
	}

	public ListButton GetListItem()
	{
		return GetListItem( listItemPrefab );
	}

	protected void AddSpacer( string localizedLabel )
	{
		// Spacers join listItems like other items but get no hover or select callbacks.
		SpacerLabel s = this.GetGenericItem<SpacerLabel>( Menu.Instance.listSpacerPrefab );
		s.textLabel.text = localizedLabel;
	}

	protected ListButton GetListItem( GameObject prefab )
	{
		if(listItems == null) {
			listItems = new List<InteractiveMenuElement>();
		}

		// create a new item in the list grid
		Transform t = listItemGrid.transform;
		GameObject item =  GameObject.Instantiate(prefab, t);
		item.transform.localScale = Vector3.one;
		var listButton = item.GetComponent<ListButton>();
		listItems.Add(listButton);
		listButton.onHoverDelegate = OnHoverItemElement;
		listButton.onHoverOutDelegate = OnHoverOutItemElement;
		listButton.onSelectedDelegate = OnSelectedItemElement;
		return listButton;
	}

	protected T GetGenericItem<T>( GameObject prefab ) where T : InteractiveMenuElement
	{
		if(listItems == null) {
			listItems = new List<InteractiveMenuElement>();
		}

		// create a new item in the list grid
		Transform t = listItemGrid.transform;
		GameObject item =  GameObject.Instantiate(prefab, t);
		item.transform.localScale = Vector3.one;
		var listButton = item.GetComponent<T>();
		listItems.Add(listButton);
		return listButton;
	}

	public TextElement GetTextElement( GameObject prefab )
	{
		if(listItems == null) {
			listItems = new List<InteractiveMenuElement>();
		}

		// create a new item in the list grid
		Transform t = listItemGrid.transform;
		GameObject item = GameObject.Instantiate(prefab, t);
		item.transform.localScale = Vector3.one;
		var textElement = item.GetComponent<TextElement>();
		listItems.Add(textElement);
		textElement.onHoverDelegate = OnHoverItemElement;
		textElement.onHoverOutDelegate = OnHoverOutItemElement;
		textElement.onSelectedDelegate = OnSelectedItemElement;
		return textElement;
	}

	protected T GetMenuElement<T>( GameObject prefab, Transform parentTransform ) where T : InteractiveMenuElement
	{
		// Unlike the other factories, the element is parented to the given transform, is not added
		// to listItems, and gets hover callbacks but no select callback.
		GameObject item =  GameObject.Instantiate(prefab, parentTransform);
		item.transform.localScale = Vector3.one;
		var menuElement = item.GetComponent<T>();
		menuElement.onHoverDelegate = OnHoverItemElement;
		menuElement.onHoverOutDelegate = OnHoverOutItemElement;
		return menuElement;
	}

	protected virtual void OnSelectedItem( InteractiveMenuElement selectedItem )
	{
		if (listItems != null) {

			foreach( InteractiveMenuElement li in listItems ) {
				// Exactly the chosen item is marked selected; all others are cleared, including
				// spacers and text elements.
				li.SetSelectionState( li == selectedItem );
			}
		}
	}

	protected InteractiveMenuElement ListButtonWithObject( object obj )
	{
		foreach (InteractiveMenuElement lb in listItems) {
			// Matching is left to each element's IsLoadedWithObject; the first match in creation
			// order wins, and null comes back if none matches.
			if( lb.IsLoadedWithObject(obj) ) {
				return lb;
			}
		}
		return null;
	}

	protected void SnapToItem( InteractiveMenuElement listButton )
	{
		// determine the desired y position 
		RectTransform contentRect = listScrollRect.content;
		RectTransform buttonRect = listButton.gameObject.GetComponent<RectTransform>();

		// Forces a layout pass so the positions read below reflect items added this frame.
		Canvas.ForceUpdateCanvases();
		float panelHeight = listScrollRect.GetComponent<RectTransform>().rect.height;
		float lutDesiredY = listScrollRect.transform.InverseTransformPoint(contentRect.position).y - listScrollRect.transform.InverseTransformPoint(buttonRect.position).y;

		// Example: a button 600 units below the content origin in a viewport 400 units high gives
		// an anchored y of 600 - 200 = 400, offsetting the scroll by half the viewport height.
		contentRect.anchoredPosition = new Vector2(0, lutDesiredY - (panelHeight / 2f));
	}

	public void SelectItemExclusive( InteractiveMenuElement buttonToSelect )
	{
		foreach (InteractiveMenuElement lb in listItems) {
			lb.SetSelectionState( lb == buttonToSelect );
		}
	}

	protected void SelectItemWithObject( object obj )
	{
		foreach (InteractiveMenuElement lb in listItems) {

				lb.SetSelectionState( lb.IsLoadedWithObject(obj) );
		}
	}

	private void OnHoverItemElement(InteractiveMenuElement element)
	{
		this.OnHoverItem(element);
	}

	private void OnHoverOutItemElement(InteractiveMenuElement element)
	{
		this.OnHoverOutItem(element);
	}

	public virtual void OnSelectedItemElement(InteractiveMenuElement element)
	{
		// Only ListButton elements reach OnSelectedItem through this default, so selecting a
		// TextElement does nothing here unless a subclass overrides it.
		ListButton clickedButton = element as ListButton;
		if (clickedButton != null) {
			OnSelectedItem(clickedButton);
		}
	}

	protected virtual void OnHoverItem( InteractiveMenuElement element )
	{
	}

	protected virtual void OnHoverOutItem( InteractiveMenuElement element )
	{
	}

	protected InteractiveMenuElement FirstSelectedItem()
	{
		if(listItems == null) {
			return null;
		}
		foreach (InteractiveMenuElement lb in listItems) {
			if( lb.isSelected ) {
				return lb;
			}
		}
		return null;
	}
}
