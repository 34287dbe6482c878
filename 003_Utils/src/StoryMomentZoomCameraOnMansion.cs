using UnityEngine;
using DG.Tweening;

/// <summary>
/// Tutorial step that fades to black and zooms the camera onto the house.
/// </summary>
[CreateAssetMenu(fileName = "New Moment Zoom Mansion.asset", menuName = "KittyKeeper/StoryMoments/MomentZoomMansion")]
public class StoryMomentZoomCameraOnMansion : StoryMoment
{
    [SerializeField]
    private GameObject ZoomCameraNode;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
            return;

        base.PrepareMoment();

        var roomManager = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        // The HUD and quest popup stay hidden until the end of the coroutine turns them back on.
        roomManager.RenovateInfo.gameObject.SetActive(false);
        PanelManager.Instance.GetPanel<HUDPanel>().gameObject.SetActive(false);
        PanelManager.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(false);
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();

        StoryMomentManager.Instance.StartCoroutine(FadeToHouseIE());
    }

    System.Collections.IEnumerator FadeToHouseIE()
    {
        // Fading in the camera
        PanelManager.Instance.ShowPanel(typeof(FadeToBlackPanel), false);
        // The camera swap happens during the black screen so the cut is not seen.
        yield return new WaitForSeconds(1);
    
        CleanUpTutorialRoom();

        GameObject go = Object.Instantiate(ZoomCameraNode);
        CameraNode node = go.GetComponent<CameraNode>();

        MasterCamera.Instance.SetCamNode(node);
        HouseController.Instance.Roof.SetActive(true);

        // Zoom in
        yield return new WaitForSeconds(1.5f);

        // Both cameras zoom to the same field of view over the same 4 seconds so world-space UI
        // stays lined up; completion fires on the main camera's tween.
        MasterCamera.Instance.MainCam.DOFieldOfView(18, 4).OnComplete(TriggerComplete);
        MasterCamera.Instance.WorldSpaceUICam.DOFieldOfView(18, 4);

        // The second fade starts at 3.5 s, half a second before the 4 s zoom ends.
        yield return new WaitForSeconds(3.5f);

        PanelManager.Instance.ShowPanel(typeof(FadeToBlackPanel), false);
        yield return new WaitForSeconds(1);

        PanelManager.Instance.GetPanel<HUDPanel>().gameObject.SetActive(true);
        PanelManager.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(true);
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }

    public override void SetReminder()
    {
    }

    /**
    The fading to black with a camera's near clip pane causes some issues
    because the default hasn't initialized, so it's seeing nothing. This
    panel is so the camera goes from camera fading to the main screen, and
    we remove this blackscreen when everything is ready.
    **/
}
/// <summary>
/// Black screen that hides itself after 2 real-time seconds, whatever the time scale.
/// </summary>
public class FadeToBlackPanel : Panel
{
    protected override void OnShow()
    {
        base.OnShow();

        StartCoroutine(HideAfterTime());
    }

    System.Collections.IEnumerator HideAfterTime()
    {
        yield return new WaitForSecondsRealtime(2);
        Hide();
    }

    /// <summary>
    /// Empty so the back button cannot close the fade early.
    /// </summary>
    public override void OnBackPressed()
    {
       
    }
}
