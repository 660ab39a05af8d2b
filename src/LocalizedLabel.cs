/*
 * Fills a Text component from a localization key each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedLabel : MonoBehaviour
{
   public string localizationKey;

   private Text linkedText;

   private void Awake()
   {
      if (null == linkedText)
      {
         linkedText = gameObject.GetComponent<Text>();
      }
   }

   /// <summary>
   /// Runs on every enable, so the label is refreshed whenever it is shown again.
   /// </summary>
   private void OnEnable()
   {
      if (null != linkedText)
      {
         linkedText.text = TextDisplay.Text(localizationKey);
      }
   }
}
