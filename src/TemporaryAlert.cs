/*
 * World-space alert that pops up, fades and rises over a fixed life of 2.25 seconds, then returns
 * itself to the menu's alert pool; whether it shows follows the currency gain alerts preference.
 */
using UnityEngine;
using UnityEngine.UI;

public class TemporaryAlert : WorldspaceAlert
{
    public Color greyColor = new Color(0.55f, 0.55f, 0.55f, 0.40f);
    public Text text;
    public Image backgroundImage;
    public Image iconImage;
    public float animationTimer;
    public const float lifetime = 2.25f;
    public bool isHidden = false;

    public override void UpdateDisplay()
    {
        animationTimer += TimeManager.deltaMenuTime;
        if(isHidden)
        {
            alpha = 0f;
        }
        else
        {
            // Fades in over the first 0.25 s, stays fully visible until 1.5 s and fades out by the
            // end of its lifetime: at 1.875 s alpha is 0.5.
            if (animationTimer < 0.25f)
            {
                alpha = animationTimer / 0.25f;
            }
            else
            {
                alpha = Mathf.InverseLerp(TemporaryAlert.lifetime, 1.5f, animationTimer);
            }
        }
        if (animationTimer < 0.40f)
        {
            backgroundImage.color = Color.Lerp(Color.white, greyColor, animationTimer / 0.40f);
        }
        else
        {
            backgroundImage.color = greyColor;
        }
        // The offset rises from 1 to 2.5 units on a sine ease during the first second and then
        // holds; at 0.5 s it is about 2.06.
        followOffset = new Vector3(0f, 1f + Mathf.Sin( Mathf.InverseLerp(0,1,animationTimer) * Mathf.PI * 0.5f) * 1.5f, 0f); 
        base.UpdateDisplay();
        if(animationTimer >= lifetime)
        {
            followTransform = null;
            Menu.Instance.temporaryAlertPool.TryReturnToPool(this);
        }
      
    }
    public void Revert()
    {
        animationTimer = 0f;
        isHidden = !Preferences.ShouldShowCurrencyGainAlerts;
    }
    public override void UpdateVisibility()
    {
        isHidden = !Preferences.ShouldShowCurrencyGainAlerts;
        UpdateDisplay();
    }
}
