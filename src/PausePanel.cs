/*
 * Menu panel holding only a text label for the pause display.
 */
using UnityEngine;
using UnityEngine.UI;

public class PausePanel : MenuPanel
{
	public Text pauseText;
}
