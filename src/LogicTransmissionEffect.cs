/*
 * Draws a short colored line between two points. The line's width shrinks to zero over maxLifetime
 * seconds of menu time, and then the object destroys itself.
 */
using UnityEngine;

public class LogicTransmissionEffect : MonoBehaviour
{
    public static float maxLifetime = 0.25f;

    public LineRenderer lineRenderer;
    private float lifetime;

    private void Update()
    {
        lifetime += TimeManager.deltaMenuTime;

        // Fade out laser over time
        lineRenderer.widthMultiplier = (1f - lifetime / maxLifetime) * 0.5f;
        // With maxLifetime 0.25, the width is 0.5 at the start, 0.25 at 0.125 s and 0 at the end.
        if (lifetime > maxLifetime)
        {
            Destroy(gameObject);
        }
    }

    public void AnimateFrom(Vector3 start, Vector3 end, Color c)
    {
        lineRenderer.startColor = c;
        lineRenderer.endColor = c;
        lineRenderer.SetPosition(0, start + new Vector3(0, 0.5f, 0));
        lineRenderer.SetPosition(1, end + new Vector3(0, 0.4f, 0));
    }
}
