using System.Collections.Generic;

/// <summary>
/// A list of values per key, in the order they were added. GetList answers null for a key that
/// never got a value.
/// </summary>
public class DictionaryList<K, V>
{
    public Dictionary<K, List<V>> dictionary;

    public DictionaryList(IEqualityComparer<K> comparer, int capacity)
    {
        dictionary = new Dictionary<K, List<V>>(capacity, comparer);
    }

    public void Add(K key, V value)
    {
        List<V> list;
        if (!dictionary.TryGetValue(key, out list))
        {
            list = new List<V>();
            dictionary[key] = list;
        }
        list.Add(value);
    }

    public List<V> GetList(K key)
    {
        List<V> list;
        dictionary.TryGetValue(key, out list);
        return list;
    }
}
