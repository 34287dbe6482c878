/*
 * A story moment whose trigger completes it only when the quest at index 0 is a KittyQuest that is
 * already complete. In any other case it stays incomplete, and nothing in this class checks again
 * later.
 */
using UnityEngine;
using TorvaRa.Quests;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/Story WaitForQuestComplete")]
public class StoryMomentWaitForQuestComplete : StoryMoment
{
    public override bool IsUIMoment()
    {
        return false;
    }

    #region Moment Trigger Methods

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        // Unlike the other moments, this one passes firstMomentAfterRestart on to the base.
        base.PrepareMoment(firstMomentAfterRestart);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        IQuest quest = KittyQuestManager.Instance.Quests.GetQuest(0);

        if (quest != null)
        {
            KittyQuest kittyQuest = quest as KittyQuest;
            if(kittyQuest != null)
            {
                if(kittyQuest.IsComplete)
                {
                    TriggerComplete();
                }
            }
        }
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
    #endregion
}
