/*
 * Lets Unity's JsonUtility read and write arrays by wrapping them in an object whose single field
 * is Items. Any JSON passed to FromJson must therefore have that shape.
 */
using System;
using UnityEngine;

public static class JsonHelper
{
    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
        // If the JSON has no "Items" key, the wrapper's Items keeps its default and that is
        // returned.
        return wrapper.Items;
    }

    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return UnityEngine.JsonUtility.ToJson(wrapper);
    }

    public static string ToJson<T>(T[] array, bool prettyPrint)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return JsonUtility.ToJson(wrapper, prettyPrint);
    }

    [Serializable]
    private class Wrapper<T>
    {
        /// <summary>
        /// The field name must stay Items, because JSON keys are matched against it.
        /// </summary>
        public T[] Items;
    }
}
