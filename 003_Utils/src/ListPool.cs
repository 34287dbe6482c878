/*
 * Shares one static pool of List<T> per element type T. The pool is created with a factory for new
 * lists and with l.Clear() as a callback, so Get may return a reused list.
 */
using System.Collections.Generic;
using UnityEngine.Events;

public static class ListPool<T>
{
    // Object pool to avoid allocations.
    static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(() => new List<T>(), null, l => l.Clear());

    public static List<T> Get()
    {
        return s_ListPool.Get();
    }

    public static void Release(ref List<T> element)
    {
        s_ListPool.Release(ref element);
    }
}
