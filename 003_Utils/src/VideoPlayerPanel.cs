using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Video;

public class VideoPlayerPanel : Panel
{
    [SerializeField]
    VideoPlayer videoPlayer;

    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    /// <summary>
    /// Handle back pressed so that it can't be hidden with back button.
    /// </summary>
    public override void OnBackPressed()
    {
    }

    
    /// <summary>
    /// Hides once a prepared video is no longer playing. Before preparation isPlaying is also
    /// false, so the isPrepared check keeps the panel open while it loads.
    /// </summary>
    void Update()
    {
        if (videoPlayer == null)
            return;

        if (videoPlayer.isPrepared == false)
            return;

        if (videoPlayer.isPlaying == true)
            return;

        Hide();
    }
}
