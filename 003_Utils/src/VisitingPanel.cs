/*
 * Panel offering the visiting cat, with a Go button that brings the cat in and a close button. It
 * raises its own shown and hidden events. In the tutorial mode set by PrepareForFTU, it disables
 * closing, pulses Go and places a tap hand on Go at the next chance. OnGo reports the
 * GoToVisitingCat trigger, adds the cat, wakes it and moves the camera onto it a frame later.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class VisitingPanel : Panel
{
    public delegate void PanelDelegate();
    public event PanelDelegate onPanelShown;
    public event PanelDelegate onPanelHidden;

    [SerializeField] private KittyButton closeButton;
    [SerializeField] private KittyButton goButton;

    private TutorialHand tutorialHand;
    private bool showHand;
    private bool shouldPulseAlertNextShow = false;

    #region Panel Actions
    protected override void OnShow()
    {
        base.OnShow();

        onPanelShown?.Invoke();

        TryShowHand();
    }

    protected override void OnHide()
    {
        base.OnHide();

        onPanelHidden?.Invoke();

        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    #endregion

    #region Buttons

    public void OnGo()
    {
        //  Trigger our expectations
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.GoToVisitingCat);

        // The alert pulse flag set by PrepareForFTU is passed on when the cat is added.
        KittySpawner.Instance.AddCat(shouldPulseAlertNextShow, true);

        var visitingCats = HouseController.Instance.GetVisitingCats().ToList();
        // Takes the first visiting cat listed after the add.
        GameObject newKitty = HouseController.Instance.FindCatInRooms(visitingCats[0].catId);

        if (newKitty != null)
        {
            newKitty.GetComponent<KittyController>().ForceNonSleepingIdle();
            
            // Runs on MasterCamera and waits a frame before entering kitty cam.
            MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty));
        }

        Hide();
    }

    IEnumerator SetCamNode(GameObject newKitty)
    {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>(), false);
    }

    #endregion

    #region StoryMomentAPI

    public void PrepareForFTU()
    {
        closeButton.Interactable = false;
        goButton.Pulsing = true;
        shouldPulseAlertNextShow = true;
        showHand = true;

        TryShowHand();
    }

    /// <summary>
    /// showHand is not reset here.
    /// </summary>
    public void ReturnToNormal()
    {
        closeButton.Interactable = true;
        goButton.Pulsing = false;
        shouldPulseAlertNextShow = false;
    }

    /// <summary>
    /// The hand appears only while the panel is active in the hierarchy. showHand is cleared when
    /// the hand appears, so it shows once per PrepareForFTU, either right away or on the next
    /// OnShow.
    /// </summary>
    private void TryShowHand()
    {
        if (showHand && gameObject.activeInHierarchy)
        {
            showHand = false;
            tutorialHand = PawManager.Instance.PlayTapHandOnUI(
                (RectTransform)(goButton as Component).transform,
                0.3f,
                1f
                );

            tutorialHand.LoopDelay = 1.5f;
        }
    }

    /// <summary>
    /// Back is ignored while the close button is disabled.
    /// </summary>
    public override void OnBackPressed()
    {
        if (closeButton.Interactable)
        {
            Hide();
        }
    }

    #endregion
}
