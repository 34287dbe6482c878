/*
 * Runs an open play stage that gives the player a chain of quests, one factory at a time, until
 * the player level reaches continueMinLevel. The index of the current factory is kept in player
 * prefs under the moment id, so the chain resumes where it stopped. OnQuestEnded advances the
 * index when a quest from the current factory completes, and FillNextQuest starts the next quest a
 * frame later. A polling coroutine switches the reminder to a collect prompt when a quest is ready
 * to claim, and a furniture counter may show one extra dialogue.
 */
using UnityEngine;
using TorvaRa;
using TorvaRa.Quests;
using System.Collections;

[CreateAssetMenu(fileName = "New Moment Free Play.asset", menuName = "KittyKeeper/StoryMoments/MomentFreePlay")]
public class StoryMomentFreePlay : StoryMoment
{
    #region Extras

    [SerializeField] private int continueMinLevel;
    [SerializeField] private DialogueComponent introDialogue;
    [SerializeField] private DialogueComponent diminishingReturnsDialogue;
    [SerializeField] private KittyQuestFactory[] questsForThisFreeplay;

    /// <summary>
    /// Index into questsForThisFreeplay, saved in prefs as MomentId + "_CurrentQuest" with 0 as the
    /// default.
    /// </summary>
    private Observable<int> currentQuest;
    private int furnitureUse;
    [SerializeField] private bool clearQuestsOnComplete;
    /// <summary>
    /// Kept so that TriggerMoment can stop the checker loop.
    /// </summary>
    private Coroutine questCheckerRoutine;

    #endregion

    #region Required Methods

    public override bool IsUIMoment()
    {
        //  HACK: WORKAROUND FOR DEATH CHECK
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) //  Causes issues if we are restarting a moment as opposed to progressing past it
        {
            return;
        }

        base.PrepareMoment(false);

        currentQuest = new ObservablePrefInt(MomentId + "_CurrentQuest", 0);
        Singleton<KittyQuestManager>.Instance.Quests.onQuestEnded += OnQuestEnded;

        FillNextQuest();

        furnitureUse = 0;

        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, introDialogue, null, false);
        KittyController.onFurnitureInteractionComplete += FurnitureInteractionComplete;

        // XP stays unlocked for the whole stage and is locked again in TriggerMoment.
        LockdownManager.Instance.LockXP = false;

        questCheckerRoutine = StoryMomentManager.Instance.StartCoroutine(CheckForCompleteQuest());
    }

    /// <summary>
    /// Polls every half second of real time and runs until it is stopped. alreadyReady reacts only
    /// to the change from nothing claimable to something claimable: the reminder is ticked, and 0.2
    /// seconds later its text becomes the collect prompt with the tick cleared. It re-arms once
    /// nothing is claimable.
    /// </summary>
    IEnumerator CheckForCompleteQuest()
    {
        bool alreadyReady = false;

        while (true)
        {
            yield return new WaitForSecondsRealtime(0.5f);

            bool readyToClaim = Singleton<KittyQuestManager>.Instance.AnyQuestsReadyToClaim();

            if (readyToClaim)
            {
                if (!alreadyReady)
                {
                    SetReminderTick(true);
                    yield return new WaitForSecondsRealtime(0.2f);
                    
                    SetReminderText(CollectQuestText);
                    
                    SetReminderTick(false);
                    alreadyReady = true;
                }
            }
            else
            {
                alreadyReady = false;
            }
        }
    }

    private string CollectQuestText
    {
        get
        {
            return Translation.Get("StoryMoments/Common/ReminderText/CollectQuestReward");
        }
    }

    /// <summary>
    /// Counts finished interactions. If the living room holds four or more loaded items, it simply
    /// unsubscribes. Otherwise the fourth interaction shows diminishingReturnsDialogue and then
    /// unsubscribes. Example: with two items loaded, the dialogue appears on the fourth use.
    /// </summary>
    private void FurnitureInteractionComplete(KittyController kitty, FurnitureItem furniture)
    {
        furnitureUse++;
        
        if (HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier).RoomFurniture.LoadedItems.Count >= 4)
        {
            KittyController.onFurnitureInteractionComplete -= FurnitureInteractionComplete;
        }
        else if (furnitureUse >= 4)
        {
            Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, diminishingReturnsDialogue, null, false);
            KittyController.onFurnitureInteractionComplete -= FurnitureInteractionComplete;
        }
    }

    /// <summary>
    /// Below continueMinLevel the call does nothing, and the stage stays open.
    /// </summary>
    public override void TriggerMoment()
    {
        if (PlayerLevel.Instance.Level >= continueMinLevel)
        {
            base.TriggerMoment();

            if (!string.IsNullOrEmpty(DefaultReminderText))
            {
                SetReminderTick(true);
            }

            LockdownManager.Instance.LockXP = true;
            KittyController.onFurnitureInteractionComplete -= FurnitureInteractionComplete;

            if (clearQuestsOnComplete)
            {
                // Every quest in this stage is started with id 0, which is the id removed here.
                Singleton<KittyQuestManager>.Instance.Quests.RemoveQuest(0L, false);
            }

            StoryMomentManager.Instance.StopCoroutine(questCheckerRoutine);
            TriggerComplete();
        }
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();

        Singleton<KittyQuestManager>.Instance.Quests.onQuestEnded -= OnQuestEnded;
        // Deleting the saved index makes a later run of this moment start at the first factory.
        MKPlayerPrefs.DeleteKey(MomentId + "_CurrentQuest");

        SetReminderText(string.Empty);
    }

    #endregion

    #region LocalFunctions

    /// <summary>
    /// Does nothing once the index is past the last factory.
    /// </summary>
    private void FillNextQuest()
    {
        if (questsForThisFreeplay != null)
        {
            if (questsForThisFreeplay.Length > currentQuest)
            {
                StoryMomentManager.Instance.StartCoroutine(DelayFillNextQuest());
            }
        }
    }

    /// <summary>
    /// Reads the index after the frame wait. Each quest is started under id 0, and its requirement
    /// becomes the reminder text, unticked.
    /// </summary>
    IEnumerator DelayFillNextQuest()
    {
        yield return new WaitForEndOfFrame();
        KittyQuest quest = questsForThisFreeplay[currentQuest].GenerateQuest();
        Singleton<KittyQuestManager>.Instance.Quests.StartQuest(quest, 0L);
        SetReminderText(quest.RequirementString);
        SetReminderTick(false);
    }

    /// <summary>
    /// Only a completed quest made by the current factory advances the chain. Example: with three
    /// factories and the index at 2, completing that quest sets the index to 3, and FillNextQuest
    /// starts nothing more.
    /// </summary>
    private void OnQuestEnded(long questID, IQuest quest, bool wasComplete)
    {
        if (wasComplete)
        {
            if (questsForThisFreeplay != null)
            {
                if (questsForThisFreeplay.Length > currentQuest)
                {
                    if (questsForThisFreeplay[currentQuest].IsQuestFromFactory(quest as KittyQuest))
                    {
                        if (!string.IsNullOrEmpty(DefaultReminderText))
                        {
                            SetReminderTick(true);
                        }
                        
                        currentQuest.Value++;
                        FillNextQuest();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Left empty; this moment's reminder text comes from DelayFillNextQuest and the quest checker
    /// instead.
    /// </summary>
    public override void SetReminder()
    {
    }

    #endregion

}
