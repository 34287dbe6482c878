/*
 * Defines the shared base for the game's serializable quests: identity, quest giver, required
 * count, reward tier, seen and force-complete flags, and the text shown for the requirement. A
 * subclass is set up by CommonConfigure and OnStartQuest when first created. After loading,
 * OnQuestLoaded finds the quest's factory, lets the subclass build its requirement term and custom
 * settings, and then refreshes the reward tier from that factory. The displayed requirement text
 * is the translated term, passed through keyword replacements that subclasses register through
 * ReplaceRequirementStringTag. Completion claims the tier's rewards and reports analytics, and
 * every flag change is reported to the quest manager so it can save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using TorvaRa.Quests;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public abstract class KittyQuest : IQuest
{
    /// <summary>
    /// Callback for ProcessPreClaim; the default implementation invokes it at once with true.
    /// </summary>
    public delegate void PreClaimDelegate(bool completeClaim);
    public enum QuestClasses
    {
        FTU,
        Quick,
        Character,
        Daily
    }

    /// <summary>
    /// Written to JSON but hidden from Unity serialization; set only in CommonConfigure.
    /// </summary>
    [JsonProperty] private string questFactoryID;

    [JsonIgnore]
    public string QuestFactoryID
    {
        get { return questFactoryID; }
    }

    /// <summary>
    /// False for both null and empty IDs.
    /// </summary>
    [JsonIgnore] public bool HasQuestFactoryID { get { return !String.IsNullOrEmpty(questFactoryID); } }

    [JsonIgnore]
    public string GeneratedQuestID
    {
        // Concatenates the class name and the title with no separator, so a Daily quest titled "X"
        // yields "DailyX".
        get { return questClass.ToString() + questTitle; }
    }

    /// <summary>
    /// Not saved; GenerateQuestData fills it on every load, and GenerateRequirementString,
    /// CustomConfiguration and LoadTierDataFromFactory all return false while it is null.
    /// </summary>
    [JsonIgnore] private KittyQuestFactory originalFactory;

    protected KittyQuestFactory OriginalFactory
    {
        get { return originalFactory; }
    }

    public const string BLACKBOARD_LAST_CAT_KEY = "LastQuestCat";

    [SerializeField]
    [JsonProperty]
    protected QuestClasses questClass;
    
    [JsonIgnore]
    public QuestClasses QuestClass
    {
        get { return questClass; }
        set { questClass = value; }
    }

    [SerializeField]
    [JsonProperty]
    protected string questTitle;

    [JsonIgnore]
    public string QuestTitle
    {
        get { return questTitle; }
    }
    
    [SerializeField]
    [JsonProperty]
    protected QuestGiverItem questGiver;

    [JsonIgnore]
    public QuestGiverItem QuestGiver
    {
        get { return questGiver; }
        set { questGiver = value; }
    }

    [Serializable]
    public struct QuestGiverItem
    {
        public enum QuestGiverType
        {
            None,
            Character,
            Cat
        }
        public QuestGiverType type;
        public string identifier;

        public QuestGiverItem(QuestGiverType type, string identifier)
        {
            this.type = type;
            this.identifier = identifier;
        }

        public static QuestGiverItem NONE = new QuestGiverItem()
        {
            type = QuestGiverType.None,
            identifier = string.Empty
        };
    }

    [SerializeField]
    [JsonProperty]
    protected int numberRequired;

    [JsonIgnore]
    public int NumberRequired
    {
        get { return numberRequired; }
        set { numberRequired = value; }
    }


    [Tooltip("This stores Terms for later translation")]
    [JsonProperty, SerializeField]
    protected string requirementString;

    [JsonIgnore]
    public string RequirementString
    {
        get
        {
            // Translation runs first, so replacements act on translated text; PostTranslationFixes
            // then runs on the fully substituted result.
            return PostTranslationFixes(DoKeywordReplacement(Translation.Get(requirementString)));
        }
    }

    private Dictionary<string, string> requirementStringKeywordReplacements;
    /// <summary>
    /// Created lazily on first access so callers never see null. It has no serialization
    /// attributes.
    /// </summary>
    private Dictionary<string, string> RequirementStringKeywordReplacements
    {
        get
        {
            if (requirementStringKeywordReplacements == null)
            {
                requirementStringKeywordReplacements = new Dictionary<string, string>();
            }
            return requirementStringKeywordReplacements;
        }
    }

    [JsonIgnore]
    public DialogueComponent GetDialogueFromRequirementString
    {
        get
        {
            
            // The text is the finished, translated string, while term keeps the raw
            // requirementString term.
            DialogueComponent dialogue = new DialogueComponent()
            {
                text = RequirementString,
                term = RequirementTerm
            };
            
            // Each stored key/value pair is copied into the dialogue as a keyword; with no pairs
            // nothing is attached and only an error is logged.
            if (RequirementStringKeywordReplacements.Count > 0)
            {
                List<Translation.KeyWordReplacement> kwList = new List<Translation.KeyWordReplacement>();

                foreach (var pair in RequirementStringKeywordReplacements)
                {
                    kwList.Add(new Translation.KeyWordReplacement()
                    {
                        key = pair.Key,
                        value = pair.Value
                    });
                }

                if (kwList != null && kwList.Count > 0)
                {
                    dialogue.AddKeywords(kwList.ToArray());
                }
            }
            else
            {
                Debug.LogError("No keyword replacements");
            }
            return dialogue;
        }
    }
        
    /// <summary>
    /// Subclasses must set requirementString from the factory's requirements here;
    /// GenerateRequirementString treats an empty result as failure.
    /// </summary>
    protected abstract void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters);
    public abstract string[] GetConditionalStrings();

    protected void AddKeywordReplacement(string key, string value)
    {
        // The indexer overwrites an existing key, so a later value for the same tag replaces the
        // earlier one.
        RequirementStringKeywordReplacements[key] = value;
    }

    protected string DoKeywordReplacement(string stringToModify)
    {
        var modifiedString = stringToModify;
        // Each pair is a plain substring replacement in dictionary order, e.g. "{count}"→"5" turns
        // "Collect {count}" into "Collect 5".
        foreach (var pair in RequirementStringKeywordReplacements)
        {
            // Pairs with an empty value are skipped, so their tag stays in the text.
            if (!String.IsNullOrEmpty(pair.Value))
            {
                modifiedString = modifiedString.Replace(pair.Key, pair.Value);
            }
        }
        return modifiedString;
    }
    
    private string PostTranslationFixes(string stringToFix)
    {
        var modifiedString = stringToFix;

        // Applies only to Character quests while the story chain singleton exists and reports
        // StoryChainActive.
        bool characterQuestInMayorsTour = questClass == QuestClasses.Character && Singleton<StoryChainController>.Instance != null && Singleton<StoryChainController>.Instance.StoryChainActive;
        // Matches one quest title and text starting with "Donate 100", then replaces every "100"
        // in the string with "10".
        if (characterQuestInMayorsTour && questTitle.Equals("ParkingLotPatchUp_4") && modifiedString.StartsWith("Donate 100"))
        {
            modifiedString = modifiedString.Replace("100", "10");
        }

        return modifiedString;
    }
    
    [SerializeField]
    [JsonProperty] protected int levelQuestAcquired = -1;

    [JsonIgnore]
    public string RequirementTerm
    {
        get { return requirementString; }
    }
    [SerializeField]
    [JsonProperty]
    protected string assignedCat;

    [JsonIgnore]
    public string AssignedCat { get { return assignedCat; } }
    [JsonProperty, SerializeField]
    protected KittyQuestTier tier;

    [JsonIgnore]
    public KittyQuestTier Tier { get { return tier; } }
    
    /// <summary>
    /// Public field with no JSON attribute; set by CommonConfigure.
    /// </summary>
    public KittyQuestSkippable.Skippable CanSkipOnClaim;
    
    //Age at start of quest, used to determine progress in this journey.
    [SerializeField]
    [JsonProperty]
    protected int questPlayerAgeOnStart;
    [SerializeField]
    [JsonProperty]
    protected int questPlayerSessionCountOnStart;
    [SerializeField, JsonProperty]
    protected bool forceComplete;
    [JsonIgnore]
    public bool ForceComplete
    {
        get { return forceComplete; }
        // Unlike Seen, this reports a change even when the value is the same.
        set
        {
            forceComplete = value;
            DataChanged();
        }
    }

    [JsonIgnore]
    public abstract float Progress { get; }
    [JsonIgnore]
    public abstract string QuestName { get; }
    [JsonIgnore]
    public abstract string QuestHelperInfo { get; }
    [SerializeField]
    [JsonProperty]
    private bool seen;

    [JsonIgnore]
    public bool Seen
    {
        get { return seen; }
        set
        {
            // Only a real change is written and reported to the manager.
            if (seen != value)
            {
                seen = value;
                DataChanged();
            }
        }
    }


    protected string ClassQuestName(string className)
    {
        // The class name is substituted into the key pattern, so each quest class has its own name
        // entry.
        return Translation.Get("QuestFactory/{0}/QuestName", className);
    }

    protected string ClassQuestHelperInfo(string className, params object[] parameters)
    {
        // Without parameters the translated text is returned unformatted, so braces in it never
        // reach string.Format.
        if (parameters == null || parameters.Length == 0)
        {
            return Translation.Get("QuestFactory/{0}/QuestHelperInfo", className);
        }
        return string.Format(Translation.Get("QuestFactory/{0}/QuestHelperInfo", className), parameters);
    }

    [JsonIgnore]
    public long QuestSlotID
    {
        // The slot comes from the quest class alone, so quests of the same class share a slot ID.
        get { return KittyQuestManager.GetQuestSlotID(QuestClass); }
    }
    [JsonIgnore]
    public virtual bool IsComplete
    {
        // Subclasses may override; by default a Progress value of 1 or more counts as complete.
        get { return Progress >= 1; }
    }
    [JsonIgnore]
    public bool ShowNotification
    {
        get
        {
            bool value = true;
            // Comparing with the local true is the same as testing IsComplete: the result is true
            // when the quest is unseen or complete.
            return !Seen || IsComplete == value;
        }
    }

    #region String Terms

    protected string GetDonationMessageTerm(string className)
    {
        return Translation.Get("QuestFactory/{0}/Donate/Message", className);
    }

    protected string GetDeficitMessageTerm(string className)
    {
        return Translation.Get("QuestFactory/{0}/Deficit/Message", className);
    }

    #endregion
    
    /// <summary>
    /// Resets seen and sets the requirement text to a placeholder that subclasses are expected to
    /// replace.
    /// </summary>
    public void CommonConfigure(QuestClasses questClass, string questTitle, KittyQuestTier tier, KittyQuestSkippable.Skippable canSkipOnClaim, string questFactoryID, int levelQuestAcquired)
    {
        this.questFactoryID = questFactoryID;
        seen = false;
        this.levelQuestAcquired = levelQuestAcquired;
        this.tier = tier;
        this.questClass = questClass;
        this.questTitle = questTitle;
        requirementString = "[REQUIREMENT STRING NOT SET]";
        this.CanSkipOnClaim = canSkipOnClaim;
        // Works on the tier field itself, so the copied reward and its random hardware items are
        // stored in this quest.
        this.tier.PrepareRewards();
    }

    public virtual void OnStartQuest()
    {
        if (QuestClass == QuestClasses.Character && QuestGiver.type == QuestGiverItem.QuestGiverType.None)
        {
            Debug.LogError("Character quest not assigned a Questgiver! " + this.GetType().Name);
        }
        // These snapshots are subtracted in the analytics methods, e.g. starting on day 3 and
        // completing on day 7 reports quest_age_days 4.
        questPlayerAgeOnStart = MKAnalytics.SessionManager.DaysPlayed;
        questPlayerSessionCountOnStart = MKAnalytics.SessionManager.SessionCount;
    }

    public virtual void OnQuestLoaded()
    {
        GenerateQuestData();
    }

    private void GenerateQuestData()
    {
        // The factory must be found before the next steps, since all of them read originalFactory.
        originalFactory = KittyQuestFactory.FindFactory(this);
        // && short-circuits, so custom configuration runs only if the requirement string
        // succeeded, and the tier refresh runs only if both succeed.
        if (this.GenerateRequirementString() && this.CustomConfiguration())
        {
            if (!LoadTierDataFromFactory())
            {
                // On failure the tier read from the save stays in use.
                Debug.Log("failed to Load Tier Data From Factory. Using Quest Save Data.");
            }
        }
        else
        {
            MKLog.LogError("Quest Generation Unsuccessful, consider replacing quest", "purple");
        }
    }

    protected virtual bool GenerateRequirementString()
    {
        if (originalFactory == null)
        {
            return false;
        }

        // The subclass receives the factory's requirement terms and is expected to write
        // requirementString.
        GenerateRequirementTerm(originalFactory.QuestRequirements);
        if (String.IsNullOrEmpty(requirementString))
        {
            return false;
        }
        return true;
    }

    protected bool CustomConfiguration()
    {
        if (originalFactory == null)
        {
            return false;
        }
        // Hands the factory's parameters to the virtual hook, which by default accepts them.
        return CustomConfigurationTerms(originalFactory.GetCustomConfigurationParameters);
    }

    protected virtual bool CustomConfigurationTerms(params object[] parameters)
    {
        return true;
    }

    protected bool LoadTierDataFromFactory()
    {
        if (originalFactory == null)
        {
            return false;
        }

        if (levelQuestAcquired <= -1)
        {
            return false;
        }

        // Keeps the saved tier so its hardware item IDs can be carried into the new tier.
        KittyQuestTier originalTier = tier;

        // The tier is chosen by the level recorded when the quest was acquired, not by the current
        // level.
        tier = originalFactory.GetTier(levelQuestAcquired);
        tier.PrepareRewards();

        // Hardware rewards keep the saved item at the same index. Indices past the end of the
        // saved list get a random item: with 2 saved rewards and 3 new ones, slots 0 and 1 keep
        // their saved items and slot 2 is randomized.
        for (int i = 0; i < tier.Reward.Rewards.Count; i++)
        {
            Reward.QuestReward reward = tier.Reward.Rewards[i];

            if (i < originalTier.Reward.Rewards.Count)
            {
                if (reward.type == Reward.CurrencyTypes.Hardware)
                {
                    reward.itemId = originalTier.Reward.Rewards[i].itemId;
                }
            }
            else
            {
                if (reward.type == Reward.CurrencyTypes.Hardware)
                {
                    reward.itemId = Reward.QuestReward.GetRandomHardwareItem();
                }
            }
            // The edited entry is assigned back to the list at the same index.
            tier.Reward.Rewards[i] = reward;
        }

        return true;
    }

    /// <summary>
    /// Shared by all quests: a caller can set it before a completion to choose where claimed
    /// rewards animate from.
    /// </summary>
    public static Vector3? particleStormOrigin;
 
    
    public virtual void OnEndQuest(bool wasCompleted)
    {
        if (wasCompleted)
        {
            if (!particleStormOrigin.HasValue)
            {
                // Defaults to the screen centre, e.g. (960, 540, 0) on a 1920×1080 screen.
                particleStormOrigin = new Vector3(Screen.width, Screen.height, 0) * 0.5f;
            }

            for (int i = 0; i < tier.Reward.Rewards.Count; ++i)
            {
                // Every reward in the tier is claimed with the same origin.
                tier.Reward.Claim(i, particleStormOrigin.Value, true);
            }


            // Cleared after use so the next completion falls back to the centre unless an origin
            // is set again.
            particleStormOrigin = null;

            SendCompleteAnalytics();
        }
    }

    /// <summary>
    /// The condition is a struct passed by value, so callers must use the returned copy; types not
    /// handled below come back unchanged.
    /// </summary>
    protected KittyQuestCondition ProcessCondition(KittyQuestCondition condition, bool allowQuestGiverValue = false)
    {
        switch (condition.Type)
        {
            case KittyQuestCondition.ConditionType.Cat:
                // The stored value may be the blackboard key instead of a cat ID; it is then
                // replaced by the last cat recorded on the quest blackboard.
                if (condition.Value == BLACKBOARD_LAST_CAT_KEY)
                {
                    condition.Value = Singleton<KittyQuestManager>.Instance.QuestBlackboard.TryReadFromBlackboard(BLACKBOARD_LAST_CAT_KEY, false);
                }

                if (String.IsNullOrEmpty(condition.Value))
                {
                    //can be even null QuestGiver.identifier
                    if (QuestGiver.type == QuestGiverItem.QuestGiverType.Cat)
                    {
                        condition.Value = QuestGiver.identifier;
                    }
                    else
                    {
                        // Falls back to a random owned Common cat when the quest giver is not a
                        // cat.
                        condition.Value = PlayerKitties.Instance.GetCollectionWithRarity(KittyController.Rarity.Common).RandomItem().catId;
                    }
                }
                break;

            case KittyQuestCondition.ConditionType.Furniture:
                if (string.IsNullOrEmpty(condition.Value))
                {
                    var itemIdList = new List<ShopItem>();
                    // Prefers the furniture in the room of the assigned cat, if that cat is in the
                    // house and its room is found.
                    if (!string.IsNullOrEmpty(assignedCat))
                    {
                        CustomKittyAttributes katAttributes = PlayerKitties.Instance.CatCollectionInHouse.SingleOrDefault(x => x.catId == assignedCat);
                        if (katAttributes != null)
                        {
                            var room = HouseController.Instance.GetRoom(katAttributes.roomNumber);
                            if (room != null)
                            {
                                foreach (var item in room.RoomFurniture.LoadedItems)
                                {
                                    itemIdList.Add((ShopItem)item.Data);
                                }
                            }
                        }
                    }

                    if (itemIdList.Count == 0)
                    {
                        // Used when there is no assigned cat, the cat or room is not found, or the
                        // room holds no furniture.
                        itemIdList = ItemManager.Instance.AllPurchasableItems();
                    }
                    // The value stays empty when even the purchasable list is empty.
                    if (itemIdList.Count > 0)
                        condition.Value = itemIdList.RandomItem().ItemId;
                }
                break;

            case KittyQuestCondition.ConditionType.PersonalityTrait:
                if (string.IsNullOrEmpty(condition.Value))
                {
                    // Only Common cats in the house are candidates; the trait string of a random
                    // one becomes the condition value.
                    var katList = new List<CustomKittyAttributes>();

                    foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.CatCollectionInHouse)
                    {
                        if (kitty.rarity == KittyController.Rarity.Common)
                        {
                            katList.Add(kitty);
                        }
                    }
                    condition.Value = katList.RandomItem().personalities;
                }
                break;
            case KittyQuestCondition.ConditionType.CatInterests:
                if (string.IsNullOrEmpty(condition.Value))
                {
                    // Same selection as the personality case, but the cat's interests string is
                    // taken.
                    var katList = new List<CustomKittyAttributes>();

                    foreach (CustomKittyAttributes kitty in PlayerKitties.Instance.CatCollectionInHouse)
                    {
                        if (kitty.rarity == KittyController.Rarity.Common)
                        {
                            katList.Add(kitty);
                        }
                    }
                    condition.Value = katList.RandomItem().interests;
                }
                break;
        }
        return condition;
    }

    public virtual void ProcessPreClaim(PreClaimDelegate onComplete)
    {
        // Subclasses can override this to run extra steps before claiming; this version signals a
        // complete claim immediately.
        onComplete(true);
    }

    public void ProcessClaimMessage(DialoguePanel.DialogueCompleteDelegate onComplete)
    {
        // A reward dialogue is shown only for Character quest givers whose tier has dialogue text;
        // in every other branch onComplete is called directly.
        if (QuestGiver.type == QuestGiverItem.QuestGiverType.Character && tier.Reward.RewardDialogue.HasText)
        {
            DialoguePanel dPanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
            CharacterItem characterItem = CharacterManager.GetCharacter(questGiver.identifier);
            // When the character cannot be found, onComplete is called without a dialogue.
            if (characterItem != null)
            {
                // onComplete is handed to the panel instead of being called here.
                dPanel.ShowDialogue(characterItem.DialogueCharacter, tier.Reward.RewardDialogue, onComplete, false);
            }
            else
            {
                onComplete();
            }
        }
        else
        {
            onComplete();
        }
    }

    protected void DataChanged(bool requiresSave = true)
    {
        // A quest left from a scene that has gone (a level observer during a remote data replace) has no manager.
        if (Singleton<KittyQuestManager>.Instance != null)
            Singleton<KittyQuestManager>.Instance.OnQuestDataChanged(requiresSave);
    }

    protected void ReplaceRequirementStringTag(string tag, string value, bool updateName = false, string oldName = null)
    {
        // No replacement is recorded while requirementString is null or empty.
        if (!string.IsNullOrEmpty(requirementString))
        {
            AddKeywordReplacement(tag, value);
            if (updateName && oldName != null)
            {
                // Also maps the old name text to the new value, so text that contains the old name
                // literally is updated as well.
                AddKeywordReplacement(oldName, value);
            }
        }
    }

    protected static bool MainRoomsUnlocked()
    {
        // True only when all four named rooms are renovated; && stops at the first one that is
        // not.
        return HouseController.Instance.GetRenovatedRoom(HouseController.Instance.LivingRoomR01Identifier) &&
               HouseController.Instance.GetRenovatedRoom(HouseController.Instance.MasterBedroomR02Identifier) &&
               HouseController.Instance.GetRenovatedRoom(HouseController.Instance.TerracedGardenFY02Identifier) &&
               HouseController.Instance.GetRenovatedRoom(HouseController.Instance.BallroomR04Identifier);
    }

    /// <summary>
    /// Modifies the list passed in: cat givers that are not in the player's collection, or that are
    /// Hero rarity, are removed, while character givers are always kept.
    /// </summary>
    protected static QuestGiverItem ChooseNonSpecialQuestGiver(List<QuestGiverItem> questGivers)
    {
        CustomKittyAttributes kitty = null;
        for (int i = questGivers.Count-1; i >= 0; i--)
        {
            if (questGivers[i].type == QuestGiverItem.QuestGiverType.Cat)
            {
                // SingleOrDefault is used, so the collection is expected to hold at most one entry
                // per catId.
                kitty = PlayerKitties.Instance.CatCollection.SingleOrDefault(x => x.catId == questGivers[i].identifier);
                if (kitty == null || kitty.rarity == KittyController.Rarity.Hero)
                {
                    questGivers.RemoveAt(i);
                }
            }
        }

        if (questGivers.Count > 0)
        {
            return questGivers.RandomItem();
        }
        else
        {
            // The empty-list fallback uses a null identifier, while QuestGiverItem.NONE uses an
            // empty string.
            return new QuestGiverItem()
            {
                type = QuestGiverItem.QuestGiverType.None,
                identifier = null
            };
        }
    }
    
    public static QuestGiverItem GetRandomQuestGiver(bool allowCats = true, bool allowCharacters = true)
    {
        List<QuestGiverItem> questGivers = new List<QuestGiverItem>();
        if (allowCharacters)
        {
            // A null inventory makes this return an empty list.
            List<CharacterItem> currCharacterItems = GetAvailableQuestCharacters();
            foreach(CharacterItem character in currCharacterItems)
            {
                questGivers.Add(new QuestGiverItem(QuestGiverItem.QuestGiverType.Character, character.ID));
            }
        }
        if (allowCats)
        {
            var kittiesInHouse = PlayerKitties.Instance.CatCollectionInHouse;

            foreach(CustomKittyAttributes kitty in kittiesInHouse)
            {
                questGivers.Add(new QuestGiverItem(QuestGiverItem.QuestGiverType.Cat, kitty.catId));
            }
        }

        // Filtering applies only while the four main rooms are not all renovated and every
        // tutorial group is complete; otherwise any collected giver can be chosen.
        if (!MainRoomsUnlocked() && StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            return ChooseNonSpecialQuestGiver(questGivers);
        }
        else
        {
            return questGivers.RandomItem();
        }                        
    }        
    
    
    private static List<CharacterItem> GetAvailableQuestCharacters()
    {
        var locationInventory = LocationInventory.Instance.GetItems();
        if (locationInventory == null) return new List<CharacterItem>();
        var charactersInAppLocations = new List<CharacterItem>();
        foreach (string location in locationInventory)
        {
            // Takes at most one character per location: the one matching the location ID, if there
            // is one.
            CharacterItem characterItem = CharacterManager.GetCharacter(x => x.Location == location);
            if (characterItem != null)
            {
                charactersInAppLocations.Add(characterItem);
            }
        }
        return charactersInAppLocations;
    }

    /// <summary>
    /// When catNameUpdate is true, attributes must not be null, since its Name is read.
    /// </summary>
    public void ReplaceCountAndCharacterTags(CustomKittyAttributes attributes = null, bool catNameUpdate = false, string oldName = null)
    {
        // The count tag is recorded for every giver type, including None.
        ReplaceRequirementStringTag("{count}", NumberRequired.ToString());
        if (questGiver.type == QuestGiverItem.QuestGiverType.Cat)
        {
            // Owned cats are checked first; if the cat is not owned, its attributes come from the
            // KittyManager catalogue.
            CustomKittyAttributes kitty = PlayerKitties.Instance.GetKitty(this.QuestGiver.identifier);
            if (kitty == null)
            {
                //if not purchased/added already
                KittyItem kittyItem = KittyManager.Instance.Kitties.FirstOrDefault(x => x.Attributes.catId == this.QuestGiver.identifier);
                if (kittyItem != null)
                {
                    kitty = kittyItem.Attributes;
                }
            }
            if (kitty != null)
            {
                ReplaceRequirementStringTag("{character}", kitty.Name);
                ReplaceRequirementStringTag("{characterShort}", GetQuestGiverShortName(kitty.Name));
            }

            if (catNameUpdate)
            {
                // These calls overwrite the tag values just set, so the new name wins, and the old
                // name text is also mapped to it.
                ReplaceRequirementStringTag("{character}", attributes.Name, true, oldName);
                ReplaceRequirementStringTag("{characterShort}", GetQuestGiverShortName(attributes.Name), true, oldName);
                // Saving happens only on a rename; the other replacements here are not reported.
                DataChanged();
            }
        }
        else if (questGiver.type == QuestGiverItem.QuestGiverType.Character)
        {
            CharacterItem character = CharacterManager.GetCharacter(this.QuestGiver.identifier);
            if (character != null)
            {
                ReplaceRequirementStringTag("{character}", character.Name);
                ReplaceRequirementStringTag("{characterShort}", GetQuestGiverShortName(character.Name));
            }
        }
    }

    protected string GetQuestGiverShortName(string displayName)
    {
        switch(QuestGiver.type)
        {
            case QuestGiverItem.QuestGiverType.None:
            default:
                return string.Empty;
            case QuestGiverItem.QuestGiverType.Cat:
                return displayName;
            case QuestGiverItem.QuestGiverType.Character:
                // Names starting with "Mayor" are kept whole; any other character name is cut to
                // its first word, e.g. "First Last" becomes "First".
                if (displayName.StartsWith("Mayor"))
                {
                    return displayName;
                }            
                return displayName.Split(' ')[0];
        }
    }

    public void SendCompleteAnalytics()
    {
        // Deltas since OnStartQuest; if that never ran, the snapshots are 0 and the totals are
        // reported instead.
        int questAge = MKAnalytics.SessionManager.DaysPlayed - questPlayerAgeOnStart;
        int questSessions = MKAnalytics.SessionManager.SessionCount - questPlayerSessionCountOnStart;
        var analyticsParameters = new Dictionary<string, object>()
        {
            {"quest_age_days", questAge},
            {"quest_age_sessions", questSessions},
            {"quest_type", this.QuestClass.ToString()},
            {"quest_name", this.QuestTitle},
            {"total_quests_completed",Singleton<KittyQuestManager>.Instance.TotalQuestsCompleted.Value}
        };
        // Unlike the skip event, this one includes the manager's total of completed quests and no
        // player level.
        MKAnalytics.ReportKittyEvent("quest_complete", analyticsParameters);
    }

    public void SendSkipAnalytics()
    {
        int questAge = MKAnalytics.SessionManager.DaysPlayed - questPlayerAgeOnStart;
        int questSessions = MKAnalytics.SessionManager.SessionCount - questPlayerSessionCountOnStart;
        var analyticsParameters = new Dictionary<string, object>()
        {
            {"quest_type", this.QuestClass.ToString()},
            {"quest_name", this.QuestTitle},
            {"player_level",PlayerLevel.Instance.Level.Value},
            {"quest_age_days", questAge},
            {"quest_age_sessions", questSessions}
        };
        // This event includes the player level but no completion total.
        MKAnalytics.ReportKittyEvent("quest_skipped", analyticsParameters);
    }


    [Serializable]
    public struct KittyQuestCondition
    {
        public enum ConditionType
        {
            None,
            Hardware,
            Cat,
            Colour,
            Character,
            Furniture,
            Room,
            Location,
            PersonalityTrait,
            FurnitureCategory,
            CatInterests
        }

        [JsonProperty, SerializeField]
        private ConditionType type;

        [JsonIgnore]
        public ConditionType Type { get { return type; } set { type = value; } }

        [JsonProperty, SerializeField]
        private string value;

        [JsonIgnore]
        public string Value { get { return value; } set { this.value = value; } }
    }

    
    /// <summary>
    /// Holds the skip behaviour read from data; Type has no setter, so the value comes only from
    /// deserialization.
    /// </summary>
    public struct KittyQuestSkippable
    {
        public enum Skippable
        {
            None,
            SkipOnClaim,
            DoNotSkipOnClaim
        }
        [JsonProperty, SerializeField]
        private Skippable type;
        [JsonIgnore]
        public Skippable Type { get { return type; } }
    }

    [Serializable]
    public struct KittyQuestTier
    {
        [SerializeField, JsonProperty]
        private int minLevel;
        [SerializeField, JsonProperty]
        private int maxLevel;
        [JsonIgnore]
        public int MinLevel { get { return minLevel; } }
        [JsonIgnore]
        public int MaxLevel { get { return maxLevel; } }

        /// <summary>
        /// RequiredMin and RequiredMax are stored here but not read anywhere in this class.
        /// </summary>
        [SerializeField, JsonProperty]
        private int requiredMin;
        [SerializeField, JsonProperty]
        private int requiredMax;
        [JsonIgnore]
        public int RequiredMin { get { return requiredMin; } }
        [JsonIgnore]
        public int RequiredMax { get { return requiredMax; } }

        [Serializable]
        public struct Skip
        {
            public Reward.CurrencyTypes type;
            public string itemId;
            public int amount;
        }

        [JsonProperty, SerializeField]
        private Skip skipCost;

        [JsonIgnore]
        public Skip SkipCost { get { return skipCost; } }

        [SerializeField, JsonProperty]
        private Reward reward;

        [JsonIgnore]
        public Reward Reward { get { return reward; } }

        public void PrepareRewards()
        {
            // Uses the result of Clone() instead of the stored reward, then gives each hardware
            // entry a new random item.
            reward = reward.Clone();
            for (int i = 0; i < reward.Rewards.Count; ++i)
            {
                global::Reward.QuestReward item = reward.Rewards[i];
                switch (item.type)
                {
                    case global::Reward.CurrencyTypes.Hardware:
                        item.itemId = global::Reward.QuestReward.GetRandomHardwareItem();
                        // The changed entry is assigned back at the same index; rewards of other
                        // currency types are left as they are.
                        reward.Rewards[i] = item;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// This and IPersonalityConditioned both declare IsCatValid with the same signature, so a class
    /// implementing both can satisfy them with a single method.
    /// </summary>
    public interface ICatInterestConditioned
    {
        string CatInterest { get; }
        bool IsCatValid(CustomKittyAttributes kitty);
    }

    public interface IPersonalityConditioned
    {
        string PersonalityTrait { get; }
        bool IsCatValid(CustomKittyAttributes kitty);
    }
}
