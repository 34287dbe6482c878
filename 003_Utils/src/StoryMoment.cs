/*
 * A base asset for one step of a scripted story sequence: it carries its id, triggers, reminder
 * text terms and two inspector blocks. One block says what to lock when the step starts, the other
 * what to release when it ends. PrepareMoment runs once per loaded instance, setting the quest
 * popup reminder and applying the start locks. Subclasses call TriggerComplete when the step is
 * done, which ticks the reminder, releases locks, has StoryMomentManager advance the current group
 * and stops the tap coroutine. The lock helpers write shared singleton state, so a lock set by one
 * moment stays until some moment clears it.
 */
using System;
using System.Collections.Generic;
using TorvaRa;
using UnityEngine;
using TorvaRa.Analytics;

public abstract class StoryMoment : ScriptableObject
{
	[SerializeField]
	private string momentId;
	public string MomentId { get { return momentId; } }
	[SerializeField]
	protected StoryMomentManager.MomentTriggers momentTrigger;
	public StoryMomentManager.MomentTriggers MomentTrigger { get {return momentTrigger;} }
	[SerializeField]
	private StoryMomentManager.AnytimeMomentTriggers anyTimeTrigger;
	public StoryMomentManager.AnytimeMomentTriggers AnytimeTrigger { get {return anyTimeTrigger;} }
	/// <summary>
	/// Not saved by Unity serialization, so it starts false when the asset is loaded; it stops
	/// PrepareMoment from running its setup twice on the same instance.
	/// </summary>
	[NonSerialized]
	protected bool prepared = false;
	[SerializeField]
	protected bool skipWaitBeforeNextState = false;
	public bool SkipWaitBeforeNextState { get { return skipWaitBeforeNextState; } }

	public abstract bool IsUIMoment ();

	[SerializeField]
	protected string[] terms;
	protected string DefaultReminderText { get { return GetReminderText (0); } }
	/// <summary>
	/// Returns null when there are no terms or the index is past the end. With two terms, index 2
	/// gives 2 &gt; 1 and returns null, while index 1 returns the translation of terms[1].
	/// </summary>
	protected string GetReminderText(int index)
	{
		if (terms == null || terms.Length < 1 || index > terms.Length - 1)
			return null;

		return Translation.Get(terms[index]);
	}
	/// <summary>
	/// Subclasses override this to build their reminder; the default is the first term's
	/// translation, or null when there are none.
	/// </summary>
	protected virtual string ProcessedReminderText { get { return DefaultReminderText; } }
	protected string TapQuestButtonReminderText { get { return Translation.Get("StoryMoments/Common/ReminderText/TapQuestButton");} }
	protected string DoneReminderText { get { return Translation.Get("StoryMoments/Common/ReminderText/TapDoneToConfirm"); } }

	[Serializable]
	public class DialogueTerm<T>
	{
		protected int index = 0;
	}
	[SerializeField, Tooltip("currently not in use but could be used to replace multiple dialogue components across story moment objects")]
	protected DialogueComponent[] dialogueTerms;
	public string[] Terms { get { return terms; } }
	public DialogueComponent[] DialogueTerms { get { return dialogueTerms; } }

	[SerializeField]
	private bool isFreePlay = false;
	public bool IsFreePlay {get{return isFreePlay;} }

	[Space (10), Header ("On State Start")]
	public SetOnStateInitialise OnStateInitialise;
	[Header ("On State End")]
	public SetOnStateComplete OnStateComplete;


	/// <summary>
	/// The flag is set before the reminder and locks are applied, so any second call returns at
	/// once; the restart argument is left to overrides.
	/// </summary>
	public virtual void PrepareMoment(bool firstMomentAfterRestart = false)
	{
		if (prepared)
			return;

		MKLog.Log ("Preparing moment: " + momentId);
		prepared = true;
		SetReminder ();
		InitialiseLockDown ();
	}

	/// <summary>
	/// Pushes the reminder to the quest popup panel, which receives null when the moment has no
	/// terms.
	/// </summary>
	public virtual void SetReminder()
	{
		SetReminderText (ProcessedReminderText);
	}

