/*
 * Counts a positive autoDestroy down by menu time and returns the object to the navigation text
 * pool when it reaches zero. A value of zero or less means the object stays.
 */
using UnityEngine;

public class DebugTextMesh : MonoBehaviour {

  public TextMesh textMesh;

  public float autoDestroy;

  void Update() {

    if(autoDestroy > 0) {
      autoDestroy -= TimeManager.deltaMenuTime;

      if(autoDestroy <= 0) {
        autoDestroy = 0;
        NavManager.Instance.debugTextMeshPool.TryReturnToPool(this);
      }
    }

  }
}
