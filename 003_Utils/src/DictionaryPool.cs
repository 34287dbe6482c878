/*
 * Shares one pool of dictionaries for each key and value type pair, passing the pool a callback
 * that clears a dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DictionaryPool<TKey, TValue>
{
    private static readonly ObjectPool<Dictionary<TKey, TValue>> s_DictionaryPool = new ObjectPool<Dictionary<TKey, TValue>>(() => { return new Dictionary<TKey, TValue>(); }, null, l => { l.Clear(); });

    public static Dictionary<TKey, TValue> Get()
    {
        return s_DictionaryPool.Get();
    }

    public static void Release(ref Dictionary<TKey, TValue> element)
    {
        s_DictionaryPool.Release(ref element);
    }
}
