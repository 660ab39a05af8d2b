/*
 * MonoBehaviour that only exposes a MeshRenderer reference.
 */
using UnityEngine;

public class AreaOfEffect : MonoBehaviour {
   public MeshRenderer attachedRenderer;
}
