using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of the menu's buttons, icons and list items: turns the UI toolkit's pointer events into
/// click, hover and drag calls, and reports them to the delegates that its users attach.
/// </summary>
public class InteractiveMenuElement : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler,
	IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public delegate void InteractiveMenuDelegate(InteractiveMenuElement element);
	public delegate void InteractiveMenuStateDelegate(InteractiveMenuElement element, bool state);

	public InteractiveMenuDelegate onSelectedDelegate;
	public InteractiveMenuDelegate onHoverDelegate;
	public InteractiveMenuDelegate onHoverOutDelegate;

	/// <summary>
	/// Right button pressed (true) and released (false) over this element (UserInput reports them
	/// through OnSecondaryClickDown and OnSecondaryClickUp).
	/// </summary>
	public InteractiveMenuStateDelegate secondaryClickStateDelegate;

	/// <summary>
	/// Left button pressed (true) and released (false) over this element, for buttons that act
	/// while held (UserInput reports them through OnCursorPress and OnCursorRelease).
	/// </summary>
	public InteractiveMenuStateDelegate cursorPressStateDelegate;

	/// <summary>
	/// The element that a click on this one is handed to, e.g. the list item that holds this icon.
	/// Set by code only.
	/// </summary>
	[System.NonSerialized]
	public InteractiveMenuElement clickResponder;

	public HighlightAnimator highlightAnimator;

	/// <summary>
	/// Shown as the tooltip while the pointer is over the element.
	/// </summary>
	public string defaultHoverText;

	public bool isClickable = true;

	[System.NonSerialized]
	public bool isSelected;
	[System.NonSerialized]
	public bool isDisabled;
	[System.NonSerialized]
	public bool isHighlighted;

	protected virtual void Awake()
	{
		ApplyStateAnimation();
	}

	/// <summary>
	/// A hidden element never gets the pointer's exit, so its hover state is dropped here.
	/// </summary>
	protected virtual void OnDisable()
	{
		ResetHighlights();
		CustomCursor cursor = CustomCursor.Instance;
		if (null != cursor && cursor.highlightedMenuElement == this)
		{
			cursor.highlightedMenuElement = null;
		}
	}

	public virtual bool IsLoadedWithObject(object obj)
	{
		return false;
	}

	/// <summary>
	/// A disabled or unclickable element ignores clicks; otherwise the click goes to the click
	/// responder when there is one, else to onSelectedDelegate.
	/// </summary>
	public virtual void OnClick()
	{
		if (isDisabled || !isClickable)
		{
			return;
		}
		if (null != clickResponder)
		{
			clickResponder.OnClick();
			return;
		}
		onSelectedDelegate?.Invoke(this);
	}

	/// <summary>
	/// The hovered element becomes the cursor's highlighted menu element, which UserInput hands the
	/// mouse presses to.
	/// </summary>
	public virtual void OnHover()
	{
		CustomCursor.Instance.highlightedMenuElement = this;
		isHighlighted = true;
		ApplyStateAnimation();
		if (!string.IsNullOrEmpty(defaultHoverText))
		{
			Menu.Instance.ShowTooltip(defaultHoverText);
		}
		onHoverDelegate?.Invoke(this);
	}

	public virtual void OnHoverOut()
	{
		if (CustomCursor.Instance.highlightedMenuElement == this)
		{
			CustomCursor.Instance.highlightedMenuElement = null;
		}
		isHighlighted = false;
		ApplyStateAnimation();
		if (!string.IsNullOrEmpty(defaultHoverText))
		{
			Menu.Instance.HideTooltip();
		}
		onHoverOutDelegate?.Invoke(this);
	}

	/// <summary>
	/// Hovering a child element (an icon inside this item) keeps this element lit.
	/// </summary>
	public void OnHoveredChildElement(InteractiveMenuElement element)
	{
		isHighlighted = true;
		ApplyStateAnimation();
	}

	public virtual void SetSelectionState(bool nextState)
	{
		isSelected = nextState;
		ApplyStateAnimation();
	}

	public virtual void SetDisabledState(bool nextState)
	{
		isDisabled = nextState;
		ApplyStateAnimation();
	}

	/// <summary>
	/// Pushes the hover, selection and disabled state to the highlight animator. Elements that
	/// can't be clicked don't light up on hover.
	/// </summary>
	public void ApplyStateAnimation()
	{
		if (null == highlightAnimator)
		{
			return;
		}
		highlightAnimator.isHighlighted = isHighlighted && isClickable && !isDisabled;
		highlightAnimator.isSelected = isSelected;
		highlightAnimator.isDisabled = isDisabled;
		if (null != highlightAnimator.highlight)
		{
			highlightAnimator.UpdateFromProgress();
		}
	}

	/// <summary>
	/// Drops the hover state at once, with no fade.
	/// </summary>
	public void ResetHighlights()
	{
		isHighlighted = false;
		if (null != highlightAnimator)
		{
			highlightAnimator.highlightProgress = 0f;
		}
		ApplyStateAnimation();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			OnClick();
		}
	}

	public void OnCursorPress()
	{
		if (!isDisabled)
		{
			cursorPressStateDelegate?.Invoke(this, true);
		}
	}

	public void OnCursorRelease()
	{
		if (!isDisabled)
		{
			cursorPressStateDelegate?.Invoke(this, false);
		}
	}

	public void OnSecondaryClickDown()
	{
		if (!isDisabled)
		{
			secondaryClickStateDelegate?.Invoke(this, true);
		}
	}

	public void OnSecondaryClickUp()
	{
		if (!isDisabled)
		{
			secondaryClickStateDelegate?.Invoke(this, false);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		OnHover();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		OnHoverOut();
	}

	/// <summary>
	/// The cursor remembers the element being dragged, so a drop target can tell where the drag
	/// came from.
	/// </summary>
	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		CustomCursor.Instance.draggedMenuElement = this;
	}

	public virtual void OnDrag(PointerEventData eventData)
	{
	}

	public virtual void OnEndDrag(PointerEventData eventData)
	{
		if (CustomCursor.Instance.draggedMenuElement == this)
		{
			CustomCursor.Instance.draggedMenuElement = null;
		}
	}
}
