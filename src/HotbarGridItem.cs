/*
 * One hotbar slot. It shows the icon of the object assigned to it, tints locked objects, shows the
 * slot's hotkey label and takes part in drag-and-drop between slots. The owning panel passes a
 * 1-based index through LoadHotbarObject, and drops write back through the panel's StoreHotbar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HotbarGridItem : ListButton, IDropHandler
{
	public Image shortcutBackground;

	int index = 0;  

	public void LoadHotbarObject (object obj, int assignedIndex)
		{
		loadedObject = obj;
		index = assignedIndex;

		ReloadHotkeyIndicator (false);

		if (obj == null)
			{
			iconImage.enabled = false;
			return;
			}
		iconImage.enabled = true;
		// This is an exact type check. ItemType values use the natural-resource sprite, and
		// anything else goes to the generic icon lookup.
		if (obj.GetType () == typeof (ItemType))
			iconImage.sprite = IconManager.SpriteForNaturalResource ((ItemType)obj);
		else
			iconImage.sprite = IconManager.GetSprite (obj);

		if (UnlockManager.GetAvailability (obj) != BuildObjectAvailability.Available)
			iconImage.color = new Color (0.8f, 0, 0, 0.6f);
		else
			iconImage.color = Color.white;
		}


	public void ReloadHotkeyIndicator (bool isAltKeyDown)
		{
		// With Alt held, only slots above 10 show their label; otherwise only slots 1 to 10 do.
		// For example, slot 12 is labelled only while Alt is down.
		bool showGridHotbarHotkey = isAltKeyDown ? index > 10 : index <= 10;

        if (showGridHotbarHotkey)
            buttonText.text = CustomCursor.Instance.userInput.gameActionSet.LabelForHotbarIndex(index); // e.g. Alt + # or simply # key
		buttonText.enabled = showGridHotbarHotkey;
		shortcutBackground.enabled = false;
		}

	public void ReloadCurrent ()
		{
		LoadHotbarObject (loadedObject, index);
		}

	#region Events

	public override void OnHover ()
		{
		base.OnHover ();
		if (loadedObject == null)
			return;

		if (UnlockManager.GetAvailability (loadedObject) == BuildObjectAvailability.Available)
			{
			Menu.Instance.ShowTooltip (TextDisplay.GetLabel (loadedObject));
			}
		else
			{
			Menu.Instance.ShowTooltip (string.Format ("{0} [{1}]", TextDisplay.GetLabel (loadedObject), TextDisplay.Text ("Locked")));
			}
		}

	public override void OnHoverOut ()
		{
		base.OnHoverOut ();
		Menu.Instance.HideTooltip ();
		}

	public override void OnBeginDrag (PointerEventData eventData)
		{
		base.OnBeginDrag (eventData);

		Debug.Log ("Begin drag on hotbar " + loadedObject);
		CustomCursor.Instance.draggedItem.LoadObject (loadedObject);
		}

	public void OnDrop (PointerEventData eventData)
		{
		var itemToDrop = CustomCursor.Instance.draggedItem;
		if (itemToDrop.IsAssigned ())
			{
			// if dropped on another item, swap the two
			if (CustomCursor.Instance.draggedMenuElement != null && CustomCursor.Instance.draggedMenuElement is HotbarGridItem)
				{
				var droppedElement = (HotbarGridItem)CustomCursor.Instance.draggedMenuElement;
				// The dragged-from slot must get this slot's old object before LoadHotbarObject
				// below overwrites loadedObject. That order is what completes the swap.
				droppedElement.LoadHotbarObject (loadedObject, droppedElement.index);
				}

			LoadHotbarObject (itemToDrop.GetAsObject (), index);
			// Saves every slot to the active record, including the other side of a swap.
			Menu.Instance.hotbarPanel.StoreHotbar ();
			}
		}
	#endregion
	}
