using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PaintIn3D;
using System.IO;
using TorvaRa;

#if UNITY_IOS

using UnityEngine.iOS;
#endif

public class TakePhotoPanel : Panel
{
    public delegate void PhotoDelegate();

    public event PhotoDelegate onPhotoTaken;

    [SerializeField]
    private Camera photoCam;
    [SerializeField]
    private KittyButton closeButton;
    [SerializeField]
    private KittyButton camButton;

    private bool lockOnNextShow = false;

    public KittyButton CameraButton
    {
        get
        {
            return camButton;
        }
    }

    protected override void OnShow()
    {
        photoCam.gameObject.SetActive(true);

        base.OnShow();

        PhotoUtils.Instance.SetPhotoIndex();

        PanelManager.Instance.GetPanel<HUDPanel>().gameObject.SetActive(false);
        PanelManager.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(false);
        MasterCamera.Instance.LockTap();

        closeButton.Interactable = !lockOnNextShow;

        if(StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            ItemPlacement.Instance.LockFurnitureEditing = true;
        }
    }

    protected override void OnHide()
    {
        PanelManager.Instance.GetPanel<HUDPanel>().gameObject.SetActive(true);
        PanelManager.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(true);
        MasterCamera.Instance.LockGestures(false);

        base.OnHide();
        photoCam.gameObject.SetActive(false);
        lockOnNextShow = false;

        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            ItemPlacement.Instance.LockFurnitureEditing = false;
        }
    }

    public void OnTakePhoto()
    {
        MKAudioManager.Play("camera shutter",
            Utils.SoundLibraries.Sounds,
            shouldLoop: false,
            pitchVariation: 1.0f);

        SavePhoto();
        Hide();
        PanelManager.Instance.ShowPanel(typeof(PhotoPanel));
    }

    void SavePhoto()
    {
        RenderTexture renderTexture = photoCam.targetTexture;
        Texture2D renderedTexture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);

        RenderTexture.active = renderTexture;
        renderedTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        RenderTexture.active = null;

        byte[] byteArray = renderedTexture.EncodeToPNG();
        File.WriteAllBytes(PhotoUtils.Instance.StoredPath(PhotoUtils.PhotoIndex, PhotoUtils.PhotoType.Photo), byteArray);

        Texture2D thumbnail = renderedTexture.ResizeTexture(MKExtensions.ImageFilterMode.Average, 0.25f);
        byteArray = thumbnail.EncodeToPNG();
        File.WriteAllBytes(PhotoUtils.Instance.StoredPath(PhotoUtils.PhotoIndex, PhotoUtils.PhotoType.Thumbnail), byteArray);

        PhotoUtils.PhotoIndex++;

        Destroy(thumbnail);
        Destroy(renderedTexture);

        if (onPhotoTaken != null)
        {
            onPhotoTaken();
        }
    }

    public void SetLockOnNextShow()
    {
        lockOnNextShow = true;
    }

    public override void OnBackPressed()
    {
        if(closeButton.Interactable)
        {
            Hide();
        }
    }
}
