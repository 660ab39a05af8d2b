/*
 * Instantiates the prefab at this object's position every interval seconds, starting on the first
 * frame.
 */
using UnityEngine;

public class ResourceSpawner : MonoBehaviour
{
    public GameObject spawnedPrefab;
    public float interval = 1f;

    float spawnCountdown;

    void Update()
    {
        spawnCountdown -= Time.deltaTime;
        if (spawnCountdown <= 0)
        {
            Spawn();
            // Adding keeps leftover time; at most one spawn happens per frame.
            spawnCountdown += interval;
        }
    }

    void Spawn()
    {
        GameObject newObject = GameObject.Instantiate(spawnedPrefab, transform.position, Quaternion.identity);
    }
}
