using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Category row of the preferences menu: one preference key, with its current value in a second
/// label.
/// </summary>
public class PreferenceCategoryItem : ListButton
{
	public string preferenceKey;
	public Text preferenceValueLabel;
}
