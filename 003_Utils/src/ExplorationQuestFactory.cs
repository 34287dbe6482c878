/*
 * Builds exploration quests and tracks them while they run. The factory refuses Character-class
 * quests when the player's cat collection holds exactly one cat. Otherwise it creates an
 * ExplorationQuest, applies the shared setup and then the quest's own Configure, which resolves
 * the conditions, picks how many explorations are needed and fills in the requirement text. Once
 * started or reloaded, the quest listens to ExplorationManager. A cat that sets off to a matching
 * location while meeting the cat, trait and interest conditions is remembered, and its return adds
 * one to the count that drives Progress. On ending, the last tracked cat to return is written to
 * the quest blackboard and the handlers are detached.
 */
using UnityEngine;
using System.Collections.Generic;
using TorvaRa;
using Newtonsoft.Json;
using System;

/// <summary>
/// Lets instances of this factory be created as assets from Unity's create menu.
/// </summary>
[CreateAssetMenu(menuName = "KittyKeeper/Quests/ExplorationQuest", fileName = "ExplorationQuestFactory.asset")]
public class ExplorationQuestFactory : KittyQuestFactory
{
    /// <summary>
    /// Handed to the Configure call of each quest this factory generates.
    /// </summary>
    [SerializeField]
    bool allowCharacterFlavour = true;

    public ExplorationQuestFactory() : base()
    {
    }

    /// <summary>
    /// Callers must handle a null result, which comes back whenever the base rules or the
    /// single-cat check forbid a quest. Order matters here: Configure reads the tier, quest class
    /// and quest giver already on the quest, and this method leaves those to the CommonConfigure
    /// step before it.
    /// </summary>
    public override KittyQuest GenerateQuest()
    {
        if (!CanGenerateQuest())
            return null;

        ExplorationQuest quest = new ExplorationQuest();
        CommonConfigure(quest);

        quest.Configure(QuestRequirements, allowCharacterFlavour, conditions);
        
        return quest;
    }

