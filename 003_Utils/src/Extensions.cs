/*
 * Static helpers for Unity objects and lists: hiding a collider from raycasts while an action
 * runs, picking or removing random list items, setting layers recursively, sorting child
 * transforms, and finding components in every loaded scene. The array form of the finder borrows a
 * pooled list, fills it through the list form, copies it out and returns the list to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TorvaRa;
using System.Linq;

public static class Extensions
{

    public static void IgnoringRaycast(this Collider2D collider, Action action)
    {
        var gameObject = collider.gameObject;
        var cachedLayer = gameObject.layer;
        // The original layer is cached so it can be restored after the action runs.
        gameObject.layer = Layer.IgnoreRaycast;
        action.Invoke();
        gameObject.layer = cachedLayer;
    }

    public static T SelectRandom<T>(this IList<T> list)
    {
        if (list.Count == 0)
        {
            throw new IndexOutOfRangeException("Cannot select a random item from an empty list");
        }
        // The integer Range excludes its maximum, so the index runs from 0 to Count - 1.
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static T RandomItem<T>(this IList<T> list)
    {
        return list.SelectRandom();
    }

    public static void SetLayer(this GameObject gameObject, int layer, bool includeChildren)
    {
        gameObject.layer = layer;
        if (includeChildren)
        {
            // The recursive call applies the layer to the whole hierarchy, not just direct
            // children.
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.SetLayer(layer, true);
            }
        }
    }

    public static void SortChildrenAlphabetically(this Transform transform)
    {
        // The sorted list is built before any reordering, because SetSiblingIndex changes the
        // order the transform enumerates; ordinal order puts "B" before "a".
        var children = transform.Cast<Transform>().OrderBy(child => child.name, StringComparer.Ordinal).ToList();
        for (int i = 0; i < children.Count; i++)
        {
            children[i].SetSiblingIndex(i);
        }
    }

    public static T RemoveRandom<T>(this IList<T> list)
    {
        if (list.Count == 0)
        {
            throw new IndexOutOfRangeException("Cannot select a random item from an empty list");
        }
        var randomIndex = UnityEngine.Random.Range(0, list.Count);
        var result = list[randomIndex];
        // RemoveAt shifts the later items down by one.
        list.RemoveAt(randomIndex);
        return result;
    }

    public static void FindObjectsOfTypeAll<T>(List<T> results)
    {
        // The caller's list is cleared first, so earlier contents are lost.
        results.Clear();

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);

            if (scene.isLoaded)
            {
                var gameObjects = scene.GetRootGameObjects();

                foreach (var go in gameObjects)
                {
                    // Passing true includes inactive objects; scenes that are not loaded are
                    // skipped.
                    results.AddRange(go.GetComponentsInChildren<T>(true));
                }
            }
        }
    }

    public static T[] FindObjectsOfTypeAll<T>()
    {
        var results = ListPool<T>.Get();
        FindObjectsOfTypeAll<T>(results);
        // Copied before release because the pooled list is reused after it is returned.
        var res = results.ToArray();
        ListPool<T>.Release(ref results);
        return res;
    }

    public static IEnumerable<T> OrEmptyIfNull<T>(this IEnumerable<T> source)
    {
        // Lets callers loop over a possibly null sequence without a null check.
        return source ?? Enumerable.Empty<T>();
    }
}
