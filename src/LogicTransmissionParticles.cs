/*
 * Keeps the particle object at the given end point. The start point is ignored, and emission is
 * stopped every frame.
 */
using UnityEngine;

public class LogicTransmissionParticles : MonoBehaviour
{
    public ParticleSystem particles;
    Vector3 end;

    public void AnimateFrom(Vector3 start, Vector3 end)
    {
        this.end = end;
    }

    private void Update()
    {
        transform.position = end;
        particles.Stop();
    }
}
