/*
 * Raises onRightDown and onRightUp when the right mouse button is pressed or released, checked
 * every frame in Update. This happens wherever the pointer is, since the enter and exit handlers
 * do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[AddComponentMenu("Event/RightButtonEvent")]
public class RightButtonEvent : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	[Serializable]
	public class RightButton : UnityEvent
	{
	}

	public RightButton onRightDown;

	public RightButton onRightUp;

	private void Start()
	{
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(1))
		{
			onRightDown.Invoke();
		}
		if (Input.GetMouseButtonUp(1))
		{
			onRightUp.Invoke();
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
	}

	public void OnPointerExit(PointerEventData eventData)
	{
	}
}
