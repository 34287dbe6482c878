/*
 * Serializable per-card tally keyed by identifier; MakeCounter starts one at count zero, already
 * marked found.
 */
using UnityEngine;

[System.Serializable]
public struct KittyCardCounter
{
    public string identifier;
    public int count;
    public bool found;

    public static KittyCardCounter MakeCounter(KittyCard kittyCard)
    {
        return new KittyCardCounter
        {
            identifier = kittyCard.identifier,
            count = 0,
            found = true
        };
    }
}
