/*
 * Story moment that, when triggered, hands the game over to normal play. It schedules the next
 * kitty spawn, clears pending kitty quests, unlocks hardware purchases in the renovate panel,
 * initializes MinoLio state and completes immediately.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName="New Moment Dialogue.asset", menuName="KittyKeeper/StoryMoments/MomentCleanUp")]
public class StoryMomentCleanUp : StoryMoment
{
    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        // Has no prepared guard, so every call reaches the base with false.
        base.PrepareMoment(false);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        // The spawn time is 30 minutes after the device's local clock, not server time.
        KittySpawner.Instance.ForceSpawnTime(System.DateTime.Now.AddMinutes(30));
        Singleton<KittyQuestManager>.Instance.ClearPending(-1L);
        Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>().LockHardwarePurchase(false);
        RenovatePanel renovatePanel = Singleton<PanelManager>.Instance.GetPanel<RenovatePanel>();
        renovatePanel.LockHardwarePurchase(false);
        MinoLioInitializeState.InitOnDemand();
        this.TriggerComplete();
    }
}
