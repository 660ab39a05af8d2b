/*
 * Panel holding a fixed grid of 20 hotbar slots, numbered 1 to 20 and kept at list position number
 * minus one. ConfirmListItems builds the grid on first use, and LoadConfigRecord copies a
 * HotbarConfigRecord's items into the slots. StoreHotbar and StoreHotbarNum copy slot contents
 * back into the same record under the same 1-based keys. Selecting a slot sets the cursor to its
 * object, or reverts the cursor when the slot is empty or already active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HotbarPanel : MenuListPanel
{
	/// <summary>
	/// The store methods write to this record. While it is null, slot changes are shown but not
	/// saved.
	/// </summary>
	public HotbarConfigRecord activeConfigRecord = null;

	public bool visibilityState = false;

	#region Menu state

	public override void Show ()
		{
        this.ConfirmListItems();
		visibilityState = true;
		base.Show ();
		}

	public override void Hide ()
		{
		visibilityState = false;
		base.Hide ();
		}

	void AddObject (int index, object obj)
		{
		var listItem = GetListItem () as HotbarGridItem;
		if (listItem != null)
			{
			listItem.LoadHotbarObject (obj, index);
			}
		}

	public void DeselectAll ()
		{
		if (listItems != null)
			{
			foreach (var listItem in listItems)
				{
				listItem.SetSelectionState (false);
				}
			}
		}

	protected override void OnSelectedItem (InteractiveMenuElement selectedItem)
		{
		var button = selectedItem as ListButton;

        if (button != null)
			{
			if (button.loadedObject != null)
				{
				// Selecting the slot whose object is already the cursor's primary action toggles
				// it back off.
				if (CustomCursor.Instance.primaryAction.Value().Equals(button.loadedObject))
					{
					CustomCursor.Instance.RevertToSelect();
					}
				else
					{
					CustomCursor.Instance.TrySetCursor(button.loadedObject);
					}
				}
			else
				{
				CustomCursor.Instance.RevertToSelect ();
				}
			}

		base.OnSelectedItem(selectedItem);
		}

	#endregion

	public void LoadConfigRecord (HotbarConfigRecord record)
		{
		activeConfigRecord = record;

		// A key missing from the record, or a null record, leaves the slot blank. The record
		// itself is not changed here.
		for (int i = 1; i <= 20; i++)
			{
			object obj;
			if (record != null && record.items.TryGetValue (i, out obj))
				{
				SetHotbarNum (i, obj);
				}
			else
				{
				// blank the position with a null element
				SetHotbarNum (i, null);
				}
			}
		}


	public void ActivateHotbarNum (int index)
		{
		SoundManager.PlayInterfaceSoundEffect (SoundEffectType.ButtonPressDown);
		var arrayIndex = index - 1;
		if (arrayIndex < listItems.Count)
			{
			listItems[arrayIndex].OnClick ();
			}
		}

	private void ConfirmListItems ()
		{
		var grid = listItemGrid as GridLayoutGroup;
		if (grid != null)
			{
			// This uses integer division: 2 rows give a constraint count of 10, while 3 rows give
			// 6.
			grid.constraintCount = 20 / Data.NumHotbarRows;  // create grid based on how many rows and cells per row
			grid.cellSize = new Vector2(46, 46);
			}
		// Slots are created only once. Later calls just reapply the grid layout, so existing slot
		// contents are kept.
		if (listItems == null || listItems.Count == 0)
			{
			Menu.ClearGrid(this.listItemGrid);
			for (int i = 1; i <= 20; i++)
				{
				AddObject(i, null);
				}
			}
		}

	public void RefreshHotkeyIndicators (bool isAltDown)
		{
		foreach (var listItemBase in listItems)
			{
			var gridItem = listItemBase as HotbarGridItem;
			if (gridItem != null)
				{
				gridItem.ReloadHotkeyIndicator (isAltDown);
				}
			}        
		}

	/// <summary>
	/// (Re)assign an object to a hotbar slot.
	/// </summary>
	/// <param name="index">1 to 20, not 0 to 19</param>
	/// <param name="cursorObject">An object for the hotbar, or null to leave the slot blank.</param>
	public void SetHotbarNum (int index, object cursorObject)
		{
		ConfirmListItems ();
		var arrayIndex = index - 1;
		if (arrayIndex < listItems.Count)
			{
			var listItem = listItems[arrayIndex] as HotbarGridItem;
			if (listItem != null)
				{
				listItem.LoadHotbarObject (cursorObject, index);
				}
			}
		}

	public void SelectActiveHotbarItem ()
		{
		if (listItems != null)
			{
			// Clears the selection state of every slot. The direct cast throws if any list item is
			// not a HotbarGridItem.
			for (int i = 0; i < listItems.Count; i++)
				{
				((HotbarGridItem)listItems[i]).SetSelectionState (false);
				}
			}
		}

	public void RefreshAll ()
		{
		if (listItems != null)
			{
			foreach (var item in listItems)
				{
				var gridItem = item as HotbarGridItem;
				if (gridItem != null)
					{
					gridItem.ReloadCurrent ();
					}
				}
			}
		}

	public void StoreHotbar ()
		{
		if (activeConfigRecord != null)
			{
			for (int i = 0; i < listItems.Count; i++)
				{
				InteractiveMenuElement listItem = listItems[i];
				var hotbarRecordID = i + 1;
				var gridItem = listItem as ListButton;
				if (gridItem != null)
					{
					// Every slot is written, so empty slots store null entries rather than
					// removing their keys.
					activeConfigRecord.items[hotbarRecordID] = gridItem.loadedObject;
					}
				}
			}
		}

	public void StoreHotbarNum (int hotbarNum)
		{
		if (activeConfigRecord != null)
			{
			var hotbarRecordIndex = hotbarNum;
			var arrayIndex = hotbarNum - 1;
			if (arrayIndex < listItems.Count)
				{
				var listItem = listItems[arrayIndex] as ListButton;
				if (listItem != null)
					{
					activeConfigRecord.items[hotbarRecordIndex] = listItem.loadedObject;
					}
				}
			}
		}

	#region Modality

	public override MenuClassification IsModal ()
		{
		return MenuClassification.BackgroundOverlay;
		}

	#endregion


	}
