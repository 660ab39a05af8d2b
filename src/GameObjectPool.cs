/*
 * Keeps instances of one prefab under a parent transform for reuse. The constructor creates
 * defaultAmount of them inactive. PooledObject hands out the first entry not active in the
 * hierarchy and activates it. ReturnToPool and Reset deactivate entries so they can be handed out
 * again. The list only grows, and Clear destroys every instance and empties it.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool
{
    
    GameObject sourcePrefab;
    public List<GameObject> pooledObjects;
    public Transform parentTransform;

    public GameObjectPool(GameObject prefab, int defaultAmount, Transform parent)
    {
        parentTransform = parent;
        sourcePrefab = prefab;
        pooledObjects = new List<GameObject>();
        for (int i = 0; i < defaultAmount; i++)
        {
                // Each prewarmed instance is deactivated right after it is added, so PooledObject
                // treats it as free.
                var instance = NewObjectInstance();
                pooledObjects.Add(instance);
                instance.SetActive(false);
        }
    }

    public void Clear()
    {
        foreach (var o in pooledObjects)
        {
            Object.Destroy(o);
        }
        pooledObjects.Clear();
    }

    public void Reset()
    {
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            pooledObjects[i].SetActive(false);
        }
    }

    public GameObject NewObjectInstance()
    {
        return Object.Instantiate(sourcePrefab, parentTransform);
    }

    public GameObject PooledObject()
    {
        for (int i = 0; i < pooledObjects.Count; i++)
        {
            var testObject = pooledObjects[i];
            if (!testObject.activeInHierarchy)
            {
                testObject.SetActive(true);
                return testObject;
            }
        }
        // When every entry is active the pool grows by one; the new instance never goes through
        // SetActive, so it keeps the prefab's active state.
        var instance = NewObjectInstance();
        pooledObjects.Add(instance);
        return instance;
    }

    public IEnumerator<GameObject> GetEnumerator()
    {
        foreach (var obj in pooledObjects)
        {
            yield return obj;
        }
    }

    public void ReturnToPool(int index)
    {
        if (index < pooledObjects.Count) // Not sure how this can be out of range
        {
            pooledObjects[index].SetActive(false);
        }
    }
}
