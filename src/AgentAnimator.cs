/*
 * Base animator whose Animate does nothing; subclasses override it to act on the given simulation
 * time.
 */
using UnityEngine;

public class AgentAnimator : MonoBehaviour {
   virtual public void Animate(float simulationTime) { }
}
