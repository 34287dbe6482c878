/*
 * When triggered, marks the herb story chain complete without playing it, clears pending kitty
 * quests, removes quest 1 and refreshes the quest popup, then completes. If the chain is already
 * complete, the moment completes straight away.
 */
using System.Collections;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "HerbsPhotoFix.asset", menuName = "KittyKeeper/StoryMoments/HerbsPhotoFix")]
public class StoryMomentHerbsPhotoFix : StoryMoment 
{
    [SerializeField]
    StoryChain herbStory;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        base.PrepareMoment(false);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        StoryMomentManager.Instance.StartCoroutine(Process());
    }

    IEnumerator Process()
    {
        // Waits one frame before checking the chain.
        yield return null;

        if(Singleton<StoryChainController>.Instance.StoryComplete(herbStory))
        {
            TriggerComplete();
            yield break;
        }

        // Completion happens on both paths, so the moment always ends after this coroutine runs.
        Singleton<StoryChainController>.Instance.SilentlyComplete(herbStory);
        Singleton<KittyQuestManager>.Instance.ClearPending();
        Singleton<KittyQuestManager>.Instance.Quests.RemoveQuest(1L, false);
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().PopulateQuests();
        TriggerComplete();
    }

    /// <summary>
    /// An empty override, so this moment sets no reminder.
    /// </summary>
    public override void SetReminder() { }
}
