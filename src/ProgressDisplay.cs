/*
 * Shows a ProgressValueCounter as a label, a "current/max" counter and a slider that eases toward
 * the counter's progress. LoadProgress binds the counter, fills the text, snaps the slider and
 * subscribes UpdateDisplay to the counter's change delegate. Update then moves the slider a step
 * closer each frame, and OnDisable removes the subscription from the counter loaded last.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressDisplay : MonoBehaviour
{
    public Text itemLabel;
    public Text counterLabel;
    public Slider progressSlider;
    public Image itemImage;

    private float displayedProgress;
    private float targetProgress;
    private ProgressValueCounter displayedProgressValue;

    private void Update()
    {
        // Mathf.Lerp clamps its factor to 1, so at 0.01 s per frame the slider closes 20% of the
        // gap, and at 0.05 s or more it jumps straight to the target.
        displayedProgress = Mathf.Lerp(displayedProgress, targetProgress, TimeManager.deltaMenuTime * 20f);
        // Without this snap the lerp would approach the target without ever quite reaching it.
        if(Mathf.Abs(displayedProgress - targetProgress) < 0.01f)
        {
            displayedProgress = targetProgress;
        }
        progressSlider.value = displayedProgress;
    }

    public void OnOmniExpChanged()
    {
        UpdateDisplay();
    }

    public void LoadProgress(ProgressValueCounter progressValueToLoad, string localizationKey, Sprite imageSprite)
    {
        itemLabel.text = TextDisplay.GetLabel(localizationKey);
        displayedProgressValue = progressValueToLoad;
        UpdateDisplay();
        // The slider is snapped so a newly loaded counter does not animate from the previous
        // counter's value.
        displayedProgress = targetProgress;
        progressSlider.value = displayedProgress;

        // A subscription is added on every LoadProgress call, and UpdateDisplay then keeps the
        // text and target current whenever the counter changes.
        progressValueToLoad.onChangedDelegate += UpdateDisplay;

        itemImage.sprite = imageSprite;
    }

    public void UpdateDisplay()
    {
        if(displayedProgressValue != null)
        {
            counterLabel.text = string.Format("{0}/{1}", displayedProgressValue.currentValue, displayedProgressValue.maxValue);
            targetProgress = displayedProgressValue.GetProgress();
        }
    }

    void OnDisable()
    {
        if (displayedProgressValue != null)
        {
            displayedProgressValue.onChangedDelegate -= UpdateDisplay;
        }
    }
}
