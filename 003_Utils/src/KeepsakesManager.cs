/*
 * Keepsake collectable manager kept as a single instance. It exposes the closed and open suitcase
 * prefabs and reads collected ids from the static KeepsakeInventory instance.
 */
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using DG.Tweening;

public class KeepsakesManager : CollectableManager
{
    public static KeepsakesManager Instance { get; private set; }
    
    [SerializeField]
    [Header("Suitcase")]
    Suitcase closedSuitcasePrefab;
    [SerializeField] Suitcase openSuitcasePrefab;
    
    public Suitcase ClosedSuitcasePrefab { get { return closedSuitcasePrefab; } }
    public Suitcase OpenSuitcasePrefab { get { return openSuitcasePrefab; } }
    public List<CollectableItem> Keepsakes { get { return Items; } }
    
    public override Inventory<string> Inventory
    {
        // Null until a KeepsakeInventory has been constructed.
        get { return KeepsakeInventory.Instance; }
    }

    private void Awake()
    {
        // A later copy destroys its whole GameObject; the first one registers a debug toggle whose
        // value feeds DebugUnlockAll, which GetCollectedIDs checks.
        if (Instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;

            DebugMenu.Instance.SetToggle("KeepsakesToggle", "Unlock All Keepsakes", DebugUnlockAll, (value) =>
            {
                DebugUnlockAll = value;
            });
        }
    }

    public override string GetCollectableType()
    {
        return "KeepsakeCollectable";
    }
}
