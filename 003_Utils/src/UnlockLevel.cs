/*
 * Editor asset holding an ordered list of UnlockTier entries filled in the Inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New UnlockLevel.asset", menuName = "KittyKeeper/Levels/UnlockLevel")]
public class UnlockLevel : ScriptableObject
{
    public List<UnlockTier> unlockTiers;
}
