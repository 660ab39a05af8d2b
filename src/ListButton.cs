/*
 * List button with an icon, a label and an attached object. It can show an alert badge and split
 * its row width between two labels.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ListButton : InteractiveMenuElement
{
    public Image iconImage;
    public Text buttonText;
    public ButtonAlert buttonAlert;

    public object loadedObject;

    /// <summary>
    /// The badge is created on demand and destroyed when disabled, so repeated calls with the same
    /// state do nothing.
    /// </summary>
    public virtual void SetAlertState(bool enable)
    {
        if (enable)
        {
            if (null == buttonAlert)
            {
                GameObject alert = Instantiate(Menu.Instance.buttonAlertPrefab, transform);
                buttonAlert = alert.GetComponent<ButtonAlert>();
            }
        }
        else
        {
            if (null != buttonAlert)
            {
                Destroy(buttonAlert.gameObject);
                buttonAlert = null;
            }
        }
    }

    public override bool IsLoadedWithObject(object obj)
    {
        // A button with nothing loaded never matches. Otherwise the match uses the loaded object's
        // Equals.
        if (loadedObject == null) return false;

        return loadedObject.Equals(obj);
    }
    public virtual void ReloadDisplay()
    {
    }

    /// <summary>
    /// Splits the row in proportion to text lengths, clamped to 20–80%. For example, 30 and 10
    /// characters give 0.75, and 5 and 45 give 0.1, raised to 0.2.
    /// </summary>
    public void RebalanceLabels(Text rightHandLabel)
    {
        int secondLength = buttonText.text.Length;
        int firstLength = rightHandLabel.text.Length;

        float splitPosition = ((float)secondLength / (float)(firstLength + secondLength));
        splitPosition = Mathf.Clamp(splitPosition, 0.2f, 0.8f);

        RectTransform buttonTextRT = buttonText.GetComponent<RectTransform>();
        RectTransform otherTextRT = rightHandLabel.GetComponent<RectTransform>();

        buttonTextRT.anchorMax = new Vector2(splitPosition, buttonTextRT.anchorMax.y);
        otherTextRT.anchorMin = new Vector2(splitPosition, otherTextRT.anchorMin.y);
    }
}
