/*
 * Drives one room's renovation widget, showing a level-lock message, an unlocked image or a
 * construction timer depending on status. Configure stores the room and status and switches the
 * panels. While renovating, and outside the camera's placement mode, Update refreshes time left,
 * gem cost and progress every frame, and marks the room renovated once the unlock time has passed.
 * Rush finishes immediately for gems. The pulse methods place a tutorial hand, which KillHand
 * removes first and again on disable.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RenovateInfo : MonoBehaviour {
    private RoomManager currentRoom;
    // Locked
    [SerializeField]
    public TMPro.TextMeshProUGUI lockedInfo;
    // Unlocked
    [SerializeField]
    private GameObject unlockedImage;
    // Renovating
    [SerializeField]
    private GameObject constructionTimer;
    [SerializeField]
    private TextMeshProUGUI roomName;
    [SerializeField]
    private Slider progressSlider;
    [SerializeField]
    private TextMeshProUGUI progressTime;
    [SerializeField]
    private TextMeshProUGUI gemCostText;
    [SerializeField]
    private KittyButton rushButton;

    private TutorialHand tutorialHand;
    private bool pulse;

    private RenovateStatus currentStatus = RenovateStatus.None;
    public RenovateStatus CurrentStatus => currentStatus;
    public GameObject UnlockedImage => unlockedImage;
    public GameObject ConstructionTimer => constructionTimer;

    // Update is called once per frame
    private void Update() {
        if (currentStatus == RenovateStatus.Renovating && MasterCamera.Instance.CurrentCamType != CameraNode.CameraNodeTypes.Placement) {
            // Elapsed time since renovation start. Example: UnlockTimeSeconds 3600 with 900 s
            // elapsed gives delta 900 and newTimeLeft 2700.
            TimeSpan delta = DateTime.Now - HouseController.Instance.GetRenovationStartTime(currentRoom.RoomNumber);
            TimeSpan newTimeLeft = HouseController.Instance.GetRenovationStartTime(currentRoom.RoomNumber).AddSeconds(currentRoom.RoomUnlock.UnlockTimeSeconds) - DateTime.Now;
            // The cost comes from hours remaining (2700 s gives 0.75). It is stored on RoomUnlock
            // every frame, so Rush charges the current price.
            currentRoom.RoomUnlock.RushGemRequirement = Utils.Currency.CalculateGemCost((float)newTimeLeft.TotalSeconds / 3600f);
            gemCostText.text = currentRoom.RoomUnlock.RushGemRequirement.ToString();
            // Once Ready is set, Update does nothing more, because it only acts while Renovating.
            if (delta.TotalSeconds > currentRoom.RoomUnlock.UnlockTimeSeconds) {
                HouseController.Instance.SetRenovatedRoom(currentRoom.RoomNumber);
                currentRoom.CheckRenovatedStatus();
                currentStatus = RenovateStatus.Ready;
            } else {
                progressTime.text = Utils.Date.TimeFormat(newTimeLeft);
                // The slider runs from 1 down to 0. In the example, 1 - 900/3600 = 0.75.
                progressSlider.value = 1 - (float)delta.TotalSeconds / currentRoom.RoomUnlock.UnlockTimeSeconds;
            }
        }
    }

    private void OnDisable() {
        KillHand();
    }

    public void Configure(RoomManager room, RenovateStatus status) {
        currentStatus = status;
        currentRoom = room;

        // All three panels are hidden first, so only the one matching the new status ends up
        // visible.
        lockedInfo.gameObject.SetActive(false);
        unlockedImage.SetActive(false);
        constructionTimer.SetActive(false); // Renovating
        if (status == RenovateStatus.Locked) {
            lockedInfo.SetText(Utils.IconAndText.UnlocksAtLevel(room.RoomUnlock.GetUnlockedLevel(), true));
        }
        else if (status == RenovateStatus.Unlocked) {
            unlockedImage.SetActive(true);
        }
        else if (status == RenovateStatus.Renovating) {
            constructionTimer.SetActive(true);
            roomName.text = currentRoom.Name;
            gemCostText.text = currentRoom.RoomUnlock.RushGemRequirement.ToString();
        }
        // Reapplies the stored pulse flag, so a pulse set by PulseMainImage survives later
        // Configure calls.
        Animator animator = unlockedImage.GetComponent<Animator>();
        if (animator != null) {
            animator.SetBool("Pulse", pulse);
        }
    }

    public void ShowLocked() {
        StartCoroutine(ShowLockedIE(2f));
    }

    private IEnumerator ShowLockedIE(float time) {
        // Skips the call if the message is already showing, so overlapping calls don't stack. The
        // wait uses real time, so it isn't affected by time scale.
        if (lockedInfo.gameObject.activeSelf) {
            yield break;
        }
        lockedInfo.gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(time);
        lockedInfo.gameObject.SetActive(false);
    }

    public void Rush() {
        // If SpendGems fails, nothing changes and the cannot-afford flow gets the required gem
        // amount.
        if (PlayerCurrency.Instance.SpendGems(currentRoom.RoomUnlock.RushGemRequirement, string.Empty, "rushRenovation")) {
            currentStatus = RenovateStatus.Ready;
            // Camera gestures are paused only while the room is marked renovated and rechecked.
            MasterCamera.Instance.PauseGestures = true;
            HouseController.Instance.SetRenovatedRoom(currentRoom.RoomNumber);
            currentRoom.CheckRenovatedStatus();
            MasterCamera.Instance.PauseGestures = false;
        }
        else {
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Gem, currentRoom.RoomUnlock.RushGemRequirement);
        }
    }

    public void PulseRush(bool pulse = true) {
        // The pulse argument only affects the button. A hand is placed whether it is true or
        // false.
        rushButton.Pulsing = pulse;
        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)rushButton.transform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }

    public void PulseMainImage(bool pulse = true) {
        // Remembered so that Configure can reapply it to the animator.
        this.pulse = pulse;
        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)unlockedImage.transform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
        var animator = unlockedImage.GetComponent<Animator>();
        if (animator != null) {
            animator.SetBool("Pulse", pulse);
        }
    }

    /// <summary>
    /// Clears the reference so a later call doesn't clean up the same hand twice.
    /// </summary>
    private void KillHand() {
        if (tutorialHand != null) {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// None is the value before Configure runs, and Update ignores every status but Renovating.
    /// </summary>
    public enum RenovateStatus {
        Locked,
        Unlocked,
        Renovating,
        Ready,
        None
    }
}
