/*
 * Guides a tutorial step in which the player drags a chosen kitty onto a chosen piece of
 * furniture. PrepareMoment moves the camera to the target room and resolves the furniture and the
 * kitty. It then fits any forced start quest to them, shows the reminder and a looping drag hand,
 * and subscribes OnInteractionBegan. The first player-dropped interaction that passes ValidCat and
 * ValidFurniture removes the hand, moves the camera to the kitty and subscribes
 * InteractionComplete. When that interaction finishes, a closing dialogue runs after
 * dialogueDelayTime, and its callback TriggerComplete ends the moment.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentFTUDragToFurniture")]
public class StoryMomentFTUDragToFurniture : StoryMoment
{
    TutorialHand tutorialHand;
    Transform furnitureTransform;
    Transform kittyTransform;
    [SerializeField] float dialogueDelayTime = 8;

    [SerializeField] int forcedFurnitureIndexInRoom;
    [SerializeField] string targetFurnitureId;
    [SerializeField] bool forceFurnitureAnimToUsePropCycleB;
    [SerializeField] string catId;   //  "ADOPTED" will find the first non-Jude hero cat
    [SerializeField] DialogueComponent[] completeDialogue;
    [SerializeField] string targetRoomID = "R01";

    private bool triggered = false;
    private KittyController targetedKitty;
    private FurnitureItem furniture {  get; set; }

    /// <summary>
    /// Fills the {cat} placeholder of DefaultReminderText with the targeted kitty's name. Until
    /// PrepareMoment has picked a kitty, the raw text is returned unchanged.
    /// </summary>
    protected override string ProcessedReminderText
    {
        get
        {
            if (targetedKitty != null)
            {
                return DefaultReminderText.Replace("{cat}", targetedKitty.Attributes.Name);
            }

            return DefaultReminderText;
        }
    }

    /// <summary>
    /// Returns the first hero cat in the collection that is not Jude and whose roomNumber equals
    /// targetRoomID, or null. It is the first choice of the "HERO|LAST_COMMON" key.
    /// </summary>
    CustomKittyAttributes GetHeroKitty()
    {
        return PlayerKitties.Instance.CatCollection.
            FirstOrDefault(x => x.rarity == KittyController.Rarity.Hero && x.catId != PlayerKitties.Instance.JudeIdentifier && x.roomNumber == targetRoomID);
    }
    /// <summary>
    /// Returns the last common cat in the whole collection, with no room filter, or null. It is the
    /// fallback of the "HERO|LAST_COMMON" key.
    /// </summary>
    CustomKittyAttributes GetLastCommonKitty()
    {
        return PlayerKitties.Instance.CatCollection.
            LastOrDefault(x => x.rarity == KittyController.Rarity.Common);
    }
    #region Required Functions
    public override bool IsUIMoment()
    {
        //  HACK: WORKAROUND FOR DEATH CHECK
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared) //  Causes issues if we are restarting a moment as opposed to progressing past it
        {
            return;
        }

        // Cleared on each fresh preparation so that the first valid interaction can start the
        // completion steps again.
        triggered = false;

        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(HouseController.Instance.GetRoom(targetRoomID), false);
        }

        RoomManager activeRoom = HouseController.Instance.CurrentRoom;

        // A named furniture id wins. forceFurnitureAnimToUsePropCycleB only applies when that id
        // lookup found an item.
        if (!string.IsNullOrEmpty(targetFurnitureId))
        {
            furniture = activeRoom.GetFurnitureWithId(targetFurnitureId);

            if (forceFurnitureAnimToUsePropCycleB && furniture != null)
            {
                furniture.ForceToUseAnimationB = true;
            }
        }

        // With no id, or an id that is not in the room, the furniture is taken by position in the
        // room's loaded list, so forcedFurnitureIndexInRoom must lie within that list.
        if (furniture == null)
        {
            furniture = activeRoom.GetLoadedFurniture()[forcedFurnitureIndexInRoom];
        }

        // The drop position is where the drag hand ends.
        furnitureTransform = furniture.DropPosition;

        targetedKitty = null;

        // catId is either a literal cat id or one of the keys below. After the keys run,
        // targetCatId holds the id to look for among the kitties in the room.
        if (!string.IsNullOrEmpty(catId))
        {
            CustomKittyAttributes tempCat;
            string targetCatId = catId;

            // These keys run in order, so each may replace the id set by the one before; if no
            // common cat matches, the id becomes null, and for HERO reading catId throws.
            if (targetCatId == "LAST_COMMON")
            {
                tempCat = PlayerKitties.Instance.CatCollection.
                    LastOrDefault(x => x.rarity == KittyController.Rarity.Common);
                targetCatId = tempCat != null ? tempCat.catId : null;
            }
            // Looks at heroes in any room, not only targetRoomID. With no such hero the id stays
            // "ADOPTED", no room kitty matches it, and the fallback below picks the first kitty.
            if (targetCatId == "ADOPTED")
            {
                List<CustomKittyAttributes> adoptedCats = PlayerKitties.Instance.CatCollection
                    .Where(x => x.rarity == KittyController.Rarity.Hero && x.catId != PlayerKitties.Instance.Jude.catId).ToList();

                if (adoptedCats.Count > 0)
                {
                    targetCatId = adoptedCats[0].catId;
                }
            }
            if (targetCatId == "HERO")
            {
                tempCat =  PlayerKitties.Instance.CatCollection.
                    FirstOrDefault(x => x.rarity == KittyController.Rarity.Hero && x.catId != PlayerKitties.Instance.JudeIdentifier && x.roomNumber == targetRoomID);
                targetCatId = tempCat.catId;
            }
            // Example: with no non-Jude hero in targetRoomID but some common cats owned, the last
            // common cat's id is used. With neither, the id is null.
            if (targetCatId == "HERO|LAST_COMMON")
            {
                tempCat = GetHeroKitty();

                if (tempCat == null)
                    tempCat = GetLastCommonKitty();

                targetCatId = tempCat != null ? tempCat.catId : null;
            }

            // The loop doesn't stop at a match, so if two kitties shared the id the later one
            // would win.
            if (activeRoom.RoomKitties.KittiesInRoom != null)
            {
                foreach (var kitty in activeRoom.RoomKitties.KittiesInRoom)
                {
                    if (kitty.Attributes.catId == targetCatId)
                    {
                        targetedKitty = kitty;
                    }
                }
            }
        }

        // Falls back to the room's first kitty when the key or id matched nobody. For a list of
        // three kitties, Min(0, 2) gives index 0.
        if (targetedKitty == null && activeRoom.RoomKitties.KittiesInRoom != null)
        {
            targetedKitty = activeRoom.RoomKitties.KittiesInRoom[Mathf.Min(0, activeRoom.RoomKitties.KittiesInRoom.Count - 1)];
        }

        kittyTransform = targetedKitty.transform;

        furniture.PurgeInteractingKitties();

        // The chosen cat and furniture become quest conditions only when a start quest is forced.
        if (OnStateInitialise.forceKittyQuestOnStart != null)
        {
            OverrideFactorySettings(targetedKitty, targetFurnitureId);
        }

        base.PrepareMoment(false);

        // Removing the handler before adding it keeps a single subscription if PrepareMoment runs
        // again on this asset.
        KittyController.onFurnitureInteractionStarted -= OnInteractionBegan;
        KittyController.onFurnitureInteractionStarted += OnInteractionBegan;

        HouseController.Instance.StartCoroutine(UpdateReminder());

        KillHand();

        // The hand loops a drag from the CameraNode found under the kitty to the furniture's drop
        // position. It is stored so that KillHand can remove it.
        tutorialHand = PawManager.Instance.PlayDragHandInWorld(
            ((Component)kittyTransform.GetComponentInChildren<CameraNode>()).transform,  
            Vector3.zero,
            furnitureTransform, 
            Vector3.down
            );

        tutorialHand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// True when the quest popup's story moment reminder is already showing.
    /// </summary>
    bool CheckReminder()
    {
        QuestPopupPanel panel01 = Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>();

        return panel01.StoryMomentReminder.Showing;
    }

    /// <summary>
    /// Waits half a second of real time, then shows the reminder only if it is not already showing.
    /// </summary>
    IEnumerator UpdateReminder()
    {
        yield return new WaitForSecondsRealtime(0.5f);

        if (!CheckReminder())
        {
            Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().StoryMomentReminderVisibility(true);
        }
    }

    /// <summary>
    /// Adapts the forced start quest factory to the targeted cat and furniture.
    /// </summary>
    void OverrideFactorySettings(KittyController targetCat, string furnitureID)
    {
        FurnitureInteractionQuestFactory endsInQuest = OnStateInitialise.forceKittyQuestOnStart as FurnitureInteractionQuestFactory;

        // With a kitty, the quest gets a Cat condition for that kitty's id, and that cat becomes
        // the quest giver. With a furniture id, a Furniture condition is added or replaced as
        // well.
        if (targetCat != null)
        {
            endsInQuest.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Cat, targetCat.Attributes.catId);
            endsInQuest.OverrideQuestGiver(new KittyQuest.QuestGiverItem() { type = KittyQuest.QuestGiverItem.QuestGiverType.Cat, identifier = targetCat.Attributes.catId });
        }

        if (!string.IsNullOrEmpty(furnitureID))
        {
            endsInQuest.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Furniture, furnitureID);
        }
    }

    /// <summary>
    /// Runs for every furniture interaction that starts anywhere. The triggered flag lets only the
    /// first one that passes both checks go on, so InteractionComplete is subscribed once.
    /// </summary>
    void OnInteractionBegan(KittyController kitty, FurnitureItem furniture)
    {
        if (!triggered && ValidCat(kitty) && ValidFurniture(furniture))
        {
            triggered = true;

            SetReminderTick(true);

            KillHand();

            if (targetedKitty != null)
            {
                bool hasKittyTapLock = MasterCamera.Instance.LockKittyTap;

                // When taps on kitties are locked, dragging is locked as well before the camera
                // moves to the kitty.
                if (hasKittyTapLock)
                {
                    MasterCamera.Instance.LockKittyTap = false;

                    MasterCamera.Instance.LockKittyTap = true;
                    MasterCamera.Instance.LockKittyDrag = true;
                }

                // Coroutines run on HouseController because this moment is a ScriptableObject
                // asset, which cannot host them itself.
                HouseController.Instance.StartCoroutine(EnterKittyCamWithDelay(targetedKitty));
            }

            KittyController.onFurnitureInteractionComplete += InteractionComplete;
        }
    }

    /// <summary>
    /// Returns at once for a null kitty. Otherwise it enters kitty cam after delay seconds of real
    /// time, half a second by default.
    /// </summary>
    IEnumerator EnterKittyCamWithDelay(KittyController targetedKitty, float delay = 0.5f)
    {
        if (targetedKitty == null)
        {
            yield break;
        }

        yield return new WaitForSecondsRealtime(delay);
        MasterCamera.Instance.EnterKittyCam(targetedKitty, false);
    }

    /// <summary>
    /// Clears every paw hand, not only this moment's, and does so only while this moment still
    /// holds one.
    /// </summary>
    void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupAllHands();
            tutorialHand = null;
        }
    }

    /// <summary>
    /// Waits dialogueDelayTime real seconds, 8 unless set in the asset. It then shows
    /// completeDialogue as Jude and hands TriggerComplete to the panel as the callback, so the
    /// moment ends through that dialogue.
    /// </summary>
    IEnumerator DelayDialogueIE()
    {
        yield return new WaitForSecondsRealtime(dialogueDelayTime);
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, completeDialogue, TriggerComplete, false);
    }

    /// <summary>
    /// Unsubscribes on the first valid completion, so the closing dialogue starts only once.
    /// </summary>
    void InteractionComplete(KittyController kitty, FurnitureItem furniture)
    {
        if (ValidCat(kitty) && ValidFurniture(furniture))
        {
            KittyController.onFurnitureInteractionComplete -= InteractionComplete;
            KillHand();

            StoryMomentManager.Instance.StartCoroutine(DelayDialogueIE());
        }
    }

    protected override void TriggerComplete()
    {
        KillHand();

        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }

        // Removing the handler here too leaves none behind if the moment completes while still
        // waiting for the interaction to finish.
        KittyController.onFurnitureInteractionComplete -= InteractionComplete;

        DisableLockKittyDrag();

        base.TriggerComplete();
    }

    #endregion

    /// <summary>
    /// A null target accepts any cat. In every case the interaction must come from the player
    /// dropping the cat.
    /// </summary>
    bool ValidCat(KittyController cat)
    {
        return (targetedKitty == null || targetedKitty == cat) && cat.InteractionCausedByPlayerDrop;
    }

    /// <summary>
    /// An empty target id accepts any furniture. Otherwise the item's ItemId must match.
    /// </summary>
    bool ValidFurniture(FurnitureItem item)
    {
        return string.IsNullOrEmpty(targetFurnitureId) || item.Data.ItemId == targetFurnitureId;
    }
}
