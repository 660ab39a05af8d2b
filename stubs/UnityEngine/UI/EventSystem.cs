// Stand-in for the UI toolkit's EventSystem: current system, selection, and a pointer moved only by Click.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		// Enabled systems in the order they were enabled; the first one is current.
		private static readonly List<EventSystem> systems = new List<EventSystem>();

		[NonSerialized]
		private GameObject selected;
		[NonSerialized]
		private GameObject pointerOver;

		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
		}

		private void OnEnable()
		{
			systems.Add(this);
		}

		private void OnDisable()
		{
			systems.Remove(this);
		}

		// True while the pointer given through Click is over a live, active object.
		public bool IsPointerOverGameObject()
		{
			return pointerOver != null && pointerOver.activeInHierarchy;
		}

		// Deselects the old object and selects the new one, as the toolkit's select/deselect events do.
		public void SetSelectedGameObject(GameObject selection)
		{
			if (selection == selected)
			{
				return;
			}
			GameObject previous = selected;
			selected = selection;
			foreach (Selectable s in Handlers<Selectable>(previous))
			{
				s.OnDeselected();
			}
			foreach (Selectable s in Handlers<Selectable>(selection))
			{
				s.OnSelected();
			}
		}

		// Gives a left click on target through the current system: pointer enter, down, up and click,
		// each to the first object from target up through its parents that handles it.
		public static void Click(GameObject target)
		{
			EventSystem system = current;
			if (system == null || target == null)
			{
				return;
			}
			system.MovePointer(target);
			PointerEventData data = new PointerEventData(system);
			if (FirstHandler<Selectable>(target) != system.selected)
			{
				system.SetSelectedGameObject(null);
			}
			GameObject press = FirstHandler<IPointerDownHandler>(target);
			Send<IPointerDownHandler>(press, h => h.OnPointerDown(data));
			GameObject clickHandler = FirstHandler<IPointerClickHandler>(target);
			if (press == null)
			{
				press = clickHandler;
			}
			Send<IPointerUpHandler>(press, h => h.OnPointerUp(data));
			if (press != null && press == clickHandler)
			{
				Send<IPointerClickHandler>(clickHandler, h => h.OnPointerClick(data));
			}
		}

		private void MovePointer(GameObject target)
		{
			if (target == pointerOver)
			{
				return;
			}
			List<GameObject> left = Chain(pointerOver);
			List<GameObject> entered = Chain(target);
			pointerOver = target;
			PointerEventData data = new PointerEventData(this);
			foreach (GameObject go in left)
			{
				if (!entered.Contains(go))
				{
					Send<IPointerExitHandler>(go, h => h.OnPointerExit(data));
				}
			}
			foreach (GameObject go in entered)
			{
				if (!left.Contains(go))
				{
					Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
				}
			}
		}

		// The object and its parents, deepest first.
		private static List<GameObject> Chain(GameObject go)
		{
			List<GameObject> chain = new List<GameObject>();
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
			{
				chain.Add(t.gameObject);
			}
			return chain;
		}

		// The enabled components of an active object (not of its children) that implement T.
		private static List<T> Handlers<T>(GameObject go) where T : class
		{
			List<T> handlers = new List<T>();
			if (go == null || !go.activeInHierarchy)
			{
				return handlers;
			}
			foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true))
			{
				if (c is T handler && c.enabled && c.gameObject == go)
				{
					handlers.Add(handler);
				}
			}
			return handlers;
		}

		private static GameObject FirstHandler<T>(GameObject target) where T : class
		{
			foreach (GameObject go in Chain(target))
			{
				if (Handlers<T>(go).Count > 0)
				{
					return go;
				}
			}
			return null;
		}

		private static void Send<T>(GameObject go, Action<T> call) where T : class
		{
			foreach (T handler in Handlers<T>(go))
			{
				call(handler);
			}
		}
	}
}
