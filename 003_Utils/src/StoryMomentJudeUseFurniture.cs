/*
 * Story moment that moves a chosen living-room kitty onto a piece of furniture and then into the
 * kitty camera, followed by a delayed Jude dialogue. PrepareMoment finds the target cat from a
 * configured id, the LAST_COMMON keyword or a room index. It finds the furniture by id, with the
 * first loaded piece as fallback, enters the room camera and ties the forced kitty quest to that
 * cat. The kitty's own action choice is locked for a second while a coroutine puts it on the
 * furniture and switches to its camera. TriggerMoment waits, shows the dialogue and completes when
 * that ends.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentJudeUseFurniture")]
public class StoryMomentJudeUseFurniture : StoryMoment
{
    [SerializeField] private DialogueComponent[] dialogue;
    
    [SerializeField] private float dialogueDelay = 2f;
    
    [SerializeField] private int catIndex;

    [SerializeField] private string catId;

    [SerializeField] private string targetFurnitureId;

    private string targetCatId;
    
    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        // A prepared moment returns at once, so repeated calls do not start the camera moves and
        // coroutines again.
        if (prepared)
            return;

        RoomManager room = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);

        KittyController targetedKitty = null;
        
        // If cat ID provided, check the living room, if any cat matches, select it as target
        if (!string.IsNullOrEmpty(catId))
        {
            targetCatId = catId;

            // Special case - use the last common cat in the collection
            if (targetCatId == "LAST_COMMON")
            {
                var targetCat = PlayerKitties.Instance.CatCollection.LastOrDefault(x => x.rarity == KittyController.Rarity.Common);

                targetCatId = targetCat != null ? targetCat.catId : null;
            }
            
            
            if (room.RoomKitties.KittiesInRoom != null)
            {
                // The loop does not stop at a match, so if several kitties share the id, the last
                // one in the list wins.
                foreach (KittyController kitty in room.RoomKitties.KittiesInRoom)
                {
                    if (kitty.Attributes.catId == targetCatId)
                    {
                        // Match! Save this as the targeted kitty.
                        targetedKitty = kitty;
                    }
                }
            }
        }

        // If no targeted kitty, use the previous catIndex method
        if (targetedKitty == null && room.RoomKitties.KittiesInRoom != null && room.RoomKitties.KittiesInRoom.Count >= (catIndex + 1))
        {
            targetedKitty = room.RoomKitties.KittiesInRoom[catIndex];
            targetCatId = targetedKitty.Attributes.catId;
        }

        base.PrepareMoment();
        
        // Find furniture using the ID
        FurnitureItem targetedFurniture = room.GetFurnitureWithId(targetFurnitureId);

        // Use the first loaded furniture if nothing found.
        if (targetedFurniture == null)
        {
            // With no furniture found by id, the first entry of the loaded furniture list is used.
            targetedFurniture = room.GetLoadedFurniture()[0];
        }
        
        // Need to enter the room first
        if (MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Room)
        {
            MasterCamera.Instance.EnterRoomCam(room, true);
        }
        
        // Confirm targeted cat with forced kitty quest start.
        if (OnStateInitialise.forceKittyQuestOnStart != null)
        {
            // The condition gets targetCatId even when no kitty was targeted, and then carries
            // whatever that field holds at this point.
            OnStateInitialise.forceKittyQuestOnStart.AddOrReplaceCondition(KittyQuest.KittyQuestCondition.ConditionType.Cat, targetCatId);
        }

        if (targetedKitty != null)
        {
            // Remove any existing kitties from the furniture we're targeting 
            if (room.RoomKitties.KittiesInRoom.Count > 0)
            {
                // Other kitties are removed from the target furniture so that the chosen kitty can
                // be put on it.
                targetedFurniture.PurgeInteractingKitties();
            }
            
            // The one-second lock outlasts the end-of-frame wait plus the half-second delay before
            // the kitty camera, so the kitty cannot pick another action while it is moved and the
            // camera switches.
            StoryMomentManager.Instance.StartCoroutine(TemporaryActionLock(targetedKitty, 1f));
            HouseController.Instance.StartCoroutine(EnterKittyCamWithDelay(targetedFurniture, targetedKitty));
        }
    }


    private IEnumerator TemporaryActionLock(KittyController kitty, float lockDuration)
    {
        kitty.SetChooseActionLock(true);
        yield return new WaitForSecondsRealtime(lockDuration);
        kitty.SetChooseActionLock(false);
    }
    
    private IEnumerator EnterKittyCamWithDelay(FurnitureItem item, KittyController targetedKitty, float delay = 0.5f)
    {
        if (targetedKitty == null)
            yield break;
        
        // Waits for the end of the frame before the instant interaction, then 0.5 real seconds
        // before the camera follows the kitty.
        yield return new WaitForEndOfFrame();
        
        targetedKitty.InstantFurnitureInteraction(item);
        
        yield return new WaitForSecondsRealtime(delay);
        
        MasterCamera.Instance.EnterKittyCam(targetedKitty, false);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        StoryMomentManager.Instance.StartCoroutine(DelayDialogue());
    }

    private IEnumerator DelayDialogue()
    {
        // dialogueDelay is in real seconds, 2 by default. With no dialogue lines the moment
        // completes right after the wait; otherwise TriggerComplete runs when the dialogue ends.
        yield return new WaitForSecondsRealtime(dialogueDelay);

        if (dialogue.Length == 0)
        {
            TriggerComplete();
            yield break;
        }
        
        Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogue, TriggerComplete, false);
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    public override void SetReminder()
    {

    }
}
