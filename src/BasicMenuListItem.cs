using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// List entry that stores which MenuFunction it triggers when selected.
/// </summary>
public class BasicMenuListItem : ListItem
{
	public MenuFunction linkedFunction;
}
