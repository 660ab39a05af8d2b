/*
 * Holds the text label and layout element of a spacer list row.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpacerLabel : ListItem
{
    public Text textLabel;
    public LayoutElement layoutElement;
}
