/*
 * Builds quests that finish when the player reaches a target level. No counter is stored: each
 * time Progress is read, it divides the current player level by the target, so levels gained
 * before the quest started count too. While the quest runs, an observer on the player's level
 * reports each change.
 */
using Newtonsoft.Json;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/LevelUpQuest", fileName = "LevelUpQuestFactory.asset")]
public class LevelUpQuestFactory : KittyQuestFactory
{
    [System.Serializable]
    public class LevelUpQuest : KittyQuest
    {
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1f;
                }

                // Reads 0 while no PlayerLevel instance exists.
                if (PlayerLevel.Instance == null)
                {
                    return 0f;
                }

                // For example, level 6 against a target of 10 gives 0.6, and any level at or above
                // the target gives 1.
                return Mathf.Clamp01((float)PlayerLevel.Instance.Level.Value / (float)numberRequired);
            }
        }

        public override string QuestName => ClassQuestName(GetType().Name);

        public override string QuestHelperInfo => ClassQuestHelperInfo(GetType().Name);

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // The target level comes from the tier range, with its upper bound excluded.
            NumberRequired = UnityEngine.Random.Range(tier.RequiredMin, tier.RequiredMax);

            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            // The singular form is always used, because the text names one target level rather
            // than a count.
            requirementString = pluralStringTerm.GetTerm(1);

            ReplaceRequirementStringTag("{level}", NumberRequired.ToString());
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
            base.OnEndQuest(wasCompleted);

            // Removes the observer that SubscribeToEvents adds.
            PlayerLevel.Instance.Level.RemoveObserver(OnLevelChanged);
        }

        private void SubscribeToEvents()
        {
            // Each start or load adds OnLevelChanged as an observer of the level value.
            PlayerLevel.Instance.Level.AddObserver(OnLevelChanged);
        }

        private void OnLevelChanged()
        {
            // There is nothing to count here; the data change lets Progress be read again from the
            // new level.
            DataChanged(true);
        }

        public override string[] GetConditionalStrings()
        {
            return null;
        }
    }

    public override KittyQuest GenerateQuest()
    {
        // Builds the quest without a CanGenerateQuest check. CommonConfigure runs before Configure
        // reads the tier.
        LevelUpQuest quest = new LevelUpQuest();

        CommonConfigure(quest);

        quest.Configure(QuestRequirements, conditions);

        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is LevelUpQuest;
    }
}
