/*
 * Component exposing the Text used as a menu header's label.
 */
using UnityEngine;
using UnityEngine.UI;

public class BasicHeader : MonoBehaviour
{
	public Text headerLabel;
}
