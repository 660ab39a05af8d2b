using System.Collections.Generic;

/// <summary>
/// A set of values per key. A key is present only while its set holds a value; GetList answers an
/// empty set for a key with nothing in it, so callers can walk it at once.
/// </summary>
public class DictionarySet<K, V>
{
    public Dictionary<K, HashSet<V>> dictionary;

    public DictionarySet(IEqualityComparer<K> comparer)
    {
        dictionary = new Dictionary<K, HashSet<V>>(comparer);
    }

    public DictionarySet(int capacity, IEqualityComparer<K> comparer)
    {
        dictionary = new Dictionary<K, HashSet<V>>(capacity, comparer);
    }

    public void Add(K key, V value)
    {
        HashSet<V> set;
        if (!dictionary.TryGetValue(key, out set))
        {
            set = new HashSet<V>();
            dictionary[key] = set;
        }
        set.Add(value);
    }

    public void Remove(K key, V value)
    {
        HashSet<V> set;
        if (dictionary.TryGetValue(key, out set))
        {
            set.Remove(value);
            if (set.Count == 0)
            {
                dictionary.Remove(key);
            }
        }
    }

    public HashSet<V> GetList(K key)
    {
        HashSet<V> set;
        return dictionary.TryGetValue(key, out set) ? set : new HashSet<V>();
    }

    public void Clear()
    {
        dictionary.Clear();
    }
}
