/*
 * Shows an inventory's contents as pooled item renders parented to this object, filling a fixed
 * number of display slots. ConfigureVisibleItems picks the item types to show and fills slots in
 * order, stopping at capacity, then empties the slots that are left. DisplayObjectAtIndex releases
 * whatever render a slot held before placing a new one. Awake must run first, because it allocates
 * the slot array.
 */
using UnityEngine;

/// <summary>
/// Region used to display in-game items for visual feedback of an inventory.
/// </summary>
public class PhysicalInventoryRegion : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances. With the value 1, every render sits at the centre and only index 0
	/// is used.
	/// </summary>
	private static int displayCapacity = 1;
	private PhysicalItemRender[] displayedItems;
	public float verticalOffset = 0f;

	private void Awake()
	{
		displayedItems = new PhysicalItemRender[displayCapacity];
	}

	public void ConfigureVisibleItems(Inventory inventory)
	{
		int displayedCount = 0;

		SingleItemInventory singleItemInventory;
		if ( null != (singleItemInventory = inventory as SingleItemInventory))
		{
			if ( singleItemInventory.totalItemCount > 0 )
			{
				for ( int i = 0 ; i < singleItemInventory.totalItemCount ; i++ )
				{
					DisplayObjectAtIndex(displayedCount, singleItemInventory.singleItemType);
					displayedCount++;

					if ( displayedCount >= displayCapacity )
					{
						return;
					}
				}
			}
		}
		else
		{
			SlotInventory slotInventory;
			if ( null != (slotInventory = inventory as SlotInventory) )
			{
				// A lone slot is shown once per item it holds, while with several slots each
				// filled slot is shown once whatever its count.
				if ( 1 == slotInventory.itemSlotList.itemSlots.Count )
				{
					ItemSlot onlySlot = slotInventory.itemSlotList.itemSlots[0];
					for ( int i = 0 ; i < onlySlot.itemCount; i++ )
					{
						DisplayObjectAtIndex(displayedCount, onlySlot.filledItemType);
						displayedCount++;

						if ( displayedCount >= displayCapacity )
						{
							return;
						}
					}
				}
				else
				{
					foreach ( ItemSlot itemSlot in slotInventory.itemSlotList.itemSlots )
					{
						if ( ItemType.None != itemSlot.filledItemType )
						{
							DisplayObjectAtIndex(displayedCount, itemSlot.filledItemType);
							displayedCount++;

							if ( displayedCount >= displayCapacity )
							{
								break;
							}
						}
					}
				}
			}
		}

		// Empty the remaining displays
		while ( displayedCount < displayCapacity )
		{
			DisplayObjectAtIndex(displayedCount, ItemType.None);
			displayedCount++;
		}
	}

	private void DisplayObjectAtIndex(int i, ItemType typeToDisplay)
	{
		PhysicalItemRender currentRender = displayedItems[i];
		// The old render is always returned to its pool first, even when the same type is shown
		// again.
		if ( null != displayedItems[i] )
		{
			currentRender.transform.SetParent(null);
			currentRender.ReturnToPool();
			displayedItems[i] = null;
		}

		if ( ItemType.None == typeToDisplay )
		{
			return;
		}

		PhysicalItemRender newRender = PrefabManager.PooledItemRender(typeToDisplay);
		newRender.transform.SetParent(transform);

		// For a capacity of 4 this lays the slots out in a 2x2 grid: index 1 gives x -0.15 and z
		// 0.2, and index 2 gives x 0.15 and z -0.2.
		float xOffset = ( i / 2 == 0 ? -0.15f : 0.15f);
		float zOffset = ( i % 2 == 0 ? -0.2f : 0.2f);
		if ( 1 == displayCapacity )
		{
			xOffset = 0.0f;
			zOffset = 0.0f;
		}

		displayedItems[i] = newRender;
		newRender.transform.localRotation = Quaternion.identity;
		newRender.transform.localPosition = new Vector3(xOffset, verticalOffset, zOffset);
		newRender.transform.localScale = Vector3.one;
	}
}
