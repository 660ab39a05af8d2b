/*
 * Menu element holding an icon image, a text label and an untyped loaded object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DynamicItemIcon : InteractiveMenuElement
{
    public Image iconImage;
    public Text text;
    public object loadedObject;
}
