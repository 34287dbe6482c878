/*
 * An asset factory that makes FtuTriggerQuest instances, each set up with one trigger value, intro
 * and completion dialogue, and a runFTU flag. A quest subscribes to a static event when it starts
 * or loads. It completes when TriggerFTUQuestProgress is called with its trigger. Every live quest
 * receives each call and compares the trigger itself. When the intro dialogue finishes, RunFTU
 * highlights the HUD treat button for GiveCatTreat quests. Ending the quest unsubscribes it, shows
 * the completion dialogue if the quest was completed, and removes the highlight.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

[CreateAssetMenu(
    menuName = "KittyKeeper/Quests/FtuTriggerQuest",
    fileName = "FtuTriggerQuestFactory.asset"
)]
public class FtuTriggerQuestFactory : KittyQuestFactory
{
    public enum FTUQuestTrigger
    {
        KeepsakeFound,
        MovedCatIntoHouse,
        HerbertFound,
        GiveCatTreat,
        BuySeat,
        ReachLevelThree,
        GiveBootsTreat
    }

    [SerializeField, Tooltip("Which trigger should generated quests be listening for.")]
    private FTUQuestTrigger trigger;

    [SerializeField]
    private DialogueComponent[] questIntroductionDialogue;
    [SerializeField]
    private DialogueComponent[] questCompleteDialogue;
    [SerializeField]
    private bool runFTU;

    public DialogueComponent[] QuestIntroductionDialogue
    {
        get
        {
            return questIntroductionDialogue;
        }
    }

    public DialogueComponent[] QuestCompleteDialogue
    {
        get
        {
            return questCompleteDialogue;
        }
    }

    /// <summary>
    /// The order must be intro then completion, because CustomConfigurationTerms reads exactly two
    /// entries in that order.
    /// </summary>
    public override object[] GetCustomConfigurationParameters
    {
        get
        {
            object[] parameters = new object[]
            {
                questIntroductionDialogue,
                questCompleteDialogue
            };

            return parameters;
        }
    }

    public override KittyQuest GenerateQuest()
    {
        // Returns null when no quest can be made, so callers must handle null.
        if (!CanGenerateQuest())
        {
            return null;
        }

        FtuTriggerQuest quest = new FtuTriggerQuest();

        CommonConfigure(quest);
        quest.Configure(trigger, QuestRequirements, questIntroductionDialogue, questCompleteDialogue, runFTU, conditions);

        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is FtuTriggerQuest;
    }

    /// <summary>
    /// Completes once the global trigger event fires with this quest's trigger; only the trigger,
    /// completion flag and whether it runs its FTU part are saved.
    /// </summary>
    [Serializable]
    public class FtuTriggerQuest : KittyQuest
    {
        public delegate void QuestTriggerDelegate(FTUQuestTrigger trigger);
        public static event QuestTriggerDelegate onQuestTriggerFired;

        /// <summary>
        /// Only the fields marked JsonProperty are written to JSON. After a load the dialogue
        /// arrays stay null unless CustomConfigurationTerms runs again, and the null checks then
        /// skip the dialogue.
        /// </summary>
        [JsonProperty, SerializeField] private FTUQuestTrigger trigger;
        [SerializeField, JsonProperty] private bool complete;

        private DialogueComponent[] questIntroductionDialogue;
        private DialogueComponent[] questCompleteDialogue;
        [JsonProperty] private bool runFTU;

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                // forceComplete wins. Otherwise progress is either 0 or 1, and NumberRequired
                // plays no part.
                if (forceComplete)
                {
                    return 1.0f;
                }

                return complete ? 1.0f : 0.0f;
            }
        }

        [JsonIgnore]
        public override string QuestName
        {
            get
            {
                // The lookup key joins the class and trigger names, for example
                // "FtuTriggerQuest/BuySeat".
                return ClassQuestName(GetType().Name + "/" + trigger.ToString());
            }
        }

        [JsonIgnore]
        public override string QuestHelperInfo
        {
            get
            {
                return ClassQuestHelperInfo(GetType().Name + "/" + trigger.ToString());
            }
        }

        public void Configure(FTUQuestTrigger trigger, PluralStringTerm questRequirements, DialogueComponent[] questIntroductionDialogue, DialogueComponent[] questCompleteDialogue, bool runFTU, params KittyQuestCondition[] conditions)
        {
            NumberRequired = UnityEngine.Random.Range(tier.RequiredMin, tier.RequiredMax);
            this.runFTU = runFTU;
            this.trigger = trigger;
            GenerateRequirementTerm(questRequirements);
            CustomConfigurationTerms(questIntroductionDialogue, questCompleteDialogue);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            // Always uses the singular form of the term, since the quest is a single event.
            requirementString = pluralStringTerm.GetTerm(1);
        }

        protected override bool CustomConfigurationTerms(params object[] parameters)
        {
            // Any count other than two returns false and leaves the dialogue fields as they were.
            if (parameters != null && parameters.Length == 2)
            {
                questIntroductionDialogue = (DialogueComponent[])parameters[0];
                questCompleteDialogue = (DialogueComponent[])parameters[1];
                return true;
            }

            return false;
        }

        public override void OnStartQuest()
        {
            base.OnStartQuest();

            // Subscribes both here and in OnQuestLoaded, because a loaded quest is a new object
            // that has no handler on the static event.
            SubscribeToEvents();

            if (questIntroductionDialogue != null && questIntroductionDialogue.Length > 0)
            {
                PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, questIntroductionDialogue, RunFTU);
            }
        }

        public override void OnQuestLoaded()
        {
            base.OnQuestLoaded();
            SubscribeToEvents();
        }

        public override void OnEndQuest(bool wasCompleted)
        {
            base.OnEndQuest(wasCompleted);

            // Unsubscribes so an ended quest no longer reacts to triggers.
            onQuestTriggerFired -= OnFtuQuestTrigger;

            if (wasCompleted && questCompleteDialogue != null && questCompleteDialogue.Length > 0)
            {
                PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, questCompleteDialogue, null);
            }

            ClearFTU();
        }

        private void SubscribeToEvents()
        {
            // Removing before adding keeps exactly one handler, even if start and load both run.
            onQuestTriggerFired -= OnFtuQuestTrigger;
            onQuestTriggerFired += OnFtuQuestTrigger;
        }

        private void OnFtuQuestTrigger(FTUQuestTrigger trigger)
        {
            // A non-matching trigger leaves complete as it is. If the quest is already complete,
            // any trigger runs ClearFTU again.
            if (trigger == this.trigger)
            {
                complete = true;
                DataChanged();
            }

            if (complete)
            {
                ClearFTU();
            }
        }

        public override string[] GetConditionalStrings()
        {
            return null;
        }

        /// <summary>
        /// Called from gameplay when an event happens. It reaches every subscribed quest, and does
        /// nothing if none are subscribed.
        /// </summary>
        public static void TriggerFTUQuestProgress(FTUQuestTrigger trigger)
        {
            if (onQuestTriggerFired != null)
            {
                onQuestTriggerFired(trigger);
            }
        }

        /// <summary>
        /// Runs as the callback after the intro dialogue. Only GiveCatTreat has a highlight to
        /// show.
        /// </summary>
        private void RunFTU()
        {
            if (!runFTU) { return; }

            if (trigger == FTUQuestTrigger.GiveCatTreat)
            {
                PanelManager.Instance.GetPanel<HUDPanel>().HighlightTreat(true);
            }
        }

        private void ClearFTU()
        {
            if (!runFTU) { return; }

            if (trigger == FTUQuestTrigger.GiveCatTreat)
            {
                PanelManager.Instance.GetPanel<HUDPanel>().HighlightTreat(false);
            }
        }
    }
}
