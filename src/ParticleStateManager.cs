using UnityEngine;

/// <summary>
/// Starts or stops a particle system only when the wanted state changes, so calling it every frame
/// does not restart the effect. Stopping lets live particles finish.
/// </summary>
public class ParticleStateManager
{
    private ParticleSystem particles;

    private bool isPlaying;

    public ParticleStateManager(ParticleSystem particles)
    {
        this.particles = particles;
        isPlaying = !particles.isStopped;
    }

    public void CalcParticleState(bool shouldPlay)
    {
        if (shouldPlay == isPlaying)
        {
            return;
        }
        isPlaying = shouldPlay;
        if (shouldPlay)
        {
            particles.Play();
        }
        else
        {
            particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }
}
