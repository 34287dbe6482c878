/*
 * Serializable per-hat state: identifier, unlock and rewarded flags, and owned count, which the
 * constructor defaults to zero and false.
 */
using UnityEngine;

[System.Serializable]
public class Hat
{
    public string identifier;
    public bool unlocked;
    public int ownedCount;
    public bool rewarded;

    public Hat(string identifier, int ownedCount = 0, bool rewarded = false, bool unlocked = false)
    {
        this.identifier = identifier;
        this.ownedCount = ownedCount;
        this.unlocked = unlocked;
        this.rewarded = rewarded;
    }
}
