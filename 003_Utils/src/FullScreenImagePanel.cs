/*
 * Shows a full-screen story picture loaded from the "StoryMomentPictures/" resource folder, slowly
 * zooms it, then closes itself and runs an optional completion callback. ShowPicture stores the
 * callback, resets the scale and calls Show. OnShow starts the zoom tween, and when the tween
 * completes a coroutine waits one more second before CloseDialogue hides the panel and invokes the
 * callback.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class FullScreenImagePanel : Panel
{
    public delegate void PictureCompleteDelegate();

    private PictureCompleteDelegate pictureComplete;

    [SerializeField]
    private ManagedImage pictureImage;

    public void ShowPicture(string picturesToShow, PictureCompleteDelegate pictureComplete = null)
    {
        pictureImage.SetSprite(GetResourcePathForStoryMomentPicture(picturesToShow));
        this.pictureComplete = pictureComplete;
        // Resets the scale so a picture shown after an earlier one does not start at the previous
        // 1.1 zoom.
        pictureImage.rectTransform.localScale = Vector3.one;
        Show();
    }
    
    private string GetResourcePathForStoryMomentPicture(string picture)
    {
        return "StoryMomentPictures/" + picture;
    }

    private void CloseDialogueDelayed()
    {
        StartCoroutine(CloseDialogueDelayedIE());
    }

    private IEnumerator CloseDialogueDelayedIE()
    {
        yield return new WaitForSeconds(1f);
        CloseDialogue();
    }

    public void CloseDialogue()
    {
        Hide();
        if (pictureComplete != null) pictureComplete();
    }

    protected override void OnShow()
    {
        base.OnShow();

        // Waits 1 s, grows to 1.1 over 3 s, then waits 1 s in the coroutine, so the panel closes
        // about 5 s after OnShow.
        pictureImage.rectTransform.DOScale(1.1f, 3.0f)
            .SetDelay(1.0f)
            .SetUpdate(false)
            .OnComplete(CloseDialogueDelayed);
    }

    protected override void OnHide()
    {
        base.OnHide();
        pictureImage.SetSpriteAsTransparent();
    }

    /// <summary>
    /// Left empty so the back button cannot dismiss the picture; it closes only through the tween.
    /// </summary>
    public override void OnBackPressed()
    {
    }
}