	public virtual void SetTick()
	{
		SetReminderTick (true);
	}

	protected void SetReminderText(string text)
	{
		PanelManager.Instance.GetPanel<QuestPopupPanel> ().SetStoryMomentReminder (text);
	}

	protected void SetReminderTick(bool ticked)
	{
		PanelManager.Instance.GetPanel<QuestPopupPanel> ().SetStoryMomentReminderTick (ticked);
	}

	/// <summary>
	/// Does nothing in the base; subclasses override it.
	/// </summary>
	public virtual void TriggerMoment()
	{
	}

	/// <summary>
	/// Stopped through StoryMomentManager, and Unity's StopCoroutine only stops a routine started
	/// on that same MonoBehaviour, so code filling this field must start it there.
	/// </summary>
	Coroutine tapRoutine;
	/// <summary>
	/// Order matters: the locks are released before the group is advanced, so a next moment that
	/// starts at once keeps the locks and flags its own setup sets.
	/// </summary>
	protected virtual void TriggerComplete()
	{
		// KillUITap runs after the manager call and only stops this moment's own routine, so the
		// next moment's setup is left alone.
		SetTick ();
		ReleaseLockDown ();
		StoryMomentManager.Instance.CompleteMomentOnCurrentGroup (this);
		KillUITap ();
	}

	protected void KillUITap()
	{
		if (tapRoutine != null)
		{
			StoryMomentManager.Instance.StopCoroutine (tapRoutine);
			tapRoutine = null;
		}
	}

	/// <summary>
	/// Flags left false change nothing, so locks from earlier moments carry over; the five
	/// assignments at the end are unconditional and overwrite whatever the previous moment set.
	/// </summary>
	private void InitialiseLockDown()
	{

		if (OnStateInitialise.requiresTutorialRoom)
			ConfigureTutorialRoom ();

		if (OnStateInitialise.lockTutorialRoomButtons)
			LockTutorialRoomButtons ();

		if (OnStateInitialise.lockAllGestures)
			LockAllGestures ();

		if (OnStateInitialise.lockInRoom)
			LockInRoom ();

		if (OnStateInitialise.lockInPan)
			LockInPan ();

		if (OnStateInitialise.lockPan)
			LockPan ();

		if (OnStateInitialise.lockTap)
			LockTap ();

		if (OnStateInitialise.lockPinch)
			LockPinch ();

		if (OnStateInitialise.lockRotate)
			LockRotate ();

		if (OnStateInitialise.lockKittyDrag)
			LockKittyDrag ();

		if (OnStateInitialise.lockKittyTap)
			LockKittyTap ();

		if (OnStateInitialise.lockFurnitureRemoval)
			LockFurnitureRemoval ();

		if (OnStateInitialise.lockFurnitureDone)
			LockFurnitureDone ();

        if (OnStateInitialise.lockFurnitureEditing)
            LockFurnitureEditing();

        if (OnStateInitialise.lockAllButtons)
            LockAllButtons();

        // Locking quest cells wins: the map lock is applied only when quest cells are not locked.
        if (OnStateInitialise.lockQuestCells)
			LockQuestCells ();
		else if (OnStateInitialise.lockMap)
			LockMapButton ();

		if (OnStateInitialise.hideAllButtons)
			HideAllButtons ();
		if (OnStateInitialise.hideAllButtonPerminently)
			HideAllButtonsPerminently ();

		if (OnStateInitialise.lockKittyVisits)
			LockKittyVisit ();

		if (OnStateInitialise.lockKittyInfo)
			LockKittyInfo ();

		// ReleaseLockDown checks this same start flag and sets LockXP back to true, so natural
		// level-up stays open only while this moment runs.
		if (OnStateInitialise.unlockNaturalLevelUp)
			LockdownManager.Instance.LockXP = false;

		if (OnStateInitialise.unlockNormalQuests)
			KittyQuestManager.Instance.PostFtuQuestsEnabled = true;

		// The start quest is skipped when the quest in slot 0 already comes from this factory, so
		// preparing again does not start it a second time.
		if (OnStateInitialise.forceKittyQuestOnStart != null && !QuestAlreadyActive(OnStateInitialise.forceKittyQuestOnStart))
			KittyQuestManager.Instance.Quests.StartQuest(OnStateInitialise.forceKittyQuestOnStart.GenerateQuest());

		if (OnStateInitialise.forceNextKittyQuestOnStart != null)
			KittyQuestManager.Instance.SetPendingQuest(OnStateInitialise.forceNextKittyQuestOnStart.GenerateQuest());

		// Clamps the current count of the hardware into the range and writes it back: with min 2
		// and max 5, a count of 7 becomes 5 and a count of 1 becomes 2.
		if (OnStateInitialise.hardwareLimit.clamp && OnStateInitialise.hardwareLimit.hardware != null)
		{
			int count = Mathf.Clamp (HardwareManager.Instance.GetHardwareCount (OnStateInitialise.hardwareLimit.hardware), OnStateInitialise.hardwareLimit.min, OnStateInitialise.hardwareLimit.max);
			HardwareManager.Instance.SetHardware (OnStateInitialise.hardwareLimit.hardware, count);
		}

        if (OnStateInitialise.lockPhotoButton)
            PanelManager.Instance.GetPanel<HUDPanel>().SetCameraButtonInteractive(false);

        if (OnStateInitialise.ignoreRestoreReminderText)
			PanelManager.Instance.GetPanel<QuestPopupPanel> ().IgnoreNextRestoreReminderText = true;

        MasterCamera.Instance.IgnoreNextShowCatMenu = OnStateInitialise.ignoreNextCatMenuShow;
		MasterCamera.Instance.LockSuitcaseTouch = OnStateInitialise.lockSuitcaseTouch;
		KittyController.LockRandomFurnitureInteraction = OnStateInitialise.lockRandomInteractions;
		ItemPlacement.Instance.LockInteractionOnPlacement = OnStateInitialise.lockInteractionOnPlacement;
		HouseController.Instance.FtuReadyToRenovateFY02 = OnStateInitialise.enableFocusCameraOnRoom;
	}

