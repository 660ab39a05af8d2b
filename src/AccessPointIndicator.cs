/*
 * Visual marker for an AccessPoint. AccessPoint.RecalcNavLink calls its RecalcNavLink, which turns
 * it green and moves it onto the linked nav node when the point is navigable. Otherwise it turns
 * red and clears the debug node.
 */
using UnityEngine;

public class AccessPointIndicator : MonoBehaviour {

   private AccessPoint parentAccessPoint;
   public MeshRenderer attachedRenderer;

   //debug info
   public GridPos debugPos;
   public NavData debugNode;

   public void Link(AccessPoint point) {
      parentAccessPoint = point;
      debugPos = point.worldPosition;
      debugNode = point.accessNode;
   }

   public void RecalcNavLink() {
      if (parentAccessPoint.isNavigable) {
         attachedRenderer.material.color = Color.green;
         this.transform.position = parentAccessPoint.accessNode.worldVector;
         debugNode = parentAccessPoint.accessNode;
      } else {
         attachedRenderer.material.color = Color.red;
         debugNode = null;
      }
   }
}
