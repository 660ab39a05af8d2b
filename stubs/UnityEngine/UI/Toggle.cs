// Stand-in for the UI toolkit's Toggle: isOn raises onValueChanged when it changes; a left click flips it.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		private bool on;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value)
				{
					return;
				}
				on = value;
				onValueChanged.Invoke(on);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (AcceptsClick(eventData))
			{
				isOn = !isOn;
			}
		}
	}
}
