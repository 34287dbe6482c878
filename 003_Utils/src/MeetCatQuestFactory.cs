/*
 * Builds quests that count how many new cats the player meets. Meetings reach the quests through a
 * private static event. Other code calls the static NewCatMet, which raises it. Every quest that
 * has started or loaded and not yet ended holds one handler on it. Each call adds one to the count
 * of every subscribed quest, whichever cat was met.
 */
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/MeetCatQuest", fileName = "MeetCatQuestFactory.asset")]
public class MeetCatQuestFactory : KittyQuestFactory
{
    [System.Serializable]
    public class MeetCatQuest : KittyQuest
    {
        /// <summary>
        /// Cats met since Configure reset the count; saved with the quest.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private int catsMet;

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1f;
                }

                // For example, 2 cats met against a target of 4 reads 0.5.
                return Mathf.Clamp01((float)catsMet / (float)NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName => ClassQuestName(GetType().Name);

        [JsonIgnore]
        public override string QuestHelperInfo => ClassQuestHelperInfo(GetType().Name);

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // Upper bound is excluded, as in the other factories, and the target is at least one,
            // so progress is always defined.
            NumberRequired = Mathf.Max(1, UnityEngine.Random.Range(tier.RequiredMin, tier.RequiredMax));
            // A new quest starts at zero. OnQuestLoaded doesn't reset the count, so a loaded quest
            // resumes its saved value.
            catsMet = 0;
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);

            ReplaceCountAndCharacterTags(null, false);
        }

        public override void OnStartQuest()
        {
            base.OnStartQuest();

            SubscribeToEvents();
        }

        public override void OnQuestLoaded()
        {
            base.OnQuestLoaded();

            SubscribeToEvents();
        }

        public override void OnEndQuest(bool wasCompleted)
        {
            // Removes this quest's handler so that an ended quest stops counting.
            onNewCatMet -= OnNewCatMet;

            base.OnEndQuest(wasCompleted);
        }

        private void SubscribeToEvents()
        {
            // Removing before adding keeps exactly one handler per quest on the shared static
            // event across start and load.
            onNewCatMet -= OnNewCatMet;
            onNewCatMet += OnNewCatMet;
        }

        private void OnNewCatMet(CustomKittyAttributes kitty)
        {
            // Counts each meeting, whichever cat it was.
            catsMet++;
            DataChanged(true);
        }

        public static void NewCatMet(CustomKittyAttributes kitty)
        {
            // Raising the event while no quest is subscribed does nothing.
            if(onNewCatMet != null)
            {
                onNewCatMet(kitty);
            }
        }

        private delegate void MeetCatDelegate(CustomKittyAttributes kitty);
        /// <summary>
        /// The event is static, so one event serves all quests; each instance's handler is a
        /// separate subscription.
        /// </summary>
        private static event MeetCatDelegate onNewCatMet;

        public override string[] GetConditionalStrings()
        {
            return null;
        }
    }

    public override KittyQuest GenerateQuest()
    {
        // Returns null instead of a quest while generation isn't possible.
        if (CanGenerateQuest() == false)
        {
            return null;
        }

        MeetCatQuest quest = new MeetCatQuest();

        CommonConfigure(quest);

        quest.Configure(QuestRequirements, conditions);

        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is MeetCatQuest;
    }
}
