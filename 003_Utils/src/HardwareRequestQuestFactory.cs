/*
 * Asset-menu factory that builds quests asking the player to donate a number of one hardware
 * material to a character. GenerateQuest runs the shared configuration and picks a requirement
 * string. It uses the factory's own QuestRequirements when HasBothStrings, and otherwise a random
 * entry from hardwareQuestStrings. Configure rolls the required count, takes the material from a
 * Hardware condition and fills in the requirement text. From start or load until it ends, the
 * quest listens to HardwareManager's add and remove events and refreshes whenever its material's
 * count moves. TryDonate spends the hardware from the dialog's callback and marks the quest fully
 * donated.
 */
using UnityEngine;
using Newtonsoft.Json;
using TranslationTerms;
using System.Linq;
using DG.Tweening;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/HardwareQuest", fileName = "HardwareQuestFactory.asset")]
public class HardwareRequestQuestFactory : KittyQuestFactory
{
    /// <summary>
    /// Material ID, donated count and string index are serialized by both Json.NET and Unity, so a
    /// loaded quest can rebuild its text from them.
    /// </summary>
    [System.Serializable]
    public class HardwareRequestQuest : KittyQuest
    {
        [JsonPropertyAttribute]
        [SerializeField]
        string hardwareItem;

        [JsonPropertyAttribute]
        [SerializeField]
        int donated;

        /// <summary>
        /// GenerateQuest stores -1 when QuestRequirements.HasBothStrings, otherwise the index it
        /// picked from hardwareQuestStrings; GenerateRequirementString reuses it after loading.
        /// </summary>
        [JsonPropertyAttribute]
        [SerializeField]
        int hardwareQuestStringIndex = -1;

        public string HardwareName {
            get {
                return hardwareItem;
            }
        }

