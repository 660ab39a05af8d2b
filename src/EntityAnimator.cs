/*
 * Advances a looping progress value by delta × speed and lets subclasses redraw through
 * UpdateDisplay.
 */
using UnityEngine;

public class EntityAnimator : MonoBehaviour {

  public float speed = 1;

  protected float progress;

  public void UpdateAnimation(float delta) {

    this.progress += (delta * speed);
    // Subtracting 1 keeps the overshoot, so 0.9 + 0.3 becomes 0.2.
    if (this.progress >= 1) {
      this.progress -= 1;
    }
    
    UpdateDisplay();
  }

  protected virtual void UpdateDisplay() {

  }


}
