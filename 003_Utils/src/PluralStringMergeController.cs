/*
 * Exposes a fixed switch that always reports plural-string merging as disabled.
 */
using UnityEngine;

public static class PluralStringMergeController
{
    #region Properties
    public static bool MergeEnabled => false;
    #endregion
}