	/// <summary>
	/// Looks only at the quest at index 0; a quest there that is not a KittyQuest reaches the
	/// factory check as null.
	/// </summary>
	private bool QuestAlreadyActive(KittyQuestFactory factory)
	{
		TorvaRa.Quests.IQuest quest = KittyQuestManager.Instance.Quests.GetQuest (0);
		if (quest == null)
			return false;

		return factory.IsQuestFromFactory (quest as KittyQuest);
	}

	/// <summary>
	/// Undoes only what OnStateComplete asks for; pan, tap, pinch and rotate locks set at start are
	/// not touched here and stay in place after this runs.
	/// </summary>
	protected void ReleaseLockDown()
	{
		if (OnStateComplete.cleanUpTutorialRoom)
			CleanUpTutorialRoom ();

		if (OnStateComplete.unlockTutorialRoomButtons)
			UnlockTutorialRoomButtons ();
		
		if (OnStateComplete.unlockAllGestures)
			UnlockAllGestures ();

		if (OnStateComplete.disableLockInRoom)
			DisableLockInRoom ();

		if (OnStateComplete.disableLockInPan)
			DisableLockInPan ();

        if (OnStateComplete.disableLockKittyDrag)
            DisableLockKittyDrag ();
        
        if (OnStateComplete.disableLockKittyTap)
            DisableLockKittyTap ();

        if (OnStateComplete.disableLockFurnitureRemoval)
            DisableLockFurnitureRemoval ();

        if (OnStateComplete.disableLockFurnitureDone)
            DisableLockFurnitureDone ();

        if (OnStateComplete.disableLockFurnitureEditing)
            DisableLockFurnitureEditing();

        if (OnStateComplete.disableLockAllButtons)
			UnlockAllButtons ();

		// Mirrors the start: unlocking quest cells wins, and the map is unlocked only when quest
		// cells are not.
		if (OnStateComplete.disablelockQuestCells)
			UnlockQuestCells ();
		else if (OnStateComplete.disableMapLock)
			DisableLockMap ();

		if (OnStateComplete.ShowAllButtons)
			ShowAllButtons ();

		if (OnStateComplete.disableLockKittyVisits)
			DisableLockKittyVisit ();

		if (OnStateComplete.disableLockKittyInfo)
			DisableLockKittyInfo ();

		if (OnStateInitialise.unlockNaturalLevelUp)
		{
			LockdownManager.Instance.LockXP = true;
		}

        if (OnStateComplete.disableLockPhoto)
            PanelManager.Instance.GetPanel<HUDPanel>().SetCameraButtonInteractive(true);

        // A non-empty room name sends the camera back to pan, moves it to that room's camera node
        // and pulses the room's renovate image.
        if (!string.IsNullOrEmpty(OnStateComplete.selectedRoom))
        {
			var room = HouseController.Instance.GetRoom (OnStateComplete.selectedRoom);
			MasterCamera.Instance.ReturnToPan (false);
			MasterCamera.Instance.SetPassiveCamPosition (room.RoomCameraNode.cameraPosition.position);
            room.RenovateInfo.PulseMainImage (true);
        }

		if (OnStateComplete.forceKittyQuestOnComplete != null)
            KittyQuestManager.Instance.Quests.StartQuest(OnStateComplete.forceKittyQuestOnComplete.GenerateQuest());

		if (OnStateComplete.unlockRandomInteractions)
			KittyController.LockRandomFurnitureInteraction = false;

		if (OnStateComplete.unlockInteractionOnPlacement)
			ItemPlacement.Instance.LockInteractionOnPlacement = false;

		// Always overwritten with the completion flag's value, replacing what InitialiseLockDown
		// set.
		HouseController.Instance.FtuReadyToRenovateFY02 = OnStateComplete.disableFocusCameraOnRoom;
    }

