/*
 * Non-UI moment that walks the player through a cat profile. Preparation locks every HUD button
 * and the profile's close button, and makes ShowPopupAfterDelay run when the profile opens. After
 * half a second an optional dialogue plays. The profile panel is then forced to add the cat to the
 * home or the collection, and the name panel may be forced to a random name. TriggerMoment only
 * listens for hidden panels; once the name panel hides, completion follows after completeDelayTime
 * and resets the visiting and profile panels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Dialogue.asset", menuName = "KittyKeeper/StoryMoments/MomentViewCatBio")]
public class StoryMomentViewCatBio : StoryMoment
{
    public enum ProfilePanelForceActions
    {
        AddToHome = 0,
        AddToCollection = 1
    }

    [SerializeField]
    private DialoguePanel.Expressions[] expressions;

    [SerializeField]
    private DialogueComponent[] dialogue;

    [SerializeField]
    private string roomId;
    private RoomManager targetRoom;
    private KittyController targetCat;

    [SerializeField]
    private ProfilePanelForceActions profilePanelAction;

    [SerializeField]
    private float completeDelayTime = 0.5f;

    [SerializeField]
    private bool forceRandomName;

    /// <summary>
    /// When not empty, the current room is set to roomId and the next room selection is forced to
    /// this room.
    /// </summary>
    [SerializeField]
    private string forceRoomSelectionRoom = string.Empty;

    public override bool IsUIMoment()
    {
        return false;
    }

    private bool triggered;

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment(false);
        HUDPanel hPanel = PanelManager.Instance.GetPanel<HUDPanel>();
        hPanel.LockButtons(hPanel.AllButtons());

        ProfilePanel pPanel = (ProfilePanel)PanelManager.Instance.GetPanel(typeof(ProfilePanel));
        pPanel.LockClose();
        pPanel.SetOpenDelegate(ShowPopupAfterDelay);

        if (!string.IsNullOrEmpty(forceRoomSelectionRoom))
        {
            // The target room is looked up here, as targetRoom is set only later in this method.
            HouseController.Instance.CurrentRoom = HouseController.Instance.GetRoom(roomId);
            RoomSelectionManager.Instance.ForceSingleRoomNextShow(forceRoomSelectionRoom);
        }

        // After a restart, the visiting panel opens in first-time mode and targetRoom and
        // targetCat stay unset; otherwise they are read from roomId's room.
        if (firstMomentAfterRestart)
        {
            VisitingPanel vPanel = (VisitingPanel)PanelManager.Instance.GetPanel(typeof(VisitingPanel));
            vPanel.PrepareForFTU();
            vPanel.Show();
        }
        else
        {
            targetRoom = HouseController.Instance.GetRoom(roomId);
            // Takes the last cat in the room's list, so the room must hold at least one cat.
            targetCat = targetRoom.RoomKitties.KittiesInRoom[targetRoom.RoomKitties.KittiesInRoom.Count - 1];
        }
    }
    
    public void ShowPopupAfterDelay()
    {
        StoryMomentManager.Instance.StartCoroutine(ShowPopupAfterTime());
    }

    private IEnumerator ShowPopupAfterTime()
    {
        if (dialogue != null && dialogue.Length > 0)
            yield return new WaitForSecondsRealtime(0.5f);
        else
            yield return new WaitForSecondsRealtime(0.5f);

        if (dialogue != null && dialogue.Length > 0)
        {
            DialoguePanel dialoguePanel = (DialoguePanel)PanelManager.Instance.GetPanel(typeof(DialoguePanel));
            dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogue, DialogueShown, true);
        }
        else
        {
            DialogueShown();
        }
    }

    private void DialogueShown()
    {
        ProfilePanel pPanel = (ProfilePanel)PanelManager.Instance.GetPanel(typeof(ProfilePanel));
        // Only one branch runs, since profilePanelAction holds a single value.
        if (profilePanelAction == ProfilePanelForceActions.AddToCollection)
        {
            pPanel.ForceAddToCollection();
        }
        if (profilePanelAction == ProfilePanelForceActions.AddToHome)
        {
            pPanel.ForceAddToHouse();
        }

        if (forceRandomName)
        {
            NamePanel np = (NamePanel)PanelManager.Instance.GetPanel(typeof(NamePanel));
            np.ForceRandom();
        }
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        TorvaRa.MKLog.Log("TriggerMoment called for cat bio view.", "magenta");
        triggered = true;
        // Completion waits for the name panel to hide; OnPanelHidden removes this subscription.
        PanelManager.Instance.onPanelHidden += OnPanelHidden;
    }

    private IEnumerator DelayCompleteIE()
    {
        TorvaRa.MKLog.Log("Starting delay", "magenta");
        if (completeDelayTime > 0)
        {
            yield return new WaitForSecondsRealtime(completeDelayTime);
        }
        HUDPanel hud = PanelManager.Instance.GetPanel<HUDPanel>();
        hud.UnlockButtons(hud.AllButtons());
        TorvaRa.MKLog.Log("Delay complete, triggering complete.", "magenta");
        TriggerComplete();
    }

    private void OnPanelHidden(Panel panel)
    {
        if (panel is NamePanel)
        {
            TorvaRa.MKLog.Log("Name panel hidden, starting delay.", "magenta");
            PanelManager.Instance.onPanelHidden -= OnPanelHidden;
            HUDPanel hud = PanelManager.Instance.GetPanel<HUDPanel>();
            // HUD buttons stay locked during the delay and unlock just before completion, which
            // comes at once with no delay.
            hud.LockButtons(hud.AllButtons());
            StoryMomentManager.Instance.StartCoroutine(DelayCompleteIE());
        }
    }

    /// <summary>
    /// The base completion runs first, then both panels this moment forced leave their forced
    /// modes.
    /// </summary>
    protected override void TriggerComplete()
    {
        base.TriggerComplete();

        VisitingPanel vPanel = (VisitingPanel)PanelManager.Instance.GetPanel(typeof(VisitingPanel));
        vPanel.ReturnToNormal();
        ProfilePanel pPanel = (ProfilePanel)PanelManager.Instance.GetPanel(typeof(ProfilePanel));
        pPanel.ReturnToNormal();
    }
}
