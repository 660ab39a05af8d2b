/*
 * Empty ListItem subtype; ItemPickerPanel casts its list items to it, so its prefab must carry
 * this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemPickerListItem : ListItem
{
}
