/*
 * Builds and tracks a quest in which the player gives away a number of one furniture item they
 * own. The factory offers the quest only when the base rules allow it and at least one purchasable
 * item exists, and it supports furniture conditions alone. Configure picks the amount, makes sure
 * the giver is a character, takes the furniture ID from the Furniture conditions, and then builds
 * the requirement text. TryDonate compares the owned count with NumberRequired; once the player
 * confirms, it removes the items and sets donated. While the quest runs, or after it is loaded, it
 * listens for owned-count changes so that its data refreshes, and it stops listening when the
 * quest ends.
 */
using TorvaRa;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = KittyQuestFactory.menuNameLocation + "FurnitureGiveaway", fileName = "FurnitureGiveawayQuestFactory.asset")]
public class FurnitureGiveawayQuestFactory : KittyQuestFactory
{
    public override KittyQuest GenerateQuest()
    {
        FurnitureGiveawayQuest newQuest = new FurnitureGiveawayQuest();
        CommonConfigure(newQuest);
        newQuest.Configure(QuestRequirements, conditions);
        return newQuest;
    }

    public override bool CanGenerateQuest(int playerLevel = -1)
    {
        if(!base.CanGenerateQuest(playerLevel))
        {
            return false;
        }

        // An empty list of purchasable items blocks the quest, since no furniture could be asked
        // for.
        return ItemManager.Instance.AllPurchasableItems(true).Count > 0;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        return quest is FurnitureGiveawayQuest;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        // Furniture is the only type listed, matching the only case that Configure handles.
        return new KittyQuest.KittyQuestCondition.ConditionType[] { KittyQuest.KittyQuestCondition.ConditionType.Furniture };
    }


    [System.Serializable]
    public class FurnitureGiveawayQuest : KittyQuest
    {
        [JsonProperty]
        [SerializeField]
        private string furnitureID;

        /// <summary>
        /// Here this is a bool, so Progress is all-or-nothing.
        /// </summary>
        [JsonProperty]
        [SerializeField]
        new private bool donated;

        public override float Progress
        {
            get
            {
                if (forceComplete)
                {
                    return 1f;
                }
                else
                {
                    return donated ? 1f : 0f;
                }
            }
        }

        public override string QuestName
        {
            get
            {
                return ClassQuestName(GetType().Name);// "FurnitureGiveaway";
            }
        }

        public override string QuestHelperInfo
        {
            get
            {
                return ClassQuestHelperInfo(GetType().Name);
            }
        }

        public void Configure(PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            NumberRequired = Random.Range(tier.RequiredMin, tier.RequiredMax);
            // Any giver that is not a Character is replaced with a random one, not only an unset
            // giver.
            if (QuestGiver.type != QuestGiverItem.QuestGiverType.Character)
            {
                QuestGiver = GetRandomQuestGiver(false, true);
            }

            // A later Furniture condition overwrites an earlier one, so the last one decides
            // furnitureID; conditions of other types are ignored.
            for (int i = 0; i < conditions.Length; i++)
            {
                switch (conditions[i].Type)
                {
                    case KittyQuestCondition.ConditionType.Furniture:
                        {
                            furnitureID = ProcessCondition(conditions[i], false).Value;
                            break;
                        }
                }
            }


            // Must run after furnitureID is set, because the {furniture} tag is filled from it.
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            requirementString = pluralStringTerm.GetTerm(NumberRequired);                       // eg. {request}

            ReplaceCountAndCharacterTags();

            // With no furniture ID, the {furniture} tag stays in the text as written.
            if (!string.IsNullOrEmpty(furnitureID))
            {
                ReplaceRequirementStringTag("{furniture}", ItemManager.Instance.ShopItems.FirstOrDefault(x => x.ItemId == furnitureID).ItemName);
            }
        }

        public void TryDonate()
        {
            ShopItem itemProperties = ItemManager.Instance.ShopItems.FirstOrDefault(x => x.ItemId == furnitureID);

            // If the ID matches no shop item, TryDonate returns without showing any message.
            if (itemProperties == null)
            {
                return;
            }

            // Example: NumberRequired 3 with 2 owned shows the shortfall message, which has no
            // count in it; 3 or more owned asks the player to confirm.
            if (ItemManager.Instance.GetItemOwnedCount(itemProperties) < NumberRequired)
            {
                MessagePanel mp = MessagePanel.ShowMessage(MessagePanel.MessageType.TitleAndMessage, new string[] { Translation.Get("Panels/Common/Term/OhNo!"), Translation.Get(GetDeficitMessageTerm(GetType().Name)) });
            }
            else
            {
                MessagePanel mp = MessagePanel.ShowMessage(MessagePanel.MessageType.AreYouSure, new string[] { string.Format(Translation.Get(GetDonationMessageTerm(GetType().Name)), NumberRequired, itemProperties.ItemName) });
                // donated is set before the items are removed; DataChanged then reports the
                // change.
                mp.SetMessageDelegate(delegate ()
                {
                    donated = true;
                    ItemManager.Instance.RemoveItemOwned(itemProperties, NumberRequired);
                    DataChanged();
                });
            }
        }

        /// <summary>
        /// A new start and a restored quest both subscribe, because a loaded quest object starts
        /// with no handlers attached.
        /// </summary>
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
            ItemManager.Instance.onItemOwnedCountChange -= OnItemCountChanged;
        }

        private void SubscribeToEvents()
        {
            // Removing before adding keeps a single subscription even if the start and load paths
            // both run; removing a handler that is absent does nothing.
            ItemManager.Instance.onItemOwnedCountChange -= OnItemCountChanged;
            ItemManager.Instance.onItemOwnedCountChange += OnItemCountChanged;
        }

        private void OnItemCountChanged(ShopItem item, int count)
        {
            // Any item change triggers a refresh, not only a change to this furniture; the item
            // and count are not checked.
            DataChanged(false);
        }

        public override string[] GetConditionalStrings()
        {
            // May hold null when no Furniture condition was given.
            return new string[] { furnitureID };
        }
    }
}
