/*
 * List button with an extra text label for a key binding's name.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContextMenuItem : ListButton
{
    public Text inputKeyLabel;
}
