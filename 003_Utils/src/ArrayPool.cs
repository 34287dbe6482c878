/*
 * Keeps one pool of arrays per length, created on the first request for that length, and gives
 * each pool a callback that zeroes an array's elements.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public static class ArrayPool<T>
{
	private static readonly Dictionary<int, ObjectPool<T[]>> s_ArrayPools = new Dictionary<int, ObjectPool<T[]>>();

    public static T[] Get(int length)
    {
        ObjectPool<T[]> objectPool;

        if (!s_ArrayPools.TryGetValue(length, out objectPool))
        {
            objectPool = new ObjectPool<T[]>(() => { return new T[length]; }, null, a => { System.Array.Clear(a, 0, length); });
            s_ArrayPools.Add(length, objectPool);
        }

        return objectPool.Get();
    }

    public static void Release(int length, ref T[] element)
    {
        // Throws KeyNotFoundException if no array of this length was ever requested through Get.
        s_ArrayPools[length].Release(ref element);
    }      
}
