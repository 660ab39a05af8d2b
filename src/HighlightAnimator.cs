/*
 * Fades a UI image between a hidden and a highlighted colour as isHighlighted changes, with flat
 * overrides for the disabled and selected states. Update advances highlightProgress each frame and
 * UpdateFromProgress turns it into a colour, so changes to the other flags show on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class HighlightAnimator : MonoBehaviour
{
	public Image highlight;
	public float highlightProgress = 0f;
	public bool isHighlighted = false;
	public bool isSelected = false;
	public bool isDisabled = false;
	public Color selectedColor = new Color(0.2275f, 0.6627f, 0.8078f, 1);
	public Color highlightedColor = new Color(0.5216f, 0.8824f, 1f, 1);
    // a low-alpha version of the highlight color, for fading in/out
    public Color hideColor = new Color(0.5216f, 0.8824f, 1f, 0);

    void Update()
    {
		if (isHighlighted)
			{
			if (highlightProgress < 1)
				{
				// At rate 200 the fade-in finishes within 0.005 units of menu time, so it is
				// effectively instant. The fade-out at rate 8 takes 0.125 units.
				highlightProgress = Mathf.Clamp01(highlightProgress + TimeManager.deltaMenuTime * 200f);
				UpdateFromProgress();
				}
			}
		else
			{
            if (highlightProgress > 0)
			    {
			    highlightProgress = Mathf.Clamp01(highlightProgress - TimeManager.deltaMenuTime * 8f);
				}
			}
		UpdateFromProgress();
    }

	private bool hasReadColor = false;

	public void UpdateFromProgress()
		{
		if (isDisabled)
			{
			highlight.color = new Color(0.35f, 0.35f, 0.35f, 0.5f);
			return;
			}
		if (isSelected)
			{
			highlight.color = selectedColor;
            return;
			}
		highlight.color = Color.Lerp(hideColor, highlightedColor, highlightProgress);
		}
}
