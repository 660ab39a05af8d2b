/*
 * Holds the Image that EntityHighlightPanel.AddIcon fills with an item sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityHighlightIcon : MonoBehaviour {

	public Image icon;

}
