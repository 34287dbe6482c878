/*
 * Holds global flags that lock XP, cat sleeping, cat visits, passive rewards and yard rewards, all
 * starting false. It also has a switch that deactivates the event system object to block UI input.
 */
using UnityEngine;

public class LockdownManager : MonoBehaviour
{
    public static LockdownManager Instance { get; private set; }

    [SerializeField]
    private GameObject eventSystem;

    private bool lockXP;
    private bool lockCatSleeping;
    private bool lockCatVisits;
    private bool lockPassiveRewards;
    private bool lockYardRewards;

    public bool LockXP { get => lockXP; set => lockXP = value; }
    public bool LockCatSleeping { get => lockCatSleeping; set => lockCatSleeping = value; }
    public bool LockCatVisits { get => lockCatVisits; set => lockCatVisits = value; }
    public bool LockPassiveRewards { get => lockPassiveRewards; set => lockPassiveRewards = value; }
    public bool LockYardRewards { get => lockYardRewards; set => lockYardRewards = value; }

    private void Awake()
    {
        // Each Awake overwrites Instance, so the last manager to wake is the one used.
        Instance = this;
    }

    public void LockEventSystem(bool lockEventSystem)
    {
        eventSystem.SetActive(!lockEventSystem);
    }
}
