/*
 * Builds and runs quests that count cats the player adds to their collection, optionally limited
 * to one personality trait and one interest. GenerateQuest returns null when CanGenerateQuest
 * fails; otherwise it applies shared setup, then Configure, which picks a random required count,
 * reads the conditions and builds the requirement text. Once started or loaded, the quest listens
 * to the add-to-collection events of three UI sources. Each matching cat raises the count and
 * records its id. On end, the last matching cat's id is written to the quest blackboard and the
 * handlers are removed.
 */
using UnityEngine;
using TorvaRa;
using System;
using Newtonsoft.Json;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/AddCatToCollection", fileName = "AddCatToCollectionQuestFactory.asset")]
public class AddCatToCollectionQuestFactory : KittyQuestFactory
{
    public override KittyQuest GenerateQuest()
    {
        // Callers must handle a null quest when generation is not allowed.
        if (!CanGenerateQuest())
        {
            return null;
        }

        var result = new AddCatToCollectionQuest();
        // Shared setup runs before Configure, which reads tier to pick the required count.
        CommonConfigure(result);
        result.Configure(QuestRequirements, conditions);

        return result;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is AddCatToCollectionQuest;
    }

    /// <summary>
    /// These are the two condition types that Configure's switch handles; conditions of any other
    /// type fall through it and are ignored.
    /// </summary>
    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.PersonalityTrait,
            KittyQuest.KittyQuestCondition.ConditionType.CatInterests
        };
    }

    [Serializable]
    public class AddCatToCollectionQuest : KittyQuest, KittyQuest.IPersonalityConditioned, KittyQuest.ICatInterestConditioned
    {

        /// <summary>
        /// Serialized for both Unity and JSON so the running count survives save and load.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        private int catsAdded;

        [SerializeField]
        [JsonProperty]
        private string personalityTrait;

        [JsonProperty]
        [SerializeField]
        private string catInterest;

        /// <summary>
        /// Id of the most recent matching cat; each match overwrites it.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        private string completingCat;

        [JsonIgnore]
        public string PersonalityTrait
        {
            get
            {
                return personalityTrait;
            }
        }

        [JsonIgnore]
        public string CatInterest
        {
            get
            {
                return catInterest;
            }
        }

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                // A forced completion reports full progress whatever the count.
                if (forceComplete)
                {
                    return 1f;
                }
                // The float casts avoid integer division, so 3 of 5 gives 0.6, and an overshoot
                // such as 7 of 5 clamps to 1.
                return Mathf.Clamp01((float)catsAdded / (float)numberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName
        {
            get
            {
                return ClassQuestName(GetType().Name);
            }
        }

        [JsonIgnore]
        public override string QuestHelperInfo
        {
            get
            {
                return ClassQuestHelperInfo(GetType().Name);
            }
        }

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // NumberRequired must be set here because GenerateRequirementTerm picks the plural
            // form from it.
            NumberRequired = UnityEngine.Random.Range(tier.RequiredMin, tier.RequiredMax);
            // If two conditions share a type, the later one overwrites the earlier value.
            for (var i = 0; i < conditions.Length; i++)
            {
                switch (conditions[i].Type)
                {
                    case KittyQuestCondition.ConditionType.PersonalityTrait:
                        personalityTrait = ProcessCondition(conditions[i], false).Value;
                        break;
                    case KittyQuestCondition.ConditionType.CatInterests:
                        catInterest = ProcessCondition(conditions[i], false).Value;
                        break;
                }
            }
            // Built after the conditions are read so the trait and interest tags can be filled in.
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();

            // With no trait condition this step is skipped, and any {personality} tag is left as
            // it is.
            if (!string.IsNullOrEmpty(personalityTrait))
            {
                ReplaceRequirementStringTag("{personality}", KittyManager.Instance.TranslateTrait(personalityTrait));
            }

            if (!string.IsNullOrEmpty(catInterest))
            {
                // Interests are also translated through TranslateTrait.
                ReplaceRequirementStringTag("{interest}", KittyManager.Instance.TranslateTrait(catInterest));
            }
        }

        public override void OnStartQuest()
        {
            base.OnStartQuest();
            // Subscribing on both the start and the load path covers a new quest and one restored
            // from a save.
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
            //save our completing cat for any future cat dialogue that might need special treatment
            Singleton<KittyQuestManager>.Instance.QuestBlackboard.WriteToBlackboard(BLACKBOARD_LAST_CAT_KEY, completingCat);
            // Unsubscribing stops an ended quest from counting more cats.
            ProfilePanel.onCatAddedToCollection -= OnCatAddedToCollection;
            UnlockSpecialPanel.onCatAddedToCollection -= OnCatAddedToCollection;
            RoomCountPopup.onCatAddedToCollection -= OnCatAddedToCollection;

        }

        private void SubscribeToEvents()
        {
            // Removing before adding keeps one handler per event even if both start and load run,
            // so one cat is not counted twice.
            ProfilePanel.onCatAddedToCollection -= OnCatAddedToCollection;
            ProfilePanel.onCatAddedToCollection += OnCatAddedToCollection;
            UnlockSpecialPanel.onCatAddedToCollection -= OnCatAddedToCollection;
            UnlockSpecialPanel.onCatAddedToCollection += OnCatAddedToCollection;
            RoomCountPopup.onCatAddedToCollection -= OnCatAddedToCollection;
            RoomCountPopup.onCatAddedToCollection += OnCatAddedToCollection;
        }

        private void OnCatAddedToCollection(CustomKittyAttributes kitty)
        {
            // Cats that fail the trait or interest filter are ignored entirely.
            if (IsCatValid(kitty))
            {
                completingCat = kitty.catId;
                catsAdded++;
                // Reports the change only after both the id and the count have been updated.
                DataChanged();
            }
        }

        public override string[] GetConditionalStrings()
        {
            return null;
        }

        public bool IsCatValid(CustomKittyAttributes kitty)
        {
            if (kitty == null)
            {
                return false;
            }
            // An empty condition accepts any cat; otherwise the cat's value must equal the
            // condition string exactly.
            if (!string.IsNullOrEmpty(personalityTrait) && kitty.personalities != personalityTrait)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(catInterest) && kitty.interests != catInterest)
            {
                return false;
            }
            return true;
        }
    }
}
