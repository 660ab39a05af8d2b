/*
 * Holds the Image whose sprite CursorDisplay swaps for each shown icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorIcon : MonoBehaviour
{
    // Inspector Variables
    public Image iconImage;
}
