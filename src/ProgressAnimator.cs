/*
 * Eases a progress value between 0 and 1 toward a boolean target, rising at inRate and falling at
 * outRate per unit of elapsed time, so a full transition takes 1/rate. For example, with inRate 2
 * two steps of 0.3 take progress from 0 to 0.6 and then to 1.2, clamped to 1. didChange reports
 * whether the latest UpdateWithTime moved the value, and JumpToState snaps to the end value with
 * no easing.
 */
using UnityEngine;

public class ProgressAnimator {
    public bool targetState;
    public float progress;
    public float inRate;
    public float outRate;
    public bool didChange;

    public ProgressAnimator(float rate) {
        inRate = rate;
        outRate = rate;
    }

    public ProgressAnimator(float inRate, float outRate) {
        this.inRate = inRate;
        this.outRate = outRate;
    }

    public void JumpToState(bool nextState) {
        targetState = nextState;
        if (targetState) {
            progress = 1;
        } else {
            progress = 0;
        }
    }

    public void UpdateWithTime(float elapsedTime) {
        // didChange is reset every call, so it is true only for a step that moved progress, and
        // stays false once the target end has been reached.
        didChange = false;
        if (targetState == true) {
            if (progress < 1) {
                progress += elapsedTime * inRate;
                didChange = true;
                if (progress > 1) {
                    progress = 1;
                }
            }
        } else {
            if (progress > 0) {
                progress -= elapsedTime * outRate;
                didChange = true;
                if (progress < 0) {
                    progress = 0;
                }
            }
        }
    }
}
