/*
 * Drives the in-game cursor overlay: the object follows the mouse every frame, and a pool of four
 * CursorIcon instances made on Awake shows what the cursor would do. UpdateCursorIcons reads
 * CustomCursor state and walks its cases in priority order; the first match sets the icons and
 * returns. Every icon method indexes slots 0 to 3, so all of them rely on Awake having filled the
 * pool first. The tooltip sits to the right of the cursor when the cursor's anchored x is negative
 * and to the left otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CursorDisplay : MonoBehaviour 
{
    // --- Inspector Vars --- //
    public GameObject iconPrefab;

    // Content display
    public GridLayoutGroup layoutGroupParent;
    public Texture2D cursorDefault; 

    // --- Public Vars --- //
    public List<CursorIcon> icons;
    public RectTransform cursorRectTransform;
    public RectTransform tooltipAnchor;
    public Text tooltipText;

    // --- Accessors --- //
    CustomCursor c { get => CustomCursor.Instance; }   // Shortcut

    // --- Content Display Methods --- //
    void Awake()
    {
        // Initialize empty icons
        icons = new List<CursorIcon>();
        // Icons are created hidden, and this count must match the fixed 4 used by the icon methods
        // below.
        for (int i = 0; i < 4; i++)
        {
            GameObject go = Instantiate(iconPrefab, layoutGroupParent.transform);
            CursorIcon icon = go.GetComponent<CursorIcon>();
            icons.Add(icon);
            go.SetActive(false);
        }
        tooltipAnchor.gameObject.SetActive(false);

        // Default cursor
        Cursor.SetCursor(cursorDefault, Vector2.zero, CursorMode.Auto);
    }

    private void Update()
    {
        transform.position = Input.mousePosition;
        if (tooltipAnchor.gameObject.activeInHierarchy)
        {
            // With a negative x the tooltip pivots on its left edge with a +5 offset, so it
            // extends rightward; otherwise it pivots on its right edge with -5 and extends
            // leftward.
            if (cursorRectTransform.anchoredPosition.x < 0)
            {
                tooltipAnchor.pivot = new Vector2(0, 0.5f);
                tooltipAnchor.anchoredPosition = new Vector2(5, 0);
            }
            else
            {
                tooltipAnchor.pivot = new Vector2(1, 0.5f);
                tooltipAnchor.anchoredPosition = new Vector2(-5, 0);
            }
        }
    }

    public void UpdateCursorIcons()
    {
        // Safety
        if (GameManager.Instance.gameState != GameState.InGame) return;

        // default size
        layoutGroupParent.cellSize = new Vector2(32, 32);

        // Dragged item
        if (c.draggedItem.IsAssigned())
        {
            ShowSingleIcon(c.draggedItem.GetSprite());
            layoutGroupParent.cellSize = new Vector2(64, 64);
            return;
        }

        // Trigger targeting
        if (c.TargetingAction().invalidReason == InvalidReason.RequiresTriggerTarget)
        {
            // Checked before the general invalid case, because RequiresTriggerTarget is not None
            // and would otherwise show the invalid icon.
            ClearIcons();
            return;
        }

        // Over menus
        if (c.isOverMenus)
        {
            ClearIcons();
            return;
        }

        // Invalid action
        if (c.TargetingAction().invalidReason != InvalidReason.None && c.TargetingAction().invalidReason != InvalidReason.Ignore)
        {
            // Ignore counts as valid here, so the remaining cases decide the icon.
            ShowSingleIcon(IconManager.Instance.invalidAction);
            return;
        }


        // Item transfer
        if (c.targetDragDirection != default)   // If dragging => show preview icons
        {
            // Exactly one type shows that item's sprite; zero or several types show the generic
            // move icon.
            if (c.transferItemTypes.Count == 1)
            {
                ItemType itemType = c.transferItemTypes.ItemAtIndex(0);
                ShowSingleIcon(IconManager.SpriteForItem(itemType));
            }
            else
            {
                ShowSingleIcon(IconManager.Instance.move);
            }
            return;
        }

        // SelectionResult action icons
        if (c.displayedPreviewType == PreviewType.RemoveLogicLink || c.displayedPreviewType == PreviewType.RemoveSensorOffset)
        {
            // The icon appears only when a selection result exists; otherwise the cursor shows
            // nothing.
            if (c.displayedSelectionResult != SelectionResult.None)
                ShowSingleIcon(IconManager.Instance.mathOperatorSubtract);
            else
                ClearIcons();
            return;
        }
        if (c.displayedPreviewType == PreviewType.AddLogicLink || c.displayedPreviewType == PreviewType.SelectSensorOffset)
        {
            if (c.displayedSelectionResult != SelectionResult.None)
                ShowSingleIcon(IconManager.Instance.mathOperatorAdd);
            else
                ClearIcons();
            return;
        }

        // Move action icon
        if (c.displayedPreviewType == PreviewType.Move)
        {
            ShowSingleIcon(IconManager.Instance.move);
            return;
        }

        // Harvest action icon
        if (c.displayedPreviewType == PreviewType.Harvest)
        {
            ShowHarvestIcon();
            return;
        }

        // Move cursor shows moost accurate icon (only when acted upon something that requires target)
        if (c.cursorTool == CursorTool.Move) 
        {
            ShowSingleIcon(IconManager.Instance.actionMove);
            return;
        }

        // Show the transferred item types
        {
            // Fallback shows one icon per transferred type, up to four. With two types, slots 0
            // and 1 get sprites and slots 2 and 3 are hidden; a fifth type is never shown.
            for (int i = 0; i < 4; i++)
            {
                CursorIcon icon = icons[i];
                if (c.transferItemTypes.Count <= i)
                {
                    icon.gameObject.SetActive(false);
                    continue;
                }
                
                icon.gameObject.SetActive(true);
                
                // the sprite
                ItemType itemType = c.transferItemTypes.ItemAtIndex(i);
                icon.iconImage.sprite = IconManager.SpriteForItem(itemType);
            }
        }
    }

    void ShowHarvestIcon()
    {
        // Null or empty types clear the icons, which guards the index-0 read below.
        if (c.transferItemTypes == null || c.transferItemTypes.Count == 0)
        {
            ClearIcons();
            return;
        }

        // Invalid harvest
        if (c.primaryAction.invalidReason == InvalidReason.AgentCanNotHarvest)
        {
            // Uses primaryAction here, unlike the TargetingAction checks in UpdateCursorIcons.
            ShowSingleIcon(IconManager.Instance.invalidAction);
            return;
        }

        // Only the first transferred type chooses the icon.
        ItemType itemType = c.transferItemTypes.ItemAtIndex(0);

        // Chopping wood
        if (itemType == ItemType.Wood)
        {
            ShowSingleIcon(IconManager.Instance.woodAxe);
            return;
        }

        // Harvesting plant
        if (Item.MatchesFilterCache(itemType, ItemType.FilterPlantable))
        {
            // Plantable items share the axe icon with wood.
            ShowSingleIcon(IconManager.Instance.woodAxe);
            return;
        }

        // Collecting water
        if (itemType == ItemType.Water)
        {
            ShowSingleIcon(IconManager.SpriteForItem(itemType));
            return;
        }

        // Only mining ore remains
        ShowSingleIcon(IconManager.Instance.pickaxe);
    }

    // Hide all icons, but show the first one
    void ShowSingleIcon(Sprite s)
    {
        // Slot 0 gets the sprite and slots 1 to 3 are hidden, which clears any earlier multi-icon
        // display.
        for (int i = 0; i < 4; i++)
        {
            if (i == 0)
            {
                icons[i].gameObject.SetActive(true);
                icons[i].iconImage.sprite = s;
            }
            else
            {
                icons[i].gameObject.SetActive(false);
            }
        }
    }

    // Deactivate icons
    void ClearIcons()
    {
        // Hides all four slots without changing their sprites or the cell size.
        for (int i = 0; i < 4; i++)
        {
            icons[i].gameObject.SetActive(false);
        }
    }

}
