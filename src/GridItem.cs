using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A cell of the selection panel's status groups: an icon with a label.
/// </summary>
public class GridItem : InteractiveMenuElement
{
	public Image iconImage;
	public Text buttonText;

	/// <summary>
	/// Redraws the item from what it shows; items bound to a changing value override it.
	/// </summary>
	public virtual void Refresh()
	{
		ApplyStateAnimation();
	}
}
