using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A GameObjectPool of prefab instances handed out by their T component. An inactive instance
/// counts as free; Reset frees them all, Clear destroys them all.
/// </summary>
public class DynamicPool<T> : IEnumerable<T> where T : Component
{

    GameObjectPool pool;
    bool hideInHierarchy;
    int layer = -1;

    /// <summary>
    /// With hideInHierarchy set, every instance is hidden from the editor hierarchy.
    /// </summary>
    public DynamicPool(GameObject prefab, int defaultAmount, Transform parent, bool hideInHierarchy)
    {
        this.hideInHierarchy = hideInHierarchy;
        pool = new GameObjectPool(prefab, defaultAmount, parent);
        ConfigureAll();
    }

    /// <summary>
    /// Every instance, its children included, is put on the given layer.
    /// </summary>
    public DynamicPool(GameObject prefab, int defaultAmount, Transform parent, int layer)
    {
        this.layer = layer;
        pool = new GameObjectPool(prefab, defaultAmount, parent);
        ConfigureAll();
    }

    /// <summary>
    /// Reactivates a free instance, or makes a new one when none is free.
    /// </summary>
    public T PooledObject()
    {
        int count = pool.pooledObjects.Count;
        GameObject obj = pool.PooledObject();
        if (pool.pooledObjects.Count > count)
        {
            Configure(obj);
        }
        return obj.GetComponent<T>();
    }

    /// <summary>
    /// Deactivates the item if it belongs to this pool. Returns false for an item from elsewhere.
    /// </summary>
    public bool TryReturnToPool(T item)
    {
        int index = pool.pooledObjects.IndexOf(item.gameObject);
        if (index < 0)
        {
            return false;
        }
        pool.ReturnToPool(index);
        return true;
    }

    public void Reset()
    {
        pool.Reset();
    }

    /// <summary>
    /// Destroys every instance and empties the pool, which then grows again from nothing.
    /// </summary>
    public void Clear()
    {
        pool.Clear();
        pool.pooledObjects.Clear();
    }

    /// <summary>
    /// Every instance, free or in use.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        foreach (GameObject obj in pool.pooledObjects)
        {
            yield return obj.GetComponent<T>();
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    void ConfigureAll()
    {
        foreach (GameObject obj in pool.pooledObjects)
        {
            Configure(obj);
        }
    }

    void Configure(GameObject obj)
    {
        if (hideInHierarchy)
        {
            obj.hideFlags = HideFlags.HideInHierarchy;
        }
        if (layer >= 0)
        {
            SetLayer(obj.transform, layer);
        }
    }

    static void SetLayer(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        foreach (Transform child in t)
        {
            SetLayer(child, layer);
        }
    }
}
