// Stand-in for the UI toolkit's Slider: value kept within min/max (rounded for whole numbers), onValueChanged on change.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[System.Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		private float min = 0f;
		private float max = 1f;
		private bool whole;
		private float current;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		// Changing the range or rounding re-fits the value, raising onValueChanged if that moves it.
		public float minValue
		{
			get { return min; }
			set
			{
				min = value;
				Set(current);
			}
		}

		public float maxValue
		{
			get { return max; }
			set
			{
				max = value;
				Set(current);
			}
		}

		public bool wholeNumbers
		{
			get { return whole; }
			set
			{
				whole = value;
				Set(current);
			}
		}

		public float value
		{
			get { return current; }
			set { Set(value); }
		}

		private void Set(float input)
		{
			float fitted = input < min ? min : (input > max ? max : input);
			if (whole)
			{
				fitted = (float)System.Math.Round(fitted);
			}
			if (fitted == current)
			{
				return;
			}
			current = fitted;
			onValueChanged.Invoke(current);
		}
	}
}
