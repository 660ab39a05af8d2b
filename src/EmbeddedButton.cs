/*
 * A list button that keeps a reference to another list button embedded within it.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmbeddedButton : ListButton {

	public ListButton embeddedButtonElement;

}