    //Lockdown Methods
    public void ConfigureTutorialRoom()
	{
		// Scans the scene for a TutorialRoom and uses it directly, so one must be present when
		// requiresTutorialRoom is set.
		var tutorialRoom = UnityEngine.Object.FindObjectOfType<TutorialRoom> ();
		tutorialRoom.ConfigureTutorialRoom ();
    }

	public void LockTutorialRoomButtons()
	{
		HUDPanel hud = (HUDPanel) PanelManager.Instance.GetPanel (typeof(HUDPanel));
		hud.LockTutorialRoomButtons = true;
	}

	public void LockAllGestures()
	{
		MasterCamera.Instance.LockGestures (true);
	}

	public void LockInRoom()
	{
		MasterCamera.Instance.LockPlayerInRoom = true;
	}
		
	public void LockInPan()
	{
		MasterCamera.Instance.LockPlayerInPan = true;
	}

	public void LockPan()
	{
		MasterCamera.Instance.LockPan ();
	}

	public void LockTap()
	{
		MasterCamera.Instance.LockTap ();
	}

	public void LockPinch()
	{
		MasterCamera.Instance.LockPinch ();
	}

	public void LockRotate()
	{
		MasterCamera.Instance.LockRotate ();
	}

    public void LockKittyDrag()
    {
		MasterCamera.Instance.LockKittyDrag = true;
    }

    public void LockKittyTap()
    {
		MasterCamera.Instance.LockKittyTap = true;
    }

    public void LockFurnitureRemoval()
    {
        ItemPlacement.Instance.LockFurnitureRemoval = true;
    }

    public void LockFurnitureDone()
    {
        ItemPlacement.Instance.LockFurnitureDone = true;
    }

    public void LockFurnitureEditing()
    {
        ItemPlacement.Instance.LockFurnitureEditing = true;
    }

    public void LockKittyVisit()
	{
		LockdownManager.Instance.LockCatVisits = true;
	}

