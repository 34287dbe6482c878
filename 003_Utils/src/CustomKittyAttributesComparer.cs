/*
 * Compares kitty attribute records by catId alone, so hashed collections treat two records of the
 * same cat as one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomKittyAttributesComparer : IEqualityComparer<CustomKittyAttributes>
{
    public CustomKittyAttributesComparer()
    {

    }

    public bool Equals(CustomKittyAttributes kitty, CustomKittyAttributes other)
    {
        // A null on either side gives false, so even two nulls are not equal.
        return kitty != null && other != null && kitty.catId == other.catId;
    }
    public int GetHashCode(CustomKittyAttributes kitty)
    {
        // A null record or null catId hashes to 0.
        if (kitty == null || kitty.catId == null)
        {
            return 0;
        }
        return kitty.catId.GetHashCode();
    }
}
