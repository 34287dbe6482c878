/*
 * A story moment asset that shows its named picture in the FullScreenImagePanel, passing
 * TriggerComplete as the callback. The moment completes once the panel's zoom ends and it closes
 * itself. Without the panel, nothing completes.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Picture.asset", menuName = "KittyKeeper/StoryMoments/MomentFullScreenImage")]
public class StoryMomentFullScreenImage : StoryMoment
{
    [SerializeField]
    private string imageResourceName;

    public override bool IsUIMoment()
    {
        return true;
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
        FullScreenImagePanel fullScreenImagePanel = Singleton<PanelManager>.Instance.GetPanel<FullScreenImagePanel>();
        if (fullScreenImagePanel != null) fullScreenImagePanel.ShowPicture(imageResourceName, TriggerComplete);
    }

    protected override void TriggerComplete()
    {
        base.TriggerComplete();
    }
}
