/*
 * Full-screen viewer for stored photos: Configure takes a start file, the full file list and its
 * index, then shows the panel. On show it registers tap and swipe recognizers and loads the file;
 * on hide it removes them and blanks the image. A tap closes the viewer; a swipe moves through the
 * list, wrapping at both ends.
 */
using System.Collections;
using UnityEngine;

public class PhotoViewerPanel : Panel
{
    [SerializeField] ManagedImage photo = null;

    string file;
    int index;
    string[] photoFiles;

    /// <summary>
    /// Kept so OnHide can remove the exact recognizers that OnShow added.
    /// </summary>
    TKTapRecognizer tapRecognizer;
    TKSwipeRecognizer swipeRecognizer;

    protected override void OnShow()
    {
        base.OnShow();

        ConfigureTap();
        ConfigureSwipe();

        StartCoroutine(LoadFile(file));
    }

    protected override void OnHide()
    {
        TouchKit.removeGestureRecognizer(tapRecognizer);
        TouchKit.removeGestureRecognizer(swipeRecognizer);

        ClearPhoto();

        base.OnHide();
    }

    void ClearPhoto()
    {
        photo.SetSpriteAsTransparent();
    }

    void ConfigureTap()
    {
        tapRecognizer = new TKTapRecognizer();
        tapRecognizer.gestureRecognizedEvent += delegate (TKTapRecognizer obj)
        {
            Hide();
        };

        TouchKit.addGestureRecognizer(tapRecognizer);
    }

    void ConfigureSwipe()
    {
        swipeRecognizer = new TKSwipeRecognizer();
        swipeRecognizer.gestureRecognizedEvent += delegate (TKSwipeRecognizer obj)
        {
            if(photoFiles == null || photoFiles.Length == 0)
            {
                return;
            }

            // A rightward swipe goes back one photo, any other goes forward; with 3 files, index 0
            // and a right swipe, index wraps to 2.
            if((obj.endPoint.x - obj.startPoint.x) > 0f)
            {
                index--;

                if(index < 0)
                {
                    index = photoFiles.Length - 1;
                }
            }
            else
            {
                index++;

                if(index >= photoFiles.Length)
                {
                    index = 0;
                }
            }

            StartCoroutine(LoadFile(photoFiles[index]));
        };

        TouchKit.addGestureRecognizer(swipeRecognizer);
    }

    /// <summary>
    /// Must be called before showing, since OnShow loads the stored file.
    /// </summary>
    public void Configure(string file, string[] files, int index)
    {
        this.file = file;
        photoFiles = files;
        this.index = index;

        Show();
    }

    IEnumerator LoadFile(string file)
    {
        photo.SetSprite(file, 0, delegate { }, null, null);
        photo.preserveAspect = true;
        yield return null;
    }

    /// <summary>
    /// Empty, so the back button does not close the viewer; only a tap does.
    /// </summary>
    public override void OnBackPressed() {}
}
