/*
 * Lists saved photos as a scrolling set of thumbnails. On show it reads the photo and thumbnail
 * paths, sets the count, and starts a coroutine. The coroutine sorts both lists by numeric file
 * name and creates one cell per existing thumbnail, one file per frame. Tapping a cell opens the
 * photo viewer at that cell's position in the photo list. Hiding destroys all cells.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class PhotoAlbumPanel : Panel
{
    [SerializeField]
    private PhotoAlbumCell photoAlbumCellPrefab;
    [SerializeField]
    private Transform scrollParent;
    [SerializeField]
    private TextMeshProUGUI count;

    /// <summary>
    /// Created on the first FillItems; ClearItems expects it to exist already.
    /// </summary>
    private List<PhotoAlbumCell> cells;

    private string[] photoFiles;
    private string[] thumbnailFiles;

    protected override void OnShow()
    {
        base.OnShow();

        photoFiles      = PhotoUtils.Instance.GetPhotos();
        thumbnailFiles  = PhotoUtils.Instance.GetThumbnails();

        FillItems();

        //Scroll to top.
        ScrollRect srect = scrollParent.parent.parent.GetComponent<ScrollRect>();
        // The ScrollRect is taken from two levels above the cell parent.
        srect.verticalNormalizedPosition = 1.0f;
    }

    protected override void OnHide()
    {
        ClearItems();

        base.OnHide();
    }

    public void ClearItems()
    {
        foreach (Transform t in scrollParent)
            Destroy(t.gameObject);

        cells.Clear();
    }

    public void FillItems()
    {
        if (cells == null)
            cells = new List<PhotoAlbumCell>();

        // The count shown is the number of thumbnails.
        count.text = string.Format("{0}", thumbnailFiles.Length);

        StartCoroutine(LoadFiles(thumbnailFiles));
    }

    private int FilenameAsInt(string file)
    {
        var path        = file.Split('/');
        var filename    = path[path.Length - 1];

        // Removes the last four characters as the extension and parses the rest, so ".../12.png"
        // gives 12. A name that is not numeric makes int.Parse throw a FormatException.
        return int.Parse(filename.Substring(0, filename.Length - 4));
    }

    /// <summary>
    /// Numeric ordering puts 2 before 10, which plain string ordering would not.
    /// </summary>
    private string[] SortArray(string[] listToSort)
    {
        //Sort by filename
        List<string> files = new List<string>(listToSort);

        var orderedFiles = from file in files
                           orderby FilenameAsInt(file)
                           select file;

        return orderedFiles.ToArray();
    }

    IEnumerator LoadFiles(string[] files)
    {
        // Both arrays are sorted the same way, so the thumbnail at index i pairs with photo i.
        files       = SortArray(files);
        photoFiles  = SortArray(photoFiles);

        int index   = 0;

        foreach(var file in files)
        {
            // A missing thumbnail still advances the index, which keeps the pairing with
            // photoFiles intact.
            if (File.Exists(file))
            {
                // The 0x0 size does not matter, because LoadImage resizes the texture to the
                // decoded image.
                var texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                texture.LoadImage(File.ReadAllBytes(file));

                var cell = Instantiate(photoAlbumCellPrefab, scrollParent);

                if (cell != null)
                {
                    // The sprite's rect is a quarter of the decoded width and height, e.g.
                    // 1024x768 gives 256x192. The pos passed to the viewer is this cell's index
                    // into photoFiles.
                    cell.Configure(photoFiles[index],
                                    index,
                                   new ManagedSprite.ParameterWrapper(Sprite.Create(texture.ResizeTexture(MKExtensions.ImageFilterMode.Average, 0.25f),
                                                                                          new Rect(0, 0, texture.width * 0.25f, texture.height * 0.25f),
                                                                                          new Vector2(0.5f, 0.5f)),
                                                                      ManagedSprite.LoadOrigins.Texture,
                                                                      null),
                        (string filepath, int pos) =>
                    {
                        var panel = PanelManager.Instance.GetPanel<PhotoViewerPanel>();

                        if (panel != null)
                        {
                            panel.Configure(filepath, photoFiles, pos);
                        }
                    });

                    cells.Add(cell);
                }

                // The decoded texture is destroyed once the cell has been configured with its
                // sprite.
                Destroy(texture);
            }

            // Yielding once per file spreads the decoding over frames instead of stalling a single
            // frame.
            yield return null;

            index++;
        }

        //Scroll to top.
        ScrollRect rect = scrollParent.parent.parent.GetComponent<ScrollRect>();
        // The view is scrolled to the top again after all cells are added, since the content grew
        // while loading.
        rect.verticalNormalizedPosition = 1.0f;
    }
}
