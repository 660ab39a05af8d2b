using UnityEngine;

/// <summary>
/// A particle effect taken from a DynamicPool: it plays once and goes back to sourcePool when its
/// particle system has stopped.
/// </summary>
public class PooledParticleSystem : MonoBehaviour, IPoolable
{
    public DynamicPool<PooledParticleSystem> sourcePool;

    ParticleSystem particles;

    void Awake()
    {
        particles = GetComponentInChildren<ParticleSystem>();
    }

    public void PlayFromPool()
    {
        particles.Play();
    }

    void Update()
    {
        if (particles.isStopped)
        {
            ReturnToPool();
        }
    }

    public void ReturnToPool()
    {
        sourcePool.TryReturnToPool(this);
    }
}
