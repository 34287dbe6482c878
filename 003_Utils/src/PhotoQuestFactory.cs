/*
 * Builds photo quests from serialized settings and tracks their progress. GenerateQuest returns
 * null when CanGenerateQuest(-1) refuses; otherwise it configures a new PhotoQuest with the
 * factory's edit, sticker-type and sleeping flags and its conditions. Depending on requiresEdit,
 * the quest listens either to EditPhotoPanel's static onPhotoEdited event or to TakePhotoPanel's
 * onPhotoTaken event. It subscribes both when started and when loaded, and unsubscribes from the
 * same event when it ends. Each accepted event checks the kitty-cam kitty, or the cats in the
 * current room, against the cat, trait, furniture and sleep filters, and counts valid photos
 * toward NumberRequired.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

using System.Linq;

[CreateAssetMenu(menuName="KittyKeeper/Quests/PhotoQuest", fileName="PhotoQuestFactory.asset")]
public class PhotoQuestFactory : KittyQuestFactory
{
    [SerializeField]
    private bool requiresEdit;
    [SerializeField]
    private StickerType requiredStickerType;
    [SerializeField]
    private bool requireCatSleeping;

    public override KittyQuest GenerateQuest()
    {
        // Callers must handle a null result when generation is refused.
        if (!CanGenerateQuest(-1))
        {
            return null;
        }

        PhotoQuest photoQuest = new PhotoQuest();
        CommonConfigure(photoQuest);
        photoQuest.Configure(requiresEdit, requiredStickerType, requireCatSleeping, QuestRequirements, conditions);
        return photoQuest;
    }

    public override bool IsQuestFromFactory(KittyQuest quest)
    {
        // A plain type check, so every PhotoQuest matches, whichever PhotoQuestFactory asset made
        // it.
        return quest is PhotoQuest;
    }

    public override KittyQuest.KittyQuestCondition.ConditionType[] GetSupportedConditionTypes()
    {
        // These three types are the ones the switch in PhotoQuest.Configure stores; a condition of
        // any other type falls through that switch and is ignored.
        return new KittyQuest.KittyQuestCondition.ConditionType[]
        {
            KittyQuest.KittyQuestCondition.ConditionType.Cat,
            KittyQuest.KittyQuestCondition.ConditionType.Furniture,
            KittyQuest.KittyQuestCondition.ConditionType.PersonalityTrait
        };
    }

    [Serializable]
    public class PhotoQuest : KittyQuest, KittyQuest.IPersonalityConditioned
    {
        [JsonProperty]
        [SerializeField]
        private int photosTaken;
        [SerializeField]
        [JsonProperty]
        private string catID;
        [JsonProperty]
        [SerializeField]
        private string furnitureID;
        [SerializeField]
        [JsonProperty]
        private StickerType stickerType;

        [SerializeField]
        [JsonProperty]
        private bool requiresEdit;
        [SerializeField]
        [JsonProperty]
        private bool requiresSleeping;

        [SerializeField]
        [JsonProperty]
        private string personalityTrait;

        /// <summary>
        /// Not serialized; SubscribeToPhotoEvents looks it up on first use, so after loading it
        /// stays null until OnQuestLoaded subscribes.
        /// </summary>
        private TakePhotoPanel photoPanel;

        #region Json properties
        [SerializeField]
        [JsonProperty]
        private string completingCat;
        #endregion

        [JsonIgnore]
        public string PersonalityTrait
        {
            get
            {
                return personalityTrait;
            }
        }

        [JsonIgnore]
        public override float Progress
        {
               
            get
            {
                if (forceComplete)
                {
                    return 1;
                }

                // The float cast avoids integer division: 2 of 5 gives 0.4 rather than 0, and 7 of
                // 5 is clamped to 1.
                return Mathf.Clamp01(photosTaken/(float)NumberRequired);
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
                // Edit quests use the "/RequiresEdit" helper key, and every other quest uses
                // "/Default".
                if(requiresEdit)
                {
                    return ClassQuestHelperInfo(GetType().Name + "/RequiresEdit");
                }
                return ClassQuestHelperInfo(GetType().Name + "/Default");
            }
        }

        public void Configure(bool requiresEdit, StickerType stickerType, bool requiresSleeping, PluralStringTerm questRequirements, params KittyQuestCondition[] conditions)
        {
            // Resets the count, so reconfiguring restarts progress at zero.
            NumberRequired = UnityEngine.Random.Range(tier.RequiredMin, tier.RequiredMax);
            photosTaken = 0;
            this.stickerType = stickerType;
            this.requiresEdit = requiresEdit;
            this.requiresSleeping = requiresSleeping;

            // A character-class quest whose giver isn't a character, or has an empty identifier,
            // gets a random character giver.
            if(questClass == QuestClasses.Character)
            {
                if(QuestGiver.type != QuestGiverItem.QuestGiverType.Character || string.IsNullOrEmpty(QuestGiver.identifier))
                {
                    QuestGiver = KittyQuest.GetRandomQuestGiver(false, true);
                }
            }

            // If several conditions share a type, the last one wins because each overwrites the
            // same field.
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
                    case KittyQuestCondition.ConditionType.PersonalityTrait:
                        personalityTrait = ProcessCondition(conditions[i]).Value;
                        break;
                }
            }

            // Runs after the conditions are stored, because the requirement text substitutes
            // {cat}, {furniture} and {personality} from them.
            GenerateRequirementTerm(questRequirements);
        }

        protected override void GenerateRequirementTerm(PluralStringTerm pluralStringTerm, params object[] parameters)
        {
            // Picks the plural form for NumberRequired before the tags are replaced.
            requirementString = pluralStringTerm.GetTerm(NumberRequired);
            ReplaceCountAndCharacterTags();

            if (!string.IsNullOrEmpty(assignedCat))
            {
                // assignedCat must name a kitty that GetKitty finds, or reading its Name fails.
                ReplaceRequirementStringTag("{cat}", PlayerKitties.Instance.GetKitty(assignedCat).Name);
            }

            if (!string.IsNullOrEmpty(furnitureID))
            {
                // furnitureID must match exactly one shop item: SingleOrDefault throws on several
                // matches and returns null on none, and ItemName can't be read from null.
                ReplaceRequirementStringTag("{furniture}", ItemManager.Instance.ShopItems.SingleOrDefault(x=>x.ItemId == furnitureID).ItemName);
            }

            if(!string.IsNullOrEmpty(personalityTrait))
            {
                ReplaceRequirementStringTag("{personality}", KittyManager.Instance.TranslateTrait(personalityTrait));
            }
        }

        public override void OnStartQuest()
        {
            base.OnStartQuest();
            SubscribeToPhotoEvents();
        }

        /// <summary>
        /// Event subscriptions aren't restored by deserialization, so a loaded quest subscribes
        /// again here.
        /// </summary>
        public override void OnQuestLoaded()
        {
            base.OnQuestLoaded();
            SubscribeToPhotoEvents();

            // Copies catID into assignedCat when only catID is set, so the text, cat checks and
            // blackboard write see it.
            if(string.IsNullOrEmpty(assignedCat) && !string.IsNullOrEmpty(catID))
            {
                assignedCat = catID;
            }
        }

        public override void OnEndQuest(bool wasCompleted)
        {
            // Unsubscribes from the same event that SubscribeToPhotoEvents chose, since
            // requiresEdit doesn't change after Configure.
            if (requiresEdit)
            {
                EditPhotoPanel.onPhotoEdited -= OnPhotoEdited;
            }
            else
            {
                photoPanel.onPhotoTaken -= OnPhotoTaken;
            }

            // Records assignedCat under the last-cat key before the base end logic runs.
            KittyQuestManager.Instance.QuestBlackboard.WriteToBlackboard(BLACKBOARD_LAST_CAT_KEY, assignedCat);

            base.OnEndQuest(wasCompleted);
        }



        private void SubscribeToPhotoEvents()
        {
            // Removing before adding leaves exactly one subscription even when both start and load
            // call this; removing an absent handler does nothing.
            if (requiresEdit)
            {
                EditPhotoPanel.onPhotoEdited -= OnPhotoEdited;
                EditPhotoPanel.onPhotoEdited += OnPhotoEdited;
            }
            else
            {
                if (photoPanel == null)
                {
                    photoPanel = PanelManager.Instance.GetPanel<TakePhotoPanel>();
                }

                photoPanel.onPhotoTaken -= OnPhotoTaken;
                photoPanel.onPhotoTaken += OnPhotoTaken;
            }
        }

        private void OnPhotoEdited(List<StickerType> stickerTypesUsed)
        {
            // StickerType.Any accepts any edit with at least one sticker type. Otherwise one
            // sticker of the required type is enough: required T with used [S, T] counts once. An
            // empty list, even for Any, is rejected.
            if (stickerType == StickerType.Any && stickerTypesUsed.Count > 0)
            {
                TorvaRa.MKLog.Log("VALID EDIT");
                OnPhotoTaken();
            }
            else
            {
                foreach (StickerType type in stickerTypesUsed)
                {
                    if (type == stickerType)
                    {
                        TorvaRa.MKLog.Log("VALID EDIT");
                        OnPhotoTaken();
                        // The return stops the loop, so one edit adds at most one photo.
                        return;
                    }
                }

                TorvaRa.MKLog.Log("BAD EDIT");
            }
        }

        private void OnPhotoTaken()
        {
            bool isValid = false;
            
            // With no cat, trait, furniture or sleep filter, every photo counts. A cat condition is
            // held in assignedCat, which a loaded quest also fills from catID.
            if(string.IsNullOrEmpty(assignedCat) && string.IsNullOrEmpty(personalityTrait) && string.IsNullOrEmpty(furnitureID) && !requiresSleeping)
            {
                isValid = true;
            }
            else if(MasterCamera.Instance.CurrentKittyCamKitty != null)
            {
                isValid = IsKittyCamValid();
            }
            else if(HouseController.Instance.CurrentRoom != null)
            {
                isValid = IsRoomCamValid();
            }
           
            if (isValid)
            {
                photosTaken++;
                // Progress changes only here, followed by DataChanged(true).
                DataChanged(true);
            }
        }

        bool IsRoomCamValid()
        {
            RoomManager currentRoom = HouseController.Instance.CurrentRoom;
            KittyController specifiedKitty = null;

            // With catID set, that cat must be found in some room, or the photo is rejected before
            // the room's cats are checked.
            if (!string.IsNullOrEmpty(catID))
            {
                var kittyUnit = HouseController.Instance.FindCatInRooms(catID);
                if(kittyUnit != null)
                {
                    specifiedKitty = kittyUnit.GetComponent<KittyController>();
                }
                else
                {
                    return false;
                }
            }

            // One qualifying kitty in the current room is enough.
            foreach(var kitty in currentRoom.RoomKitties.KittiesInRoom)
            {
                if(IsKittyControllerValid(kitty))
                {
                    return true;
                }
            }

            return false;
        }

        bool IsKittyCamValid()
        {
            bool isValid = IsKittyControllerValid(MasterCamera.Instance.CurrentKittyCamKitty);
            return isValid;
        }

        bool IsKittyControllerValid(KittyController kitty)
        {
            // Each filter passes when it is unset; for example, with no furniture and no sleep
            // requirement, only IsCatValid decides.
            bool furnitureValid = string.IsNullOrEmpty(furnitureID) || kitty != null && kitty.CurrentProp != null && kitty.CurrentProp.Data.ItemId == furnitureID;
            bool sleepingValid = !requiresSleeping || (kitty != null && kitty.Sleeping);
            bool kittyIsValid = IsCatValid(kitty.Attributes);
            return kittyIsValid && furnitureValid && sleepingValid;
        }

        public override string[] GetConditionalStrings()
        {
            // Returns assignedCat and then furnitureID, skipping empty ones, so the result has
            // zero to two entries.
            List<string> conditionalStrings = new List<string>();

            if(!string.IsNullOrEmpty(assignedCat))
            {
                conditionalStrings.Add(assignedCat);
            }

            if(!string.IsNullOrEmpty(furnitureID))
            {
                conditionalStrings.Add(furnitureID);
            }

            return conditionalStrings.ToArray();
        }

        public bool IsCatValid(CustomKittyAttributes kitty)
        {
            // Unowned, unplaced or missing attributes are rejected before any filter is applied.
            if (kitty == null || !kitty.owned || !kitty.placed)
            {
                return false;
            }

            if(!string.IsNullOrEmpty(assignedCat) && kitty.catId != assignedCat)
            {
                return false;
            }

            if(!string.IsNullOrEmpty(catID) && kitty.catId != catID)
            {
                return false;
            }

            // The trait must equal the kitty's personalities string exactly.
            if(!string.IsNullOrEmpty(personalityTrait) && kitty.personalities != personalityTrait)
            {
                return false;
            }

            return true;
        }
    }
}
