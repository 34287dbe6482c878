/*
 * Keeps a list of pending reward items and mirrors it to player prefs as JSON. Awake loads it, and
 * every add or remove that changes the list writes the whole list back and saves. Items are
 * matched by pendingIdentifier and grouped by the PendingType that produced them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TorvaRa;

public class PendingManager : Singleton<PendingManager> {

    [System.Serializable]
    public enum PendingType {
        Exploration,
        LuckySpin,
        DailyReward,
        PassiveReward
    }

    [SerializeField]
    List<PendingItem> pendingItems;

    const string PREFS_KEY = "PendingManager_PendingItems";

    public List<PendingItem> PendingItems {
        get {
            return pendingItems;
        }
    } 

    protected override void Awake() {
        base.Awake ();

        LoadPendingItems ();
    }

    /// <summary>
    /// Returns false and starts an empty list when nothing was ever saved; returns true after
    /// parsing the stored array.
    /// </summary>
    public bool LoadPendingItems() {
        if (!MKPlayerPrefs.HasKey (PREFS_KEY)) {
            pendingItems = new List<PendingItem>();
            return false;
        }

        string pendingListJson = MKPlayerPrefs.GetString (PREFS_KEY, string.Empty);
        // Replaces the list object, so references taken from PendingItems before a reload keep the
        // old list.
        pendingItems = JsonHelper.FromJson<PendingItem> (pendingListJson).ToList ();

        return true;
    }

    public void SavePendingItems() {
        string pendingListJson = JsonHelper.ToJson<PendingItem> (pendingItems.ToArray ());
        MKPlayerPrefs.SetString (PREFS_KEY, pendingListJson);
        MKPlayerPrefs.Save ();
    }

    public void AddPendingItem(string pendingIdentifier, string identifier, int amount, PendingType rewardSource, PlayerReward.Reward rewardType) {
        // Items lacking either identifier are dropped without notice. Duplicates are not checked,
        // so one pendingIdentifier can be added twice.
        if (string.IsNullOrEmpty (pendingIdentifier) || string.IsNullOrEmpty (identifier)) {
            return;
        }

        pendingItems.Add (new PendingItem (pendingIdentifier, identifier, rewardSource, rewardType, amount));
        SavePendingItems ();
    }

    public void RemovePendingItem(string pendingIdentifier) {
        if (pendingItems.Count == 0) {
            return;
        }

        if (string.IsNullOrEmpty (pendingIdentifier)) {
            return;
        }

        foreach (PendingItem item in pendingItems) {
            Debug.LogErrorFormat ("UI: {0}, [{1}]", item.pendingIdentifier, pendingIdentifier);
        }

        // Only the first match is removed, so with a duplicated id one copy remains; nothing is
        // saved when no item matches.
        int indexOfPendingItem = pendingItems.FindIndex (pending => pending.pendingIdentifier == pendingIdentifier);
        if (indexOfPendingItem >= 0) {
            pendingItems.RemoveAt (indexOfPendingItem);
            SavePendingItems ();
        }
    }

    public void RemovePendingItemsOfType(PendingType pendingType) {
        // Matches are collected first and then removed by identifier, because removing inside a
        // loop over pendingItems would throw; the list is saved once at the end.
        List<PendingItem> pendingItemsToRemove = pendingItems.Where (pending => pending != null && pending.rewardSource == pendingType).ToList ();

        if (pendingItemsToRemove.Count == 0) {
            return;
        }

        int indexOfPendingItem;
        foreach (PendingItem pendingItem in pendingItemsToRemove) {
            if (pendingItem == null) {
                continue;
            }

            indexOfPendingItem = pendingItems.FindIndex (pending => pending != null && pending.pendingIdentifier == pendingItem.pendingIdentifier);
            if (indexOfPendingItem >= 0) {
                pendingItems.RemoveAt (indexOfPendingItem);
            }
        }

        SavePendingItems ();
    }
}