        [JsonIgnore]
        public override float Progress {
            get {
                if (forceComplete) { return 1; }

                // forceComplete reports 1 outright; otherwise donated over required is clamped to
                // 0..1, e.g. 5 of 10 gives 0.5.
                return Mathf.Clamp01((float)donated / (float)NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName {
            get {
                return ClassQuestName(GetType().Name);
            }
        }
        
        [JsonIgnore]
        public override string QuestHelperInfo {
            get {
                return ClassQuestHelperInfo(GetType().Name);
            }
        }

        public void Configure(PluralStringTerm questRequirements, int hardwareQuestStringIndex, params KittyQuestCondition[] conditions)
        {
            // The int overload of Random.Range excludes RequiredMax, and the result is raised to
            // at least 1; e.g. min 3, max 6 yields 3, 4 or 5.
            NumberRequired = Mathf.Max(1, Random.Range(tier.RequiredMin, tier.RequiredMax));                
            this.hardwareQuestStringIndex = hardwareQuestStringIndex;

            // A Character quest giver set by the shared setup is kept; any other giver type is
            // replaced by a random one.
            if (QuestGiver.type != KittyQuest.QuestGiverItem.QuestGiverType.Character) {
                QuestGiver = GetRandomQuestGiver();
            }
            // If several Hardware conditions exist, the last one wins; with none, hardwareItem
            // stays empty and GenerateRequirementTerm picks a material.
            for (int i = 0; i < conditions.Length; ++i) {
                if (conditions[i].Type == KittyQuestCondition.ConditionType.Hardware) {
                    hardwareItem = conditions[i].Value;
                }
            }

            GenerateRequirementTerm(questRequirements);
        }

        protected override bool GenerateRequirementString()
        {
            // Rebuilds the text using the stored string index; returns false without a factory or
            // when the text comes out empty.
            if (OriginalFactory == null) { return false; }
            GenerateRequirementTerm(((HardwareRequestQuestFactory)OriginalFactory).GetQuestRequirements(hardwareQuestStringIndex));
            if(string.IsNullOrEmpty(requirementString)) { return false; }
            else { return true; }
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            // The plural form is chosen for NumberRequired, and count and character tags are
            // replaced before the {hardware} tag.
            requirementString = pluralStringTerm.GetTerm(NumberRequired);

            ReplaceCountAndCharacterTags();
            
            MaterialItem material;

            if (string.IsNullOrEmpty(hardwareItem)) {
                // With no material set yet, takes a RandomItem from the Normal-category list and
                // stores its ID, so later rebuilds reuse the same material.
                material = HardwareManager.Instance.GetHardwareWithCategory(MaterialItem.MaterialCategories.Normal).RandomItem();
                hardwareItem = material.ID;
            }
            else {
                material = HardwareManager.Instance.GetHardwareItemWithName(hardwareItem);
            }

            if (!string.IsNullOrEmpty(hardwareItem)) {
                // Inserts the material's requirement text for the required count.
                ReplaceRequirementStringTag("{hardware}", material.QuestRequirementForCount(numberRequired));
            }
        }

        public override void OnStartQuest()
        {
            base.OnStartQuest();
            SubscribeToEvents();
        }

        public override void OnQuestLoaded()
        {
            // A restored quest needs the same event subscriptions as a new one, since event
            // handlers are not part of the saved data.
            base.OnQuestLoaded();
            SubscribeToEvents();
        }

        public override void OnEndQuest(bool wasCompleted)
        {
            // Handlers are removed before the base end logic runs, so the manager no longer calls
            // into a finished quest.
            HardwareManager.Instance.onHardwareAdded -= OnHardwareAdded;
            HardwareManager.Instance.onHardwareRemoved -= OnHardwareRemoved;
            base.OnEndQuest(wasCompleted);
        }

        /// <summary>
        /// On a Character-class quest while a story chain is active, lowers a required count of 100
        /// to 10 for the quest titled ParkingLotPatchUp_4, before the donation check reads it.
        /// </summary>
        void CheckForParkingLotPatchUpStoryQuestIssue() {
            bool adjustQuestCount = questClass == QuestClasses.Character && Singleton<StoryChainController>.Instance != null && Singleton<StoryChainController>.Instance.StoryChainActive;
            if (!adjustQuestCount) { return; }
            if (questTitle.Equals("ParkingLotPatchUp_4") && numberRequired == 100) {
                numberRequired = 10;
            }
        }

        public void TryDonate()
        {
            CheckForParkingLotPatchUpStoryQuestIssue();

            MaterialItem hardware = HardwareManager.Instance.GetHardwareItemWithName(hardwareItem);
            string displayText = hardware.QuestRequirementForCount(numberRequired);
            // E.g. 10 required and 7 owned gives a deficit of 3 and shows the shortage message
            // with 3; owning 10 or more opens the donation dialog instead.
            int deficit = numberRequired - HardwareManager.Instance.GetHardwareCount(hardware);
            if (deficit > 0) {
                MessagePanel messageDialog = MessagePanel.ShowMessage(MessagePanel.MessageType.TitleAndMessage, Translation.Get("Panels/Common/Term/OhNo!"), string.Format(Translation.Get(GetDeficitMessageTerm(GetType().Name)), deficit, displayText));
                messageDialog.Show();
            }
            else {
                CharacterItem character = CharacterManager.GetCharacter(QuestGiver.identifier);
                if (character != null) {
                    CharacterMessagePanel characterMessageDialog = CharacterMessagePanel.ShowDonationMessage(
                       ManagedSprite.GetParameterWrapper(character),
                       string.Format(Translation.Get(GetDonationMessageTerm(GetType().Name)),
                           character.Name,
                           numberRequired,
                           displayText),
                       ManagedSprite.GetParameterWrapper(hardware),
                       numberRequired);

                    // Spending and setting donated wait for the dialog's callback; donated jumps
                    // straight to NumberRequired, so Progress becomes 1.
                    characterMessageDialog.SetMessageDelegate(() => {
                        HardwareManager.Instance.SpendHardware(hardware, NumberRequired);
                        donated = NumberRequired;
                        DataChanged();
                    });
                }
                else {
                    Debug.LogError(string.Format("Unable to locate character: {0}", QuestGiver.identifier));
                }
            }
        }

        /// <summary>
        /// Removing each handler before adding it means a quest that is both started and loaded, or
        /// loaded twice, is still subscribed only once.
        /// </summary>
        void SubscribeToEvents()
        {
            HardwareManager.Instance.onHardwareAdded -= OnHardwareAdded;
            HardwareManager.Instance.onHardwareAdded += OnHardwareAdded;

            HardwareManager.Instance.onHardwareRemoved -= OnHardwareRemoved;
            HardwareManager.Instance.onHardwareRemoved += OnHardwareRemoved;
        }

        /// <summary>
        /// Only changes to this quest's own material trigger a refresh; the count is not used.
        /// </summary>
        void OnHardwareAdded(MaterialItem item, int count)
        {
            if (item.ID == hardwareItem) {
                DataChanged(false);
            }
        }

        void OnHardwareRemoved(MaterialItem item, int count)
        {
            if (item.ID == hardwareItem) {
                DataChanged(false);
            }
        }

        public override string[] GetConditionalStrings()
        {
            // The material ID is the only conditional string this quest reports.
            return new string[] { hardwareItem };
        }
    }

    [SerializeField]
    private QuestStrings hardwareQuestStrings;

    public override KittyQuest GenerateQuest()
    {
        if (!CanGenerateQuest()) { return null; }
        HardwareRequestQuest quest = new HardwareRequestQuest();
        CommonConfigure(quest);
        // The same index is passed to Configure, which stores it on the quest for later text
        // rebuilds.
        int hardwareQuestStringIndex = QuestRequirements.HasBothStrings? -1: hardwareQuestStrings.GetRandomQuestRequirementsIndex();
        quest.Configure(GetQuestRequirements(hardwareQuestStringIndex), hardwareQuestStringIndex, this.conditions);
        return quest;
    }

    public PluralStringTerm GetQuestRequirements(int index = -1) {
        if (QuestRequirements.HasBothStrings) {
            return QuestRequirements;
        }
        return hardwareQuestStrings.GetQuestString(index);
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is HardwareRequestQuest;
    }

    public override bool CanGenerateQuest(int playerLevel = -1)
    {
        if (!base.CanGenerateQuest(playerLevel)) { return false; }

        // Quests are also withheld until every tutorial group is completed.
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted()) { return false; }

        return true;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        // Configure reads Hardware conditions to fix which material the quest asks for.
        return new KittyQuest.KittyQuestCondition.ConditionType[] { KittyQuest.KittyQuestCondition.ConditionType.Hardware };
    }
}
