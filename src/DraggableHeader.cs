using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using InControl;

/// <summary>
/// This element serves as a header that can be used to drag around a target panel.  
/// If the target panel has a MenuPanel component, then this will also act as a header for that panel and manipulate it accordingly.
/// </summary>
public class DraggableHeader : InteractiveMenuElement
{
    /// <summary>
    /// The menu panel to drag around
    /// </summary>
    public RectTransform targetPanel;

    /// <summary>
    /// This panel, which is the target panel with the MenuPanel component if it exists
    /// </summary>
    private MenuPanel parentPanel;

    /// <summary>
    /// The start position of the mouse when dragging has begun
    /// </summary>
    private Vector3 dragStart;

    /// <summary>
    /// The initial position of the panel when dragging has begun
    /// </summary>
    private Vector3 initialPosition;

    /// <summary>
    /// The initial difference between the mouse position and the target panel position
    /// </summary>
    private Vector3 initialDiff = Vector3.zero;

    /// <summary>
    /// The text that shows the name of the panel
    /// </summary>
    public Text headerText;

    /// <summary>
    /// The pin button which allows the parent panel to stay open during other menu actions
    /// </summary>
    public InteractiveMenuElement pinButton;

    /// <summary>
    /// The close button
    /// </summary>
    public InteractiveMenuElement closeButton;

    /// <summary>
    /// On awake, check for required components and begin listening for buttons
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Without a target panel the buttons are never wired and dragging would fail, so this is
        // logged as an error.
        if (null == targetPanel)
        {
            Debug.LogError("No target panel found");
            return;
        }
        parentPanel = targetPanel.gameObject.GetComponent<MenuPanel>();
        // Pin and close only work when the target carries a MenuPanel; a bare RectTransform can
        // still be dragged.
        if (null != parentPanel)
        {
            if (null != closeButton)
            {
                closeButton.onSelectedDelegate += OnClosePressed;
            }
            if (null != pinButton)
            {
                pinButton.onSelectedDelegate += OnPinPressed;
                // The pin button is only shown for panels classified as modal exclusive
                // dismissable; other panels keep it hidden.
                pinButton.gameObject.SetActive((parentPanel.IsModal() == MenuClassification.ModalExclusiveDismissable));
            }
        }
    }

    /// <summary>
    /// Update the display whenever the panel is enabled.  Generally gets called immediately after Awake.
    /// </summary>
    public void OnEnable()
    {
        UpdateDisplay();
    }

    /// <summary>
    /// Togglle the pinned state of the target panel
    /// </summary>
    /// <param name="sender">Not used</param>
    void OnPinPressed(InteractiveMenuElement sender)
    {
        if (null != parentPanel)
        {
            // Pinning only flips the flag; the display is then refreshed so the pin button's
            // selection state matches it.
            parentPanel.isPinned = !parentPanel.isPinned;
            UpdateDisplay();
        }
    }

    /// <summary>
    /// Make sure the display is synchronized with the actual menu panel state
    /// </summary>
    private void UpdateDisplay()
    {
        if (null != parentPanel)
        {
            // The header text is left untouched when the panel has no localization key, keeping
            // whatever the prefab shows.
            if ((null != headerText) && (!string.IsNullOrEmpty(parentPanel.headerLocalizationKey)))
            {
                headerText.text = TextDisplay.Text(parentPanel.headerLocalizationKey);
            }
            if (null != pinButton)
            {
                pinButton.SetSelectionState(parentPanel.isPinned);
            }
        }
    }

    /// <summary>
    /// Press event for the close button
    /// </summary>
    /// <param name="sender">IMPORTANT: this is the event that handles hiding the panel.  This simply affects the target panel.</param>
    void OnClosePressed(InteractiveMenuElement sender)
    {
        if (null != parentPanel)
        {
            // Hiding goes through the MenuPanel so its own hide logic runs, rather than just
            // deactivating the object.
            parentPanel.Hide();
        }
    }

    /// <summary>
    /// Indicate that dragging has begun and record the start of the drag
    /// </summary>
    /// <param name="eventData">Not used</param>
    public override void OnBeginDrag(PointerEventData eventData)
    {
        dragStart = Input.mousePosition;
        initialPosition = targetPanel.position;
        // Recorded for reference; the drag itself uses the mouse offset from dragStart, not this
        // difference.
        initialDiff = dragStart - initialPosition;
    }

    /// <summary>
    /// Offset the panel position based on the offset of the mouse pointer from its drag start location.
    /// </summary>
    /// <param name="eventData">Not used</param>
    public override void OnDrag(PointerEventData eventData)
    {
        // Moving by the mouse delta keeps the grab point fixed, e.g. grabbing at (100,50) and
        // moving to (130,40) shifts the panel by (30,-10).
        Vector3 currentDiff = Input.mousePosition - dragStart;
        targetPanel.position = initialPosition + currentDiff;
    }

    /// <summary>
    /// Indicate that dragging has ended.
    /// </summary>
    /// <param name="eventData">Not used</param>
    public override void OnEndDrag(PointerEventData eventData)
    {
    }
}
