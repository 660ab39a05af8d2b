using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slider bound to a volume preference, stored as 0 to 100 (see Preferences.Apply).
/// </summary>
public class BasicSlider : MonoBehaviour
{
	public Slider slider;

	string preferenceKey;

	/// <summary>
	/// Shows the stored value (100 when none is stored yet), then stores and applies each value the
	/// slider moves to.
	/// </summary>
	public void LinkPreference(string key)
	{
		preferenceKey = key;
		slider.minValue = 0f;
		slider.maxValue = 100f;
		slider.value = PlayerPrefs.GetFloat(key, 100f);
		slider.onValueChanged.AddListener(OnSliderValueChanged);
	}

	void OnSliderValueChanged(float value)
	{
		PlayerPrefs.SetFloat(preferenceKey, value);
		Preferences.Apply(preferenceKey);
	}
}