    /// <summary>
    /// Also locks the quest popup cells; UnlockAllButtons undoes both and turns cat menu exploring
    /// back on.
    /// </summary>
    public void LockAllButtons()
    {
        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.LockButtons(hud.AllButtons ());
		PanelManager.Instance.GetPanel<QuestPopupPanel>().LockCells();
    }

	public void LockQuestCells()
	{
		PanelManager.Instance.GetPanel<QuestPopupPanel> ().LockCells ();
	}

    /// <summary>
    /// Besides locking the HUD map button, turns off exploring from the cat menu through a static
    /// flag.
    /// </summary>
    public void LockMapButton()
    {
        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.LockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.Map });
        CatMenu.exploreEnabled = false;
    }

	/// <summary>
	/// The argument is the reverse of the name: locking passes false and DisableLockKittyInfo
	/// passes true.
	/// </summary>
	public void LockKittyInfo()
	{
		PanelManager.Instance.GetPanel<ProfilePanel> ().LockKittyInfo (false);
	}

	public void HideAllButtons()
	{
		HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel (typeof(HUDPanel));
		hud.HideButtons ();
	}

    /// <summary>
    /// Passes true where HideAllButtons uses HideButtons' default argument.
    /// </summary>
    public void HideAllButtonsPerminently()
    {
        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.HideButtons(true);
    }

    //Unlock Methods
    public void CleanUpTutorialRoom()
	{
		// Unlike ConfigureTutorialRoom, a missing TutorialRoom is simply skipped.
		var tutorialRoom = UnityEngine.Object.FindObjectOfType<TutorialRoom> ();
		if (tutorialRoom != null)
			tutorialRoom.CleanUp ();
	}

	public void UnlockTutorialRoomButtons()
	{
		HUDPanel hud = (HUDPanel) PanelManager.Instance.GetPanel (typeof(HUDPanel));
		hud.LockTutorialRoomButtons = false;
	}

	public void UnlockAllGestures()
	{
		MasterCamera.Instance.LockGestures (false);
	}

	public void DisableLockInRoom()
	{
		MasterCamera.Instance.LockPlayerInRoom = false;
	}

	public void DisableLockInPan()
	{
		MasterCamera.Instance.LockPlayerInPan = false;
	}

    public void DisableLockKittyDrag()
    {
		MasterCamera.Instance.LockKittyDrag = false;
    }

    public void DisableLockKittyTap()
    {
		MasterCamera.Instance.LockKittyTap = false;
    }

    public void DisableLockFurnitureRemoval()
    {
        ItemPlacement.Instance.LockFurnitureRemoval = false;
    }

    public void DisableLockFurnitureDone()
    {
        ItemPlacement.Instance.LockFurnitureDone = false;
    }

    public void DisableLockFurnitureEditing()
    {
        ItemPlacement.Instance.LockFurnitureEditing = false;
    }

    public void DisableLockKittyVisit()
	{
		LockdownManager.Instance.LockCatVisits = false;
	}

	public void DisableLockKittyInfo()
	{
		PanelManager.Instance.GetPanel<ProfilePanel> ().LockKittyInfo (true);
	}

    public void DisableLockMap()
    {
        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.UnlockButtons(new List<HUDPanel.Buttons> { HUDPanel.Buttons.Map });
        CatMenu.exploreEnabled = true;
    }

    /// <summary>
    /// Also re-enables cat menu exploring, which LockAllButtons itself does not turn off.
    /// </summary>
    public void UnlockAllButtons()
    {
        HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel(typeof(HUDPanel));
        hud.UnlockButtons(hud.AllButtons());
        PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockCells();
        CatMenu.exploreEnabled = true;
    }

	public void UnlockQuestCells()
	{
		PanelManager.Instance.GetPanel<QuestPopupPanel> ().UnlockCells ();
	}

	public void ShowAllButtons()
	{
        MKLog.Log("Show All Buttons");
		HUDPanel hud = (HUDPanel)PanelManager.Instance.GetPanel (typeof(HUDPanel));
		hud.ShowButtons (true);
    }
}
