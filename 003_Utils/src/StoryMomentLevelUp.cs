/*
 * Story moment that, while being prepared, adds the XP the player level reports as needed for the
 * next level and locks the level-up panel's buttons for its next showing. Once triggered, it waits
 * a configured time and then completes.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/LevelUp")]
public class StoryMomentLevelUp : StoryMoment
{
    [SerializeField] private float triggerDelayAfterLevelUp;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;
        
        base.PrepareMoment();

        int xp = PlayerLevel.Instance.PointsForNextLevel;

        // With the XP doubler active the amount is doubled first, so 120 points needed become 240
        // added.
        if (PlayerLevel.Instance.HasXPDoubler)
        {
            xp = xp * 2;
        }
        
        PlayerLevel.Instance.AddXP(xp, PlayerLevel.XPSources.TutorialForceLevelUp, true);
        
        // Lock level up panel and force 'next'
        LevelUpPanel panel = (LevelUpPanel) Singleton<PanelManager>.Instance.GetPanel(typeof(LevelUpPanel));
        panel.LockButtonsNextShow();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        StoryMomentManager.Instance.StartCoroutine(DelayTrigger());
    }

    IEnumerator DelayTrigger()
    {
        // triggerDelayAfterLevelUp is counted in scaled game time, so a time scale of zero holds
        // completion back.
        yield return new WaitForSeconds(triggerDelayAfterLevelUp);
        
        TriggerComplete();
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
