/*
 * UI marker pinned to a world position. Every frame UpdateDisplay takes followTransform's position
 * when one is set, scales the marker by its projected size capped at worldSizeMax, moves it to the
 * projected screen point, fades it during the overhead camera transition, and hides it when the
 * projection's z is not positive. UpdateVisibility is an empty hook that Awake calls once.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldspaceAlert : InteractiveMenuElement
{
    public RectTransform rectTransform;
    public Transform followTransform;
    public CanvasGroup canvasGroup;

    public float worldSize;
    public float worldSizeMax;
    public Vector3 followOffset;
    public float alpha;

    protected bool isOnScreen;

    public Vector3 worldPosition;
    public Vector2 debugScreenPos;

    protected override void Awake()
    {
        base.Awake();
        alpha = 1f;
        worldSize = 1.5f;
        worldSizeMax = 200f;

        UpdateVisibility();
    }

    protected void Update()
    {
        UpdateDisplay();
    }

    public virtual void UpdateDisplay()
    {
        // For example, alpha 1 with a transition of 0.25 gives 0.75, and a full transition gives
        // 0.
        canvasGroup.alpha = alpha * ( 1 - Menu.Instance.overheadCameraTransition );

        if ( null != followTransform )
        {
            // Without followTransform, worldPosition keeps whatever value was last assigned.
            worldPosition = followTransform.position;
        }

        float screenSize = Menu.GetScreenSize( worldPosition, worldSize );
        screenSize = Mathf.Min( screenSize, worldSizeMax );
        // For example, a projected size of 300 is capped to 200, and 200 × 0.04 gives a scale of
        // 8.
        screenSize *= 0.04f;

        rectTransform.localScale = new Vector3( screenSize, screenSize, 1 );

        Vector3 screenPos = Menu.GetScreenPosition( worldPosition + followOffset );
        debugScreenPos = screenPos;
        rectTransform.anchoredPosition = new Vector2( screenPos.x, screenPos.y );

        // Only z is tested, so a point in front of the camera but past the screen edge keeps its
        // alpha; a non-positive z sets alpha to 0, overriding the fade above.
        isOnScreen = screenPos.z > 0;
        if ( !isOnScreen )
        {
            canvasGroup.alpha = 0f;
        }
    }

    public virtual void UpdateVisibility()
    {
    }
}
