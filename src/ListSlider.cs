/*
 * Slider list element that reports user changes through a delegate and can set its value without
 * reporting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ListSlider : InteractiveMenuElement
{
   public delegate void ListSliderDelegate(ListSlider slider);

   public Image image;
   public Slider slider;
   public Text mainLabel;
   public Text valueLabel;

   public object loadedObject;

   /// <summary>
   /// While set, OnSliderValueChanged skips the delegate, so values set from code are not reported
   /// back as user input.
   /// </summary>
   protected bool isAssigningSliderValue;

   public ListSliderDelegate onSliderValueChanged;

   public void OnSliderValueChanged()
   {
      if (!isAssigningSliderValue)
      {
         onSliderValueChanged?.Invoke(this);
      }
   }

   public override bool IsLoadedWithObject(object obj)
   {
      if (loadedObject == null) return false;

      return loadedObject.Equals(obj);
   }

   public void SetSliderWithoutNotify(float value)
   {
      isAssigningSliderValue = true;
      slider.value = value;
      isAssigningSliderValue = false;
   }
}
