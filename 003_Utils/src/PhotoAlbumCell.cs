/*
 * Shows one photo thumbnail labelled with its file name and passes the stored path and index to a
 * callback on selection.
 */
using TMPro;
using UnityEngine;

public class PhotoAlbumCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage photo;
    [SerializeField]
    private TextMeshProUGUI amount;
    [SerializeField]
    private TextMeshProUGUI filename;
    public delegate void PhotoSelectionDelegate(string file, int index);
    public PhotoSelectionDelegate photoSelectionDelegate;
    private string file;
    private int index;

    public string File { get { return file; } }

    public void Configure(string file, int index, ManagedSprite.ParameterWrapper managedSpriteWrapper, PhotoSelectionDelegate photoSelectionDelegate = null)
    {
        this.file = file;
        this.index = index;

        photo.SetSprite(managedSpriteWrapper);

        this.photoSelectionDelegate = photoSelectionDelegate;

        // The label is the last '/'-separated segment minus its final four characters, so
        // "album/cat.png" gives "cat". A segment shorter than four characters makes Substring
        // throw.
        string[] filenames = file.Split('/');
        string fileWithExtension = filenames[filenames.Length - 1];

        filename.text = fileWithExtension.Substring(0, fileWithExtension.Length - 4);
    }

    public void OnSelection()
    {
        if (photoSelectionDelegate != null)
        {
            photoSelectionDelegate.Invoke(file, index);
        }
    }
}
