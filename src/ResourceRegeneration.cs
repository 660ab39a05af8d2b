/*
 * Adds one unit of the linked source's item to its inventory each time game-time progress reaches
 * 1, at a rate set by LinkSource, which must run first. When the inventory has no room, the
 * component disables itself, and the inventory's change callback turns it back on once space frees
 * up.
 */
using UnityEngine;

public class ResourceRegeneration : MonoBehaviour
{
    private ItemType itemToRegen = ItemType.None;
    private ItemSource linkedItemSource;
    public float regenRate;
    public float regenProgress = 0; // Scaled between 0 and 1.

    void Update()
    {
        if (TimeManager.isPaused || null == linkedItemSource || ItemType.None == itemToRegen)
            return;

        regenProgress += TimeManager.deltaGameTime * regenRate;

        if (regenProgress >= 1f)
        {
            // If there is no room, progress stays at or above 1, so the item is added on the first
            // frame after the component is re-enabled.
            if (linkedItemSource.inventory.HasSpaceForSingleItem(itemToRegen, SlotFilter.ExcludeOutput))
            {
                linkedItemSource.inventory.AddItem(itemToRegen, 1, SlotFilter.ExcludeOutput);
                regenProgress -= 1f;
                linkedItemSource.OnInventoryChanged(InventoryChangeMode.Add);
            }
            else
            {
                this.enabled = false;
            }
        }
    }

    // Call before activating.
    public void LinkSource(ItemSource sourceToLink, float secondsPerResource)
    {
        if (null == sourceToLink || secondsPerResource <= 0)
        {
            Debug.LogWarning("Unable to link source to regen script");
            return;
        }

        linkedItemSource = sourceToLink;
        itemToRegen = sourceToLink.item;
        // For example, 4 seconds per resource gives a rate of 0.25, which reaches 1 after 4 game
        // seconds.
        regenRate = 1f / secondsPerResource;

        linkedItemSource.inventory.onChangedDelegate += OnLinkedInventoryChanged;
    }

    // Whenever our linked inventory changes, see if we need to reactivate.
    public void OnLinkedInventoryChanged(Inventory inv)
    {
        if (!this.enabled && linkedItemSource.inventory.HasSpaceForSingleItem(itemToRegen, SlotFilter.ExcludeOutput))
        {
            this.enabled = true;
        }
    }
}
