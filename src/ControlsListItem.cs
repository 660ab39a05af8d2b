/*
 * List button with a key label and background for showing an action's binding.
 */
using UnityEngine.UI;

public class ControlsListItem : ListButton
{
    public Text keyLabel;
    public Image keyBackground;
}
