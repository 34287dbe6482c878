/*
 * A tutorial moment that focuses the camera on a specific cat and then plays dialogue.
 * PrepareMoment settles catId. If the id matches no spawned kitty and no saved kitty, the last cat
 * in CatCollection is used instead. It then finds that cat in the rooms, enters the kitty camera
 * and hides the cat's menu at the end of the frame. TriggerMoment waits two scaled seconds before
 * showing the dialogue, and closing the dialogue completes the moment.
 */
using UnityEngine;
using System.Linq;
using System.Collections;

[CreateAssetMenu(fileName = "New Moment View Cat.asset", menuName = "KittyKeeper/StoryMoments/MomentViewCat")]
public class StoryMomentViewNewCat : StoryMoment
{
    [SerializeField]
    private string catId;
    [SerializeField]
    private DialoguePanel.DialogueCharacters dialogueCharacter;
    [SerializeField]
    private DialogueComponent[] dialogue;

    public override bool IsUIMoment()
    {
        return false;
    }

    #region Moment Trigger Methods

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment();

        // New Kitty

        KittyItem kittyItem = KittyManager.Instance.GetKittyItem(catId);

        if (kittyItem != null)
        {
            // Found an entity already, we don't need to do anything
        }
        else
        {
            // Haven't found this cat yet
            CustomKittyAttributes attributes = PlayerKitties.Instance.GetKitty(catId);

            if (attributes == null)
            {
                // Couldn't find a legitimate cat, use the last one he found
                attributes = PlayerKitties.Instance.CatCollection.Last();
                // The serialized field itself is overwritten, so later calls on this asset use the
                // fallback id. Last() throws if CatCollection is empty.
                catId = attributes.catId;
            }
        }

        // If no object for the cat is found in any room, the camera is left where it is.
        GameObject targetObj = HouseController.Instance.FindCatInRooms(catId);
        if (targetObj != null)
        {
            MasterCamera.Instance.EnterKittyCam(targetObj.GetComponent<KittyController>(), false);   
            StoryMomentManager.Instance.StartCoroutine(HideCatMenuIE());
        }
    }

    private IEnumerator HideCatMenuIE()
    {
        // The menu is hidden only after the rest of this frame, after EnterKittyCam. The cat is
        // looked up again and skipped if it is not found.
        yield return new WaitForEndOfFrame();
        GameObject targetCatGO = HouseController.Instance.FindCatInRooms(catId);
        if (targetCatGO != null)
        {
            targetCatGO.GetComponent<KittyController>().HideCatMenu();
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        StoryMomentManager.Instance.StartCoroutine(DelayDialogueIE(2));
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    IEnumerator DelayDialogueIE(float delay = 2)
    {
        // Scaled time, so this wait stretches or stops with Time.timeScale.
        yield return new WaitForSeconds(delay);
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(dialogueCharacter, dialogue, TriggerComplete, false);
    }

    #endregion

    public override void SetReminder()
    {
    }
}
