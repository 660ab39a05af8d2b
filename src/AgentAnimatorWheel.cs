/*
 * Spins its transform about local X by 70 degrees per unit of simulationTime on each Animate call.
 */
using UnityEngine;

public class AgentAnimatorWheel : AgentAnimator {
   public override void Animate(float simulationTime) {
      transform.Rotate(new Vector3(simulationTime * 70,0,0),Space.Self);
   }
}
