/*
 * Adds a second slider that shares the base class's suppression flag and reports through its own
 * delegate.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ListSliderResourceConfig : ListSlider
{
    public Slider secondarySlider;
    public Text secondaryLabel;

    public ListSliderDelegate onSecondarySliderValueChanged;

    public void SetSecondarySliderWithoutNotify(float value)
    {
       // Uses the same flag as the primary slider, so both suppress their callbacks during either
       // assignment.
       isAssigningSliderValue = true;
       secondarySlider.value = value;
       isAssigningSliderValue = false;
    }

    public void OnSecondarySliderValueChanged()
    {
       if (!isAssigningSliderValue)
       {
          onSecondarySliderValueChanged?.Invoke(this);
       }
    }
}