    /// <summary>
    /// Matches any ExplorationQuest, including ones built by other assets of this factory type.
    /// </summary>
    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is ExplorationQuest;
    }
    
    /// <summary>
    /// Adds one rule to the base check. With exactly one cat in the collection, Character-class
    /// quests are refused; any other count, including zero, passes this step.
    /// </summary>
    public override bool CanGenerateQuest(int playerLevel = -1)
    {
        if (!base.CanGenerateQuest(playerLevel))
            return false;

        if (PlayerKitties.Instance.CatCollection.Count == 1 &&
            QuestClass == KittyQuest.QuestClasses.Character)
            return false;

        return true;
    }

    /// <summary>
    /// Conditions of any other type still reach Configure's switch but are skipped there without
    /// effect.
    /// </summary>
    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[] { KittyQuest.KittyQuestCondition.ConditionType.Cat,
                                                                    KittyQuest.KittyQuestCondition.ConditionType.Location,
                                                                    KittyQuest.KittyQuestCondition.ConditionType.PersonalityTrait,
                                                                    KittyQuest.KittyQuestCondition.ConditionType.CatInterests};
    }

    /// <summary>
    /// Runtime quest state, with its private fields saved through both Newtonsoft JSON and Unity
    /// serialization. Empty condition fields act as wildcards: with no assigned cat, location,
    /// trait or interest, any value passes.
    /// </summary>
    [Serializable]
    public class ExplorationQuest : KittyQuest, KittyQuest.IPersonalityConditioned, KittyQuest.ICatInterestConditioned
    {
        [JsonProperty]
        [SerializeField]
        private string locationID;
        [JsonProperty]
        [SerializeField]
        private string personalityTrait;
        [JsonProperty]
        [SerializeField]
        private string catInterest;
        /// <summary>
        /// Number of tracked returns so far; Progress divides it by NumberRequired.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        private int exploreCount;
        /// <summary>
        /// IDs of cats that set off on a qualifying exploration and have not yet returned. The list
        /// is saved, so returns after a reload still count.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        private List<string> trackedCats;

        /// <summary>
        /// ID of the most recent tracked cat to return; written to the blackboard when the quest
        /// ends.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        private string completingCat;

        public ExplorationQuest()
        {
        }

        [JsonIgnore]
        public string LocationID
        {
            get
            {
                return locationID;
            }
        }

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

        /// <summary>
        /// Example: 2 returns out of 3 required gives about 0.67. Returns beyond the target stay
        /// clamped at 1, and a forced completion reports 1 whatever the count.
        /// </summary>
        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                    return 1f;
                return Mathf.Clamp01((float)exploreCount / NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName
        {
            get
            {
                return ClassQuestName(this.GetType().Name);
            }
        }

        /// <summary>
        /// Only one condition is described. A personality trait takes priority over an interest,
        /// and with neither the default text is used. Interests go through the same TranslateTrait
        /// call as traits.
        /// </summary>
        [JsonIgnore]
        public override string QuestHelperInfo
        {
            get
            {
                if (!string.IsNullOrEmpty(personalityTrait))
                    return ClassQuestHelperInfo(this.GetType().Name + "/Personality", KittyManager.Instance.TranslateTrait(personalityTrait));
                else if (!string.IsNullOrEmpty(catInterest))
                    return ClassQuestHelperInfo(this.GetType().Name + "/Interest", KittyManager.Instance.TranslateTrait(catInterest));
                return ClassQuestHelperInfo(this.GetType().Name + "/Default");

            }
        }


        /// <summary>
        /// Runs on a new quest after the shared setup, and later steps depend on earlier ones. The
        /// location fallback reads the current quest giver, the Character-class block may then
        /// replace that giver, and the assigned-cat override of NumberRequired must come after the
        /// random roll.
        /// </summary>
        public void Configure(PluralStringTerm questRequirements, bool allowCharacterFlavour, params KittyQuest.KittyQuestCondition[] conditions)
        {
            // Unity's integer Random.Range excludes the upper bound, so RequiredMin 2 and
            // RequiredMax 5 yield 2, 3 or 4. Max keeps the result at least 1, for example when
            // both bounds are 0.
            NumberRequired = Mathf.Max(1, UnityEngine.Random.Range(tier.RequiredMin, tier.RequiredMax));

            trackedCats = new List<string>();

            exploreCount = 0;

            // Go through conditions
            for (int i = 0; i < conditions.Length; i++)
            {
                switch (conditions[i].Type)
                {
                    case KittyQuest.KittyQuestCondition.ConditionType.Cat:
                        // Cat, trait and interest values pass through ProcessCondition, while a
                        // location value is used as given.
                        assignedCat = ProcessCondition(conditions[i]).Value;
                        break;

                    case KittyQuest.KittyQuestCondition.ConditionType.Location:
                        locationID = conditions[i].Value;
                        // An empty location condition means one is picked here. A character quest
                        // giver supplies its own location; any other giver gets a random
                        // non-island location from the player's location inventory.
                        if (string.IsNullOrEmpty(locationID))
                        {
                            if (QuestGiver.type == KittyQuest.QuestGiverItem.QuestGiverType.Character)
                            {
                                var character = CharacterManager.GetCharacter(QuestGiver.identifier);
                                if (character != null)
                                {
                                    locationID = character.Location;
                                }
                                else
                                {
                                    // When the lookup fails, locationID stays empty, and
                                    // CheckLocationAndCat then accepts any location.
                                    Debug.LogError(string.Format("Unable to find character with quest giver name: {0}", QuestGiver.identifier));
                                }
                            }
                            else
                            {
                                // Island locations are left out of the random pick.
                                List<string> valids = new List<string>();
                                foreach (var item in LocationInventory.Instance.GetItems())
                                    if (LocationManager.Instance.GetLocationWithName(item) as IslandLocationItem == null)
                                        valids.Add(item);
                                locationID = valids.RandomItem();
                            }
                        }
                        break;

                    case KittyQuest.KittyQuestCondition.ConditionType.PersonalityTrait:
                        personalityTrait = ProcessCondition(conditions[i]).Value;
                        break;

                    case KittyQuest.KittyQuestCondition.ConditionType.CatInterests:
                        catInterest = ProcessCondition(conditions[i]).Value;
                        break;
                }
            }

            // For Character-class quests the giver is replaced: an assigned cat becomes the giver,
            // otherwise the character found at the resolved location. With neither, the giver is
            // left unchanged.
            if (questClass == QuestClasses.Character)
            {
                if (!string.IsNullOrEmpty(assignedCat))
                {
                    QuestGiver = new QuestGiverItem()
                    {
                        identifier = assignedCat,
                        type = KittyQuest.QuestGiverItem.QuestGiverType.Cat
                    };
                }
                else if(!string.IsNullOrEmpty(locationID))
                {
                    CharacterItem character = CharacterManager.GetCharacterWithLocationID(locationID);
                    if (character != null)
                    {
                        QuestGiver = new QuestGiverItem()
                        {
                            identifier = character.ID,
                            type = KittyQuest.QuestGiverItem.QuestGiverType.Character
                        };
                    }
                    else
                    {
                        Debug.LogError(string.Format("Unable to Character"));
                    }
                }
            }

            // A quest tied to one cat needs only one exploration, which overrides the random count
            // rolled above.
            if (!string.IsNullOrEmpty(assignedCat))
                NumberRequired = 1;

            GenerateRequirementTerm(questRequirements);
        }

        /// <summary>
        /// Only the form without parameters is supported; passing any parameters only logs an error
        /// and leaves requirementString as it was.
        /// </summary>
        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
            {
                // The plural form is chosen from NumberRequired, so the count must be final before
                // this runs. Configure calls this method as its last step.
                requirementString = pluralStringTerm.GetTerm(NumberRequired);
                ReplaceCountAndCharacterTags(null);

                if (!string.IsNullOrEmpty(assignedCat))
                {
                    var cat = PlayerKitties.Instance.GetKitty(assignedCat);
                    if (cat != null)
                    {
                        ReplaceRequirementStringTag("{cat}", cat.Name);
                    }
                    else
                    {
                        // A cat missing from the player's collection is shown by its raw ID, and
                        // the collection size is logged.
                        ReplaceRequirementStringTag("{cat}", assignedCat);
                        Debug.LogError(string.Format("Unable to locate cat:'{0}' cat count: {1}", assignedCat, PlayerKitties.Instance.CatCollection.Count));
                    }
                }
                if (!string.IsNullOrEmpty(locationID))
                {
                    // The location tag is filled with the raw location ID, not a translated name.
                    ReplaceRequirementStringTag("{location}", locationID);
                }
                if (!string.IsNullOrEmpty(personalityTrait))
                {
                    ReplaceRequirementStringTag("{personality}", KittyManager.Instance.TranslateTrait(personalityTrait));
                }
                if (!string.IsNullOrEmpty(catInterest))
                {
                    ReplaceRequirementStringTag("{interest}", KittyManager.Instance.TranslateTrait(catInterest));
                }
            }
            else
            {
                MKLog.LogError("Requirement String Not Set", "purple");
            }
        }


        public override void OnStartQuest()
        {
            base.OnStartQuest();
            SubscribeToEvents();
        }

        /// <summary>
        /// Loaded quests subscribe again because event handlers are not part of the saved state.
        /// </summary>
        public override void OnQuestLoaded()
        {
            base.OnQuestLoaded();
            SubscribeToEvents();
        }

        public override void OnEndQuest(bool wasCompleted)
        {
            // The blackboard write comes before base.OnEndQuest and happens whether or not the
            // quest was completed. completingCat is still null if no tracked cat ever returned.
            Singleton<KittyQuestManager>.Instance.QuestBlackboard.WriteToBlackboard(BLACKBOARD_LAST_CAT_KEY, completingCat);
            ExplorationManager.Instance.onCatExplorationStart -= OnCatExplore;
            ExplorationManager.Instance.onCatExplorationEnd -= OnCatReturn; base.OnEndQuest(wasCompleted);
        }

        /// <summary>
        /// Removing each handler before adding it keeps a single subscription even when both the
        /// start and load paths run, or when this is called twice.
        /// </summary>
        void SubscribeToEvents()
        {
            ExplorationManager.Instance.onCatExplorationStart -= OnCatExplore;
            ExplorationManager.Instance.onCatExplorationStart += OnCatExplore;
            ExplorationManager.Instance.onCatExplorationEnd -= OnCatReturn;
            ExplorationManager.Instance.onCatExplorationEnd += OnCatReturn;
        }

        void OnCatReturn(CustomKittyAttributes kitty, LocationItem location)
        {            
            // Only cats recorded at departure count, and removing the ID means each departure
            // yields at most one increment. The return location is not checked again.
            if (trackedCats != null && IsCatTracked(kitty.catId))
            {
                trackedCats.Remove(kitty.catId);
                completingCat = kitty.catId;
                exploreCount++;
                DataChanged();
            }
        }

        /// <summary>
        /// A departure is recorded only after the null checks and the full condition check pass. It
        /// counts toward progress only once the cat returns.
        /// </summary>
        void OnCatExplore(CustomKittyAttributes kitty, LocationItem location)
        {           
            if (location == null)
            {
                Debug.LogError("OnCatExplore call made with null location.");
            }
            else if (kitty == null)
            {
                Debug.LogError("OnCatExplore call made with null kitty.");
            }
            else
            {
                bool locationsValid = CheckLocationAndCat(kitty, location);

                if (locationsValid)
                {
                    AddTrackedCat(kitty.catId);
                    DataChanged();
                }
            }
        }

        /// <summary>
        /// Example: with locationID empty and no assigned cat, an owned cat that meets any trait
        /// and interest conditions qualifies at any location.
        /// </summary>
        private bool CheckLocationAndCat(CustomKittyAttributes kitty, LocationItem location)
        {
            bool hasCatMatch = string.IsNullOrEmpty(assignedCat) || kitty.catId == assignedCat;

            bool catValid = IsCatValid(kitty);

            bool locationMatch = string.IsNullOrEmpty(locationID) || location.Id == locationID;

            return hasCatMatch && locationMatch && catValid;
        }

        public override string[] GetConditionalStrings()
        {
            // Show icon if this is a cat quest regardless of cat location
            if (!string.IsNullOrEmpty(assignedCat))
                return new string[] { assignedCat, locationID };
            // Without an assigned cat the array holds only locationID, which can be null or empty
            // if no location was resolved.
            return new string[] { locationID };
        }

        private void AddTrackedCat(string catId)
        {
            if (trackedCats == null)
                trackedCats = new List<string>();
            trackedCats.Add(catId);
        }

        public bool IsCatTracked(string catId)
        {
            if (trackedCats != null)
                return trackedCats.Contains(catId);
            return false;
        }

        /// <summary>
        /// Traits and interests are compared as whole strings, so a cat passes only when its value
        /// equals the condition exactly. Unowned cats never qualify.
        /// </summary>
        public bool IsCatValid(CustomKittyAttributes kitty)
        {
            if (kitty == null || !kitty.owned)
                return false;
            if (!string.IsNullOrEmpty(assignedCat) && kitty.catId != assignedCat)
                return false;
            if (!string.IsNullOrEmpty(personalityTrait) && kitty.personalities != personalityTrait)
                return false;
            if (!string.IsNullOrEmpty(catInterest) && kitty.interests != catInterest)
                return false;
            return true;
        }
    }
}
