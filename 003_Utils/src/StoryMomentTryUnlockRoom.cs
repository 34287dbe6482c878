/*
 * Non-UI moment guiding the player to try unlocking a room while cats are exploring. Preparation
 * waits until item placement leaves edit mode. It then locks the renovate panel's close and
 * hardware purchase, moves the camera to the target room, pulses its image, and fills [CatName] in
 * a copy of the dialogue. TriggerMoment waits two seconds and checks readiness. If ready, the main
 * dialogue plays and the moment completes when it ends. If not, a wait dialogue plays, one
 * exploring cat's return is pulled to five seconds away, and a poll reopens the renovate panel
 * once the game is idle and ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentUnlockRoomThree")]
public class StoryMomentTryUnlockRoom : StoryMoment
{
    [SerializeField]
    private DialogueComponent[] dialogueComponent;
    /// <summary>
    /// Array built from dialogueComponent in WaitForSafeStart; the cat-name keyword is added to its
    /// first element, and this array is what the main dialogue shows.
    /// </summary>
    private DialogueComponent[] dialogueComponentsEditable;

    /// <summary>
    /// Room id passed to HouseController.GetRoom for the renovate panel and camera;
    /// exploringKittyRoom below is the id of the room whose cat is named.
    /// </summary>
    [SerializeField]
    private string targetRoom;

    [SerializeField]
    private string exploringKittyRoom;

    [SerializeField]
    private DialogueComponent[] waitRequiredDialogue;

    [SerializeField]
    private bool forceFreeExploring;

    public override bool IsUIMoment()
    {
        return false;
    }

    /// <summary>
    /// Looked up by name on first use and cached for the readiness and exploring-cat checks.
    /// </summary>
    private LocationItem waverlyPark;
    private LocationItem downtown;

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);
        StoryMomentManager.Instance.StartCoroutine(WaitForSafeStart());
    }

    private IEnumerator WaitForSafeStart()
    {
        // Polled once per frame, so the setup never starts while the player is mid-placement.
        while (ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None)
            yield return null;

        dialogueComponentsEditable = dialogueComponent.ToArray();
        RenovatePanel renovatePanel = PanelManager.Instance.GetPanel<RenovatePanel>();
        renovatePanel.LockClose(true);
        renovatePanel.LockHardwarePurchase(true);

        RoomManager exploringKittyRoomManager = HouseController.Instance.GetRoom(exploringKittyRoom);
        RoomManager targetRoomManager = HouseController.Instance.GetRoom(targetRoom);
        MasterCamera.Instance.ReturnToPan(false);
        MasterCamera.Instance.SetPassiveCamPosition(targetRoomManager.RoomCameraNode.cameraPosition.position);

        targetRoomManager.RenovateInfo.PulseMainImage(true);

        KittyController targetCat = null;
        // The first non-hero cat found supplies the name; if there is none, no keyword is added.
        foreach (KittyController catController in exploringKittyRoomManager.RoomKitties.KittiesInRoom)
        {
            if (!catController.IsHeroCat)
            {
                targetCat = catController;
                break;
            }
        }

        if (targetCat != null)
        {
            // Needs dialogueComponent to hold at least one element, since index 0 is the line that
            // names the cat.
            dialogueComponentsEditable[0].AddKeywords
            (
                new Translation.KeyWordReplacement[]
                {
                    new Translation.KeyWordReplacement()
                    {
                        key = "[CatName]",
                        value = targetCat.Attributes.Name
                    }
                }
            );
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        StoryMomentManager.Instance.StartCoroutine(ShowDialogue(2f));
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    private IEnumerator ShowDialogue(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        if (ReadyToProceedToExploration())
        {
            PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponentsEditable, DialogueComplete);
            if (forceFreeExploring)
                PanelManager.Instance.GetPanel<LuresPanel>().forceFreeExploringCost = true;
        }
        else
        {
            // When the wait dialogue closes, the renovate panel hides and the first exploring cat
            // is set to return five seconds from now, so the readiness wait below stays short.
            PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, waitRequiredDialogue, () =>
            {
                PanelManager.Instance.GetPanel<RenovatePanel>().Hide();

                CustomKittyAttributes attributes = GetFirstExploringCat();
                if (attributes != null)
                {
                    attributes.explorationReturn = DateTime.Now.AddSeconds(5);
                }

                StoryMomentManager.Instance.StartCoroutine(WaitForReadyness());
            });
        }
    }

    private IEnumerator WaitForReadyness()
    {
        // Rechecks every 0.5 seconds of scaled time. It waits until readiness holds, no edit mode
        // or room selection is running, and no panel is active; then it reopens the renovate panel
        // on the target room.
        while (!ReadyToProceedToExploration() || ItemPlacement.Instance.CurrentEditMode != ItemPlacement.EditModes.None || RoomSelectionManager.Instance.IsSelectingRoom || PanelManager.Instance.GetActivePanel() != null)
        {
            yield return new WaitForSeconds(0.5f);
        }

        TorvaRa.MKLog.Log("Wait complete, showing.");
        RenovatePanel renovatePanel = PanelManager.Instance.GetPanel<RenovatePanel>();
        renovatePanel.Configure(HouseController.Instance.GetRoom(targetRoom));
        renovatePanel.Show();
    }

    private void DialogueComplete()
    {
        // The coroutine runs on CoroutineHelper and acts one frame after TriggerComplete.
        CoroutineHelper.Instance.StartCoroutine(DelayCloseHand());

        TriggerComplete();
    }

    /// <summary>
    /// Releases the close lock set in WaitForSafeStart and points the player at the close button
    /// with a pulse and a hand.
    /// </summary>
    private IEnumerator DelayCloseHand()
    {
        yield return null;
        RenovatePanel renovatePanel = PanelManager.Instance.GetPanel<RenovatePanel>();
        renovatePanel.LockClose(false);
        renovatePanel.PulseClose();
        renovatePanel.ShowCloseHand();
    }

    /// <summary>
    /// Returns the first cat exploring the park location, falling back to downtown only when the
    /// park has none; null when both are empty.
    /// </summary>
    private CustomKittyAttributes GetFirstExploringCat()
    {
        waverlyPark = waverlyPark ?? LocationManager.Instance.GetLocationWithName("Waverly Park");

        List<CustomKittyAttributes> attributes = ExplorationManager.Instance.GetExploringCatsForLocation(waverlyPark);
        if (attributes.Count == 0)
        {
            downtown = downtown ?? LocationManager.Instance.GetLocationWithName("Downtown");
            attributes = ExplorationManager.Instance.GetExploringCatsForLocation(downtown);
        }

        if (attributes.Count > 0)
            return attributes[0];

        return null;
    }

    /// <summary>
    /// Ready when either location has at most two exploring cats and at least one common or rare
    /// cat is home. For example, counts 3 and 2 with one common cat home give true; counts 3 and 3
    /// give false.
    /// </summary>
    private bool ReadyToProceedToExploration()
    {
        waverlyPark = waverlyPark ?? LocationManager.Instance.GetLocationWithName("Waverly Park");
        downtown = downtown ?? LocationManager.Instance.GetLocationWithName("Downtown");

        int waverlyCount = ExplorationManager.Instance.GetExploringCatsForLocation(waverlyPark).Count;
        int downtownCount = ExplorationManager.Instance.GetExploringCatsForLocation(downtown).Count;
        return (waverlyCount <= 2 || downtownCount <= 2) && PlayerKitties.Instance.GetHomeCount(KittyController.Rarity.Common) + PlayerKitties.Instance.GetHomeCount(KittyController.Rarity.Rare) > 0;
    }
}
