/*
 * Post-capture panel. Share just closes it, while edit sends the stored photo path at PhotoIndex
 * minus one to the edit panel and then closes.
 */
using UnityEngine;

public class PhotoPanel : Panel
{
    [SerializeField]
    private Camera photoCam;

    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    public void OnShare()
    {
        Hide();
    }

    public void OnEdit()
    {
        var panel = PanelManager.Instance.GetPanel<EditPhotoPanel>();

        if (panel != null)
        {
            panel.Configure(PhotoUtils.Instance.StoredPath(PhotoUtils.PhotoIndex - 1, PhotoUtils.PhotoType.Photo));
        }

        Hide();
    }
}
