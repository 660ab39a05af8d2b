/*
 * Fades a green mesh in and back out over one second of menu time, then hides the object; Show
 * restarts the cycle.
 */
using UnityEngine;
public class BlinkingMesh : MonoBehaviour {

  public MeshRenderer meshRenderer;
  private Material attachedMaterial;

  private float timer;

  void Awake() {
    this.attachedMaterial = meshRenderer.material;
  }

  public void Show() {
    this.timer = 0;

    this.gameObject.SetActive(true);
  }

  void Update() {
    this.timer += TimeManager.deltaMenuTime;

    float alpha = 1;

    // Alpha climbs as timer × 5 for the first 0.2 s (0.1 gives 0.5), holds at 1, then falls after
    // 0.8 s (0.9 gives 0.5).
    if(this.timer < 0.20f) {
      alpha = this.timer * 5;
    } else if(this.timer > 0.80f) {
      alpha = (1 - this.timer) * 5;
    }

    attachedMaterial.color = new Color(0, 1, 0, alpha);

    if(timer > 1) {
      this.gameObject.SetActive(false);
    }
  }
}
