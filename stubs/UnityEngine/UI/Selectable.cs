// Stand-in for the UI toolkit's Selectable: interactable flag, and selection on pointer down.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour, IPointerDownHandler
	{
		public bool interactable { get; set; } = true;

		protected bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}

		protected bool AcceptsClick(PointerEventData eventData)
		{
			return eventData.button == PointerEventData.InputButton.Left && IsActive() && interactable;
		}

		void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
		{
			if (AcceptsClick(eventData) && EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		// Called by EventSystem.SetSelectedGameObject; only InputField reacts.
		internal virtual void OnSelected()
		{
		}

		internal virtual void OnDeselected()
		{
		}
	}
}
