/*
 * Passes pointer enter and exit on this UI object to onHoverDelegate as true and false. The events
 * are dropped when no delegate is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HoverListener : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
	public delegate void OnHoverDelegate (bool hoverState);

	public OnHoverDelegate onHoverDelegate;

	public void OnPointerEnter (PointerEventData eventData)
		{
		if (onHoverDelegate != null)
			onHoverDelegate (true);
		}

    public void OnPointerExit(PointerEventData eventData)
		{
		if (onHoverDelegate != null)
			onHoverDelegate (false);
		}
	}
