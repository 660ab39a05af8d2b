/*
 * Holds references for a level progress display, but UpdateProgress only deactivates the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseLevelPanel : MonoBehaviour
{
	public Text baseLevelLabel;
	public Text itemLabel;
	public Text itemCount;
	public Slider progressSlider;
	public Image icon;
	public GameObject recipeAnchor;

	GameManager gm { get { return GameManager.Instance; } }

	public void UpdateProgress()
	{
		this.gameObject.SetActive(false);
	}
}
