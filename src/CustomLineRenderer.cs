/*
 * Holds an inspector-assigned LineRenderer reference and has no behavior of its own.
 */
using UnityEngine;

public class CustomLineRenderer : MonoBehaviour {
  
  public LineRenderer lineRenderer;
  


}
