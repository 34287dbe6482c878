/*
 * Builds quests that ask the player to give away one common cat to a character quest giver,
 * optionally matching a personality trait and an interest. Configure sets the target to one
 * giveaway, makes sure the giver is a character, and stores the trait and interest for IsCatValid
 * and the requirement text. While the quest runs, it listens for cats added to the collection and
 * for exploration starting and ending, but only to refresh its data. GiveawayKitty checks the cat
 * and shows the character's donation message. The message's delegate then removes the cat from the
 * collection, moves it to the visiting list and counts the giveaway.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "KittyKeeper/Quests/KittyGiveawayQuest", fileName = "KittyGiveawayQuestFactory.asset")]
public class KittyGiveawayQuestFactory : KittyQuestFactory
{
    [System.Serializable]
    public class KittyGiveawayQuest : KittyQuest, KittyQuest.IPersonalityConditioned, KittyQuest.ICatInterestConditioned
    {       
        /// <summary>
        /// Trait a given cat must have; IsCatValid compares it as a whole string, and an empty
        /// value means any trait.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private string personalityTrait;
        [JsonIgnore]
        public string PersonalityTrait
        {
            get
            {
                return personalityTrait;
            }
        }

        [JsonProperty]
        [SerializeField]
        private string catInterest;
        [JsonIgnore]
        public string CatInterest
        {
            get
            {
                return catInterest;
            }
        }

        /// <summary>
        /// Number of completed giveaways; only the donation message delegate raises it.
        /// </summary>
        [SerializeField]
        [JsonProperty]
        private int givenAway;

        [JsonIgnore]
        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1f;
                }

                // The target is fixed at 1, so progress reads 0 before the first giveaway and 1
                // after it.
                return Mathf.Clamp01((float)givenAway / (float)NumberRequired);
            }
        }

        [JsonIgnore]
        public override string QuestName => ClassQuestName(GetType().Name);

        [JsonIgnore]
        public override string QuestHelperInfo => ClassQuestHelperInfo(GetType().Name);

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // The target is always a single cat.
            NumberRequired = 1;
            // Any giver other than a character is replaced by GetRandomQuestGiver(false, true).
            // GiveawayKitty later looks this giver up as a character by its identifier.
            if (QuestGiver.type != QuestGiverItem.QuestGiverType.Character)
            {
                QuestGiver = GetRandomQuestGiver(false, true);
            }
            // Reads only PersonalityTrait and CatInterests conditions; a repeated type overwrites
            // the earlier value.
            for (int i = 0; i < conditions.Length; i++)
            {
                switch (conditions[i].Type)
                {
                    case KittyQuestCondition.ConditionType.PersonalityTrait:
                        personalityTrait = ProcessCondition(conditions[i]).Value;
                        break;
                    case KittyQuestCondition.ConditionType.CatInterests:
                        catInterest = ProcessCondition(conditions[i]).Value;
                        break;
                }
            }

            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);

            ReplaceCountAndCharacterTags(null, false);

            if(!string.IsNullOrEmpty(personalityTrait))
            {
                // Both tags are filled through TranslateTrait, the interest as well as the
                // personality.
                ReplaceRequirementStringTag("{personality}", KittyManager.Instance.TranslateTrait(personalityTrait));
            }
            if (!string.IsNullOrEmpty(catInterest))
            {
                ReplaceRequirementStringTag("{interest}", KittyManager.Instance.TranslateTrait(catInterest));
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
        /// Removes all three handlers that SubscribeToEvents adds.
        /// </summary>
        public override void OnEndQuest(bool wasCompleted)
        {
            base.OnEndQuest(wasCompleted);

            ProfilePanel.onCatAddedToCollection -= OnCatAddedToCollection;
            ExplorationManager.Instance.onCatExplorationEnd -= OnCatExploringEvent;
            ExplorationManager.Instance.onCatExplorationStart -= OnCatExploringEvent;
        }

        private void SubscribeToEvents()
        {
            // Each event is removed before it is added, so starting and loading the same quest
            // leaves one handler per event.
            ProfilePanel.onCatAddedToCollection -= OnCatAddedToCollection;
            ProfilePanel.onCatAddedToCollection += OnCatAddedToCollection;
            ExplorationManager.Instance.onCatExplorationEnd -= OnCatExploringEvent;
            ExplorationManager.Instance.onCatExplorationEnd += OnCatExploringEvent;
            ExplorationManager.Instance.onCatExplorationStart -= OnCatExploringEvent;
            ExplorationManager.Instance.onCatExplorationStart += OnCatExploringEvent;
        }

        /// <summary>
        /// These handlers change no count. They only report a data change with false, while the
        /// counting path passes true.
        /// </summary>
        private void OnCatAddedToCollection(CustomKittyAttributes kitty)
        {
            DataChanged(false);
        }

        private void OnCatExploringEvent(CustomKittyAttributes kitty, LocationItem location)
        {
            DataChanged(false);
        }

        public void GiveawayKitty(CustomKittyAttributes kitty)
        {
            // Does nothing once the quest is complete or when the cat fails IsCatValid.
            if(!IsComplete)
            {
                if(IsCatValid(kitty))
                {
                    // The giver's identifier must name a known character. Otherwise an error is
                    // logged and no cat is given away.
                    CharacterItem character = CharacterManager.GetCharacter(QuestGiver.identifier);
                    if (character != null)
                    {
                        // The message is formatted with the cat's name as {0} and the character's
                        // name as {1}.
                        CharacterMessagePanel panel = CharacterMessagePanel.ShowDonationMessage(ManagedSprite.GetParameterWrapper(kitty), string.Format(Translation.Get(GetDonationMessageTerm(GetType().Name)), kitty.Name, character.Name));
                        // The giveaway is deferred to this delegate. Until the panel runs it, the
                        // cat stays in the collection and givenAway is unchanged.
                        panel.SetMessageDelegate(() =>
                        {
                            // The cat leaves the collection, gets a giveaway time and joins the
                            // visiting-quest cats, which are saved before the count rises.
                            PlayerKitties.Instance.RemoveCatFromCollection(kitty, false);

                            kitty.SetGiveawayTime();
                            PlayerKitties.Instance.KittiesOnVisitingQuests.Add(kitty);
                            PlayerKitties.Instance.SaveVisitingQuestCats();
                            
                            givenAway++;

                            DataChanged(true);
                        });
                    }
                    else
                    {
                        Debug.LogError(string.Format("Unable to locate character: {0}", QuestGiver.identifier));
                    }
                }
            }
        }

        public override string[] GetConditionalStrings()
        {
            // Returns null rather than an empty array.
            return null;
        }

        public bool IsCatValid(CustomKittyAttributes kitty)
        {
            // Only cats of Common rarity qualify.
            if(kitty.rarity != KittyController.Rarity.Common)
            {
                return false;
            }
            // When set, the trait and interest must exactly equal the stored strings. For example,
            // a quest with only a trait accepts any common cat with that trait, whatever its
            // interests.
            if(!string.IsNullOrEmpty(personalityTrait) && kitty.personalities != personalityTrait)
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

    public override KittyQuest GenerateQuest()
    {
        // Returns null instead of a quest while generation isn't possible.
        if (CanGenerateQuest() == false)
        {
            return null;
        }

        KittyGiveawayQuest quest = new KittyGiveawayQuest();

        CommonConfigure(quest);

        quest.Configure(QuestRequirements, conditions);

        return quest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is KittyGiveawayQuest;
    }

    public override bool CanGenerateQuest(int playerLevel = -1)
    {
        if (!base.CanGenerateQuest(playerLevel))
        {
            return false;
        }

        // Giveaway quests also wait until every tutorial group is completed.
        return StoryMomentManager.Instance.AllTutorialGroupsCompleted();
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        return new KittyQuest.KittyQuestCondition.ConditionType[] { KittyQuest.KittyQuestCondition.ConditionType.CatInterests, KittyQuest.KittyQuestCondition.ConditionType.PersonalityTrait };
    }
}
