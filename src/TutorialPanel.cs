/*
 * Side panel that shows one tutorial step at a time. TryDisplay either slides a step in or queues
 * the next step and slides the current one out. When the slide-out ends, Update clears the step
 * and opens the queued one or hides the panel. slideInAnimationTimer (0..1) drives the horizontal
 * position, and the flash and completion timers run while positive. Once a step is ready to
 * advance, the header, checkmark and glow pulse and the confirm button is enabled, whose press
 * hands control back to TutorialManager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TutorialPanel : MenuPanel
{
    /// <summary>
    /// Durations in seconds.
    /// </summary>
    public static float checkmarkFadeInDuration = 0.3f;
    public static float checkmarkBounceDuration = 0.75f;
    public static float completionAnimationDuration = 1.5f;
    public static float completionConfirmTimer = 1.5f;
    public static float flashDuration = 0.75F;
    public static float flashRate = 10;
    static Color headerNormal = Utility.Color256(184, 231, 255, 90);
    static Color headerFlash = new Color(0, 1, 0.75f, 0.75f);
    public static Color flashColor = new Color(0.7f, 0.8f, 1.0f, 1);
    public RectTransform rootTransform;
    public Text headerText;
    public Text instructionText;

    public Image headerImage;
    public Image checkmark;
    public bool isReadyToAdvance;

    public RectTransform checkmarkTransform;

    public InteractiveMenuElement confirmButton;

    public Image confirmExtraGlow;
    float advanceGlowAnimation;
    float advanceGlowValue;
    
    /// <summary>
    /// For the flash and completion timers, 0 means idle and a positive value means running until
    /// the matching duration, when they reset to 0.
    /// </summary>
    public float flashAnimationTimer;
    public float slideInAnimationTimer;
    public float completedAnimationTimer;
    public bool targetDisplayState;

    TutorialState currentState;
    /// <summary>
    /// Step to open once the current one has finished sliding out; None means hide instead.
    /// </summary>
    TutorialState queuedState;

    TutorialManager tm { get { return TutorialManager.Instance; } }

    void Awake()
    {
        confirmButton.onSelectedDelegate += OnAdvancePressed;
    }

    void Update()
    {
        if (flashAnimationTimer > 0)
        {
            flashAnimationTimer += TimeManager.deltaMenuTime;
            if (flashAnimationTimer >= flashDuration)
            {
                flashAnimationTimer = 0;
            }
        }

        if (completedAnimationTimer > 0)
        {
            completedAnimationTimer += TimeManager.deltaMenuTime;
            if (completedAnimationTimer >= completionAnimationDuration)
            {
                completedAnimationTimer = 0;
            }
        }

        if (targetDisplayState && slideInAnimationTimer < 1)
        {
            TimeManager.UpdateWithRealTimeRateClamp01(2, ref slideInAnimationTimer);
            // when increasing slide-in timer, start flashing once open
            if (slideInAnimationTimer >= 1)
            {
                // A small positive start value, because the check above only advances timers that
                // are already above 0.
                flashAnimationTimer = 0.01f;
            }
        }
        else if (!targetDisplayState && slideInAnimationTimer > 0)
        {
            TimeManager.UpdateWithRealTimeRateClamp01(-2, ref slideInAnimationTimer);
            if (slideInAnimationTimer <= 0)
            {
                // reset panel state
                this.currentState = TutorialState.None;
                this.isReadyToAdvance = false;

                // if another state is queued, immediately slide it open.
                if (queuedState != TutorialState.None)
                {
                    TryDisplay(queuedState);
                    this.queuedState = TutorialState.None;
                }
                // otherwise, just hide the panel
                else
                {
                    Hide();
                }
            }
        }

        if (isReadyToAdvance)
        {
            // pulsate checkbox
            advanceGlowAnimation += TimeManager.deltaMenuTime;
            // One sine cycle per second of menu time, mapped from -1..1 to 0..1; at 0.25 s the
            // glow is 1, at 0.75 s it is 0.
            this.advanceGlowValue = Mathf.InverseLerp(-1, 1, Mathf.Sin(advanceGlowAnimation * Mathf.PI * 2));
        }

        UpdateDisplay();
    }

    public void SetReadyToConfirm()
    {
        if (!this.isReadyToAdvance)
        {
            this.isReadyToAdvance = true;
            // Starts the checkmark bounce; the guard keeps repeated calls from restarting it or
            // replaying the sound.
            this.completedAnimationTimer = 0.01f;
            SoundManager.PlayInterfaceSoundEffect(SoundEffectType.CompleteTutorialStep);
        }
    }

    public void UpdateDisplay()
    {
        // distance to slide
        float slideIn = -250;

        // Eased slide: timer 0 puts the panel at x = -250, off to the left, and timer 1 puts it at
        // 5. Halfway, SmoothStep gives 0.5 and x = -122.5.
        float xPos = Mathf.Lerp(slideIn, 5, Mathf.SmoothStep(0, 1, slideInAnimationTimer));
        this.rootTransform.anchoredPosition = new Vector2(xPos, 0);

        // spring animation for checkmark
        float checkmarkAmt = Mathf.InverseLerp(0, checkmarkBounceDuration, completedAnimationTimer);
        // Two bumps over 0.75 s, peaking at 14 when checkmarkAmt is 0.25. The second bump is cut
        // to 40%, so it peaks at 5.6 when checkmarkAmt is 0.75.
        float checkmarkHeight = Mathf.Abs(Mathf.Sin(checkmarkAmt * Mathf.PI * 2)) * 14;
        if (checkmarkAmt > 0.5f) checkmarkHeight *= 0.4f;

        if (isReadyToAdvance)
        {
            headerImage.color = Color.Lerp(headerNormal, headerFlash, advanceGlowValue);
            checkmark.color = Color.white;
            checkmarkTransform.anchoredPosition = new Vector2(0, checkmarkHeight);
            confirmButton.SetDisabledState(false);
            
            confirmExtraGlow.enabled = true;
            confirmExtraGlow.color = Color.Lerp(Color.clear, new Color(0, 3 / 4f, 1, 1), advanceGlowValue);
            
            float checkmarkSize = Mathf.Lerp(30, 38, advanceGlowValue);
            checkmarkTransform.sizeDelta = new Vector2(checkmarkSize, checkmarkSize);
        }
        else
        {
            this.headerImage.color = headerNormal;
            this.checkmark.color = new Color(0.8f, 0.8f, 0.8f, 0.5f);
            confirmButton.SetDisabledState(true);

            this.confirmExtraGlow.enabled = false;
        }
    }

    public void ReEnable()
    {
        // prevent endless looping. If the game assess state again on the same frame, by that point, it will display properly.
        if (GameManager.Instance.tutorialAssessCountdown >= 0) return;

        GameManager.Instance.tutorialAssessCountdown = 0.25f;
    }

    /// <summary>
    /// Only acts while visible. It drops the queue and slides out, so Update hides the panel at the
    /// end.
    /// </summary>
    public void DisableFromPreferences()
    {
        if (IsVisible())
        {
            this.queuedState = TutorialState.None;
            this.targetDisplayState = false;
        }
    }

    public void OnAdvancePressed(InteractiveMenuElement element)
    {
        TutorialManager.Instance.hasConfirmedCompletionOfCurrentStep = true;

        // advancing past finished?
        if (tm.currentState == TutorialState.FinishTutorial)
        {
            TutorialManager.Instance.hasCompletedTutorial = true;
            TutorialManager.Instance.currentState = TutorialState.Completed;
            this.targetDisplayState = false;
        }
        else
        {
            TutorialManager.Instance.AssessState();
        }
    }

    /// <summary>
    /// If the tutorial should not show, the panel slides out. Otherwise a new step opens at once
    /// when none is shown, or is queued while the current step slides away.
    /// </summary>
    public void TryDisplay(TutorialState nextState)
    {
        if (!TutorialManager.ShouldDisplay())
        {
            this.DisableFromPreferences();
            return;
        }
        Show();

        // if none, slide in, otherwise show when ready. Try to slide away when complete
        if (currentState == TutorialState.None)
        {
            AnimateIn(nextState);
        }
        else
        {
            this.queuedState = nextState;

            // allow it to slide off screen
            if (nextState > currentState)
            {
                MarkComplete();
            }
            else
            {
                this.targetDisplayState = false;
            }
        }
    }

    public void MarkComplete()
    {
        this.targetDisplayState = false;
    }

    /// <summary>
    /// Resets every timer for the new step and fills in its title and instructions.
    /// </summary>
    void AnimateIn(TutorialState state)
    {
        if (currentState != TutorialState.None)
        {
            Debug.LogWarning("Animating in without fully animating out");
        }
        TutorialItem tutorialItem = TutorialManager.CreateTutorialItem(state);

        currentState = state;

        this.slideInAnimationTimer = 0;
        this.completedAnimationTimer = 0;
        this.flashAnimationTimer = 0;
        this.targetDisplayState = true;

        this.headerText.text = tutorialItem.title;
        this.instructionText.text = tutorialItem.instructions;

        UpdateDisplay();
        Show();
        tm.OnStateAnimatedIn(state);

        if (state == TutorialState.FinishTutorial)
        {
            // The final step is ready at once, so its confirm button is enabled without the sound
            // or bounce that SetReadyToConfirm gives.
            this.isReadyToAdvance = true;
        }
    }
}
