/*
 * Treats kitty cards as equal when their identifiers match, so hash-based collections deduplicate
 * cards by identifier.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class KittyCardComparer : IEqualityComparer<KittyCard>
{
    public bool Equals(KittyCard card, KittyCard other)
    {
        return card.identifier == other.identifier;
    }

    public int GetHashCode(KittyCard card)
    {
        return card.identifier == null ? 0 : card.identifier.GetHashCode();
    }
}
