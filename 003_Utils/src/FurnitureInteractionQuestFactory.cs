/*
 * Builds quests that count a cat's interactions with furniture. Each quest can be narrowed to one
 * cat, one furniture item, interactions watched in the kitty cam, interactions caused by a player
 * drop, or outdoor rooms. GenerateQuest copies the factory's inspector flags and conditions into
 * the quest through Configure, which also picks the target count and fills in the requirement
 * text. Once the quest starts or loads, it puts one handler on either KittyController's
 * interaction-complete event or its interaction-started event, depending on requireCompletion. It
 * counts each event that passes every filter and removes that same subscription when the quest
 * ends.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/FurnitureInteraction", fileName = "FurnitureInteractionQuestFactory.asset")]
public class FurnitureInteractionQuestFactory : KittyQuestFactory
{
    [SerializeField, Tooltip("If true, generated quests will only complete if player is in KittyCam for the traget cat when interaction completes.")]
    private bool requireObservation;
    [SerializeField, Tooltip("If true, generated quests will only complete if interaction was triggered by player draging cat onto furniture.")]
    private bool requirePlayerTrigger;
    [SerializeField, Tooltip("If set to true, interactions will only count if they take place in one of the garden areas. If false, any area is valid")]
    private bool requireOutdoorLocation;
    /// <summary>
    /// Defaults to true. It decides which KittyController event the quest listens to, and so which
    /// event OnEndQuest must unsubscribe.
    /// </summary>
    [SerializeField, Tooltip( "If true, interaction must complete to be counted. If false, interaction will count the moment it starts.")]
    private bool requireCompletion = true;

    /// <summary>
    /// Unity and Json.NET both serialize every field below, so a loaded quest keeps its count and
    /// filters and subscribes again in OnQuestLoaded.
    /// </summary>
    [System.Serializable]
    public class FurnitureInteractionQuest : KittyQuest
    {
        /// <summary>
        /// Number of matching interactions seen so far; only OnFurnitureInteraction raises it.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private int interactionCount;
        /// <summary>
        /// Shop item id the furniture must carry; an empty value means any furniture matches.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private string furnitureID;
        [SerializeField]
        [JsonProperty]
        private bool requireObservation;
        [SerializeField]
        [JsonProperty]
        private bool requirePlayerTrigger;
        [SerializeField]
        [JsonProperty]
        private bool requireCompletion;
        [SerializeField]
        [JsonProperty]
        private bool requireOutdoor;

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1f;
                }

                // Clamped so extra interactions can't push past full: with NumberRequired 3 and
                // four interactions, 4/3 becomes 1.
                return Mathf.Clamp01((float)interactionCount / (float)NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName => ClassQuestName(GetType().Name);

        [JsonIgnore]
        public override string QuestHelperInfo => ClassQuestHelperInfo(GetType().Name);

        public void Configure(bool requireObservation, bool requirePlayerTrigger, bool requireCompletion, bool requireOutdoor, PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // Random.Range over ints excludes its upper bound, so RequiredMin 2 and RequiredMax 5
            // give 2, 3 or 4. Max keeps the target at least 1, so Progress never divides by zero.
            NumberRequired = Mathf.Max(1, Random.Range(tier.RequiredMin, tier.RequiredMax));
            this.requireObservation = requireObservation;
            this.requirePlayerTrigger = requirePlayerTrigger;
            this.requireCompletion = requireCompletion;
            this.requireOutdoor = requireOutdoor;
            // A cat quest giver is kept. Any other giver is replaced by the same
            // GetRandomQuestGiver(true, false) call that CanGenerateQuest checks for a None
            // result.
            if (QuestGiver.type != QuestGiverItem.QuestGiverType.Cat)
            {
                QuestGiver = GetRandomQuestGiver(true, false);
            }
            if (conditions != null)
            {
                // Only Cat and Furniture conditions are read, matching GetSupportedConditionTypes.
                // Other types are ignored, and a later condition of the same type overwrites an
                // earlier one.
                for (int i = 0; i < conditions.Length; i++)
                {
                    switch (conditions[i].Type)
                    {
                        case KittyQuestCondition.ConditionType.Cat:
                            assignedCat = ProcessCondition(conditions[i]).Value;
                            break;
                        case KittyQuestCondition.ConditionType.Furniture:
                            furnitureID = ProcessCondition(conditions[i]).Value;
                            break;
                    }
                }
            }

            // A quest tied to one cat asks for a single interaction and overrides the random
            // target. This runs before GenerateRequirementTerm so the singular text form is
            // chosen.
            if (!string.IsNullOrEmpty(assignedCat))
            {
                NumberRequired = 1;
            }

            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            // The plural term is picked by the target count. Its tags are then replaced in place
            // on requirementString.
            requirementString = pluralStringTerm.GetTerm(NumberRequired);

            ReplaceCountAndCharacterTags(null, false);

            if (!string.IsNullOrEmpty(assignedCat))
            {
                ReplaceRequirementStringTag("{cat}", PlayerKitties.Instance.GetKitty(assignedCat).Name);
            }
            if (!string.IsNullOrEmpty(furnitureID))
            {
                // The {furniture} tag takes the name of the shop item whose ItemId equals
                // furnitureID.
                ReplaceRequirementStringTag("{furniture}", ItemManager.Instance.ShopItems.SingleOrDefault(x => x.ItemId == furnitureID).ItemName);
            }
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

        /// <summary>
        /// Unsubscribes the same event that SubscribeToEvents chose; they match because
        /// requireCompletion is saved with the quest.
        /// </summary>
        public override void OnEndQuest(bool wasCompleted)
        {
            if (requireCompletion)
            {
                KittyController.onFurnitureInteractionComplete -= OnFurnitureInteraction;
            }
            else
            {
                KittyController.onFurnitureInteractionStarted -= OnFurnitureInteraction;
            }

            base.OnEndQuest(wasCompleted);
        }

        private void SubscribeToEvents()
        {
            // Removing before adding keeps a single subscription when both OnStartQuest and
            // OnQuestLoaded run, or when the quest loads again. Removing a handler that isn't
            // attached does nothing in C#.
            if (requireCompletion)
            {
                KittyController.onFurnitureInteractionComplete -= OnFurnitureInteraction;
                KittyController.onFurnitureInteractionComplete += OnFurnitureInteraction;
            }
            else
            {
                KittyController.onFurnitureInteractionStarted -= OnFurnitureInteraction;
                KittyController.onFurnitureInteractionStarted += OnFurnitureInteraction;
            }
        }

        private void OnFurnitureInteraction(KittyController kitty, FurnitureItem furniture)
        {
            // Each test passes when its requirement is unset. So a quest with no cat, no furniture
            // and every flag off counts each interaction of the chosen event.
            bool assignedCatMatches = string.IsNullOrEmpty(assignedCat) || kitty.Attributes.catId == assignedCat;
            bool furnitureMatches = string.IsNullOrEmpty(furnitureID) || furniture.Data.ItemId == furnitureID;
            // Observation means the kitty cam is showing this same controller at the moment the
            // event fires.
            bool observationConditionMatches = !requireObservation || MasterCamera.Instance.CurrentKittyCamKitty == kitty;
            bool playerTriggerConditionMatches = !requirePlayerTrigger || kitty.InteractionCausedByPlayerDrop;
            bool outdoorConditionMatches = !requireOutdoor || kitty.Room.IsOutsideRoom;

            if(assignedCatMatches && furnitureMatches && observationConditionMatches && playerTriggerConditionMatches && outdoorConditionMatches)
            {
                // The count may go past NumberRequired; Progress clamps it.
                interactionCount++;

                DataChanged(true);
            }
        }

        /// <summary>
        /// Returns the cat id and then the furniture id, each only when set, so the array holds
        /// zero to two entries.
        /// </summary>
        public override string[] GetConditionalStrings()
        {
            List<string> conditions = new List<string>();
            if (!string.IsNullOrEmpty(assignedCat))
            {
                conditions.Add(assignedCat);
            }
            if (!string.IsNullOrEmpty(furnitureID))
            {
                conditions.Add(furnitureID);
            }

            return conditions.ToArray();
        }
    }

    public override KittyQuest GenerateQuest()
    {
        // Returns null instead of a quest while generation isn't possible.
        if(!CanGenerateQuest())
        {
            return null;
        }

        FurnitureInteractionQuest quest = new FurnitureInteractionQuest();

        // CommonConfigure runs first, because Configure reads tier and QuestGiver from the quest.
        CommonConfigure(quest);

        quest.Configure(requireObservation, requirePlayerTrigger, requireCompletion, requireOutdoorLocation, QuestRequirements, conditions);

        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is FurnitureInteractionQuest;
    }

    public override bool CanGenerateQuest(int playerLevel = -1)
    {
        if(!base.CanGenerateQuest(playerLevel))
        {
            return false;
        }

        // Generation is refused when this call finds no available giver, the same call Configure
        // relies on to replace a non-cat giver.
        if (KittyQuest.GetRandomQuestGiver(true, false).type == KittyQuest.QuestGiverItem.QuestGiverType.None)
        {
            return false;
        }

        // With an outdoor requirement, generation also needs at least one renovated room flagged
        // as outside.
        if (requireOutdoorLocation)
        {
            bool foundOutdoor = false;

            foreach (RoomManager room in HouseController.Instance.RoomsRenovated)
            {
                if (room.IsOutsideRoom)
                {
                    foundOutdoor = true;
                    break;
                }
            }

            if (!foundOutdoor)
            { 
                return false;
            }        
        }

        return true;
    }

    /// <summary>
    /// Lists exactly the condition types that Configure reads.
    /// </summary>
    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[] { KittyQuest.KittyQuestCondition.ConditionType.Cat, KittyQuest.KittyQuestCondition.ConditionType.Furniture };
    }
}
