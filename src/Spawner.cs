/*
 * Calls TrySpawn once every interval seconds of frame time; subclasses override TrySpawn, which
 * does nothing here.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public float interval = 3f;
    public float force = 5f;
    protected Depot parentDepot;

    public Block block;

    protected float countdown = 0f;

    void Awake()
    {
        parentDepot = gameObject.GetComponent<Depot>();
    }

    void Update()
    {
        countdown -= Time.deltaTime;
        if (countdown <= 0)
        {
            // Adding interval instead of resetting keeps the period steady when a frame overshoots
            // the countdown.
            countdown += interval;
            TrySpawn();
        }
    }

    protected virtual void TrySpawn()
    {
    }
}
