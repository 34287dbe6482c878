/*
 * Runs a sticker editor over a saved photo. Configure stores the image path and shows the panel;
 * showing loads that image and builds eight category tabs, and picking a tab rebuilds the sticker
 * cells for that category, each given the photo's transform. AddUsedSticker and RemoveUsedSticker
 * keep a list of stickers without duplicates, and hiding clears that list, the photo's children,
 * the cells, the tabs and the photo sprite. OnDone flattens the photo and its child images into
 * one texture, writes it and a thumbnail to the current photo index, advances the index, hides,
 * and reports the distinct sticker types through the static onPhotoEdited event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PaintIn3D;
using System.IO;
using System;

public class EditPhotoPanel : Panel
{
    /// <summary>
    /// Receives each sticker type once, however many stickers of that type were used.
    /// </summary>
    public delegate void StickerEditedDelegate(List<StickerType> stickerTypesUsed);

    /// <summary>
    /// Static, so quests can subscribe without holding a reference to the panel.
    /// </summary>
    public static event StickerEditedDelegate onPhotoEdited;

    [SerializeField]
    private ManagedImage photo;

    [SerializeField]
    private StickerCell stickerCellPrefab;

    [SerializeField]
    private StickerDraggableItem stickerItemPrefab;

    [SerializeField]
    private Transform scrollContent;

    [SerializeField]
    private StoreTabButton tabButtonPrefab;

    [SerializeField]
    private Transform scrollTabContent;

    [SerializeField]
    private TextMeshProUGUI notificationCount;

    [SerializeField]
    private Image trashArea;

    /// <summary>
    /// Full sticker catalogue; FillItems and OnRandomise filter it by StickerType.
    /// </summary>
    [SerializeField]
    private List<StickerItem> stickers;

    private string path;
    private List<StickerCell> cells;
    private List<StoreTabButton> tabs;

    private StoreTabButton selectedTab;

    private UndoManager undoManager;

    #region Properties

    public Image TrashArea
    {
        get
        {
            return trashArea;
        }
    }

    public List<StickerItem> Stickers
    {
        get
        {
            return stickers;
        }
    }

    public UndoManager UndoManager
    {
        get
        {
            return undoManager;
        }
    }

    [SerializeField]
    private List<StickerDraggableItem> usedStickers;

    /// <summary>
    /// Creates the list on first use, so callers never see null even if the serialized field is
    /// empty.
    /// </summary>
    private List<StickerDraggableItem> UsedStickers
    {
        get
        {
            if(usedStickers == null)
            {
                usedStickers = new List<StickerDraggableItem>();
            }
            return usedStickers;
        }
    }

    #endregion

    private void Awake()
    {
        undoManager = GetComponent<UndoManager>();
    }

    /// <summary>
    /// Configure must set path before Show reaches here, because the photo load reads it.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();
        UsedStickers.Clear();
        StartCoroutine(LoadPhoto(path));
        FillTabs();
    }

    /// <summary>
    /// Clears the photo's children before the used list, and calls base.OnHide only after all
    /// teardown.
    /// </summary>
    protected override void OnHide()
    {
        photo.SetSpriteAsTransparent();

        ClearStickers();
        ClearItems();
        ClearTabs();

        UsedStickers.Clear();
        base.OnHide();
    }

    /// <summary>
    /// Shows the panel only after storing the path, so OnShow loads this file.
    /// </summary>
    public void Configure(string path)
    {
        this.path = path;
        Show();
    }

    /// <summary>
    /// Starts the sprite load for the given file and yields a single frame.
    /// </summary>
    IEnumerator LoadPhoto(string file)
    {
        photo.SetSprite(file, 0, () => { }, null, SpriteManager.TransparentSprite);
        yield return null;
    }

    public void UpdateNotificationCount()
    {
        // Shows how many undoable events the UndoManager currently holds.
        notificationCount.text = string.Format("{0}", undoManager.undoableEvents.Count);
    }

    public void AddUsedSticker(StickerDraggableItem sticker)
    {
        // The Contains check keeps the list free of duplicates, so registering the same sticker
        // twice has no effect.
        if(!UsedStickers.Contains(sticker))
        {
            UsedStickers.Add(sticker);
        }
    }

    public void RemoveUsedSticker(StickerDraggableItem sticker)
    {
        if(UsedStickers.Contains(sticker))
        {
            UsedStickers.Remove(sticker);
        }
    }

    #region Stickers

    /// <summary>
    /// Every child of the photo is a placed sticker; these are the same children PaintEditedPhoto
    /// flattens.
    /// </summary>
    private void ClearStickers()
    {
        foreach (Transform child in photo.transform)
        {
            Destroy(child.gameObject);
        }
    }

    #endregion

    #region Items

    private void ClearItems()
    {
        // Unity's Destroy takes effect at the end of the frame, so the loop can walk the children
        // while destroying them.
        foreach(Transform child in scrollContent)
        {
            Destroy(child.gameObject);
        }

        cells.Clear();
    }

    private void FillItems(StickerType type)
    {
        if(cells == null)
        {
            cells = new List<StickerCell>();
        }

        // Removes the previous tab's cells before adding the new ones, so only one category is
        // ever listed.
        ClearItems();

        // A type with no catalogue entries leaves the scroll area empty.
        IEnumerable<StickerItem> itemsOfType = stickers.Where(x => x.Type == type);

        foreach(StickerItem item in itemsOfType)
        {
            StickerCell cell = Instantiate(stickerCellPrefab, scrollContent);
            if(cell != null)
            {
                cell.Configure(item, stickerItemPrefab, photo.transform);
                cells.Add(cell);
            }
        }
    }

    #endregion

    #region Tabs

    private void ClearTabs()
    {
        foreach(Transform child in scrollTabContent)
        {
            Destroy(child.gameObject);
        }

        tabs.Clear();
    }

    /// <summary>
    /// Builds one tab for each of the first eight StickerType values, in order, then selects the
    /// first so a category is listed as soon as the panel opens.
    /// </summary>
    private void FillTabs()
    {
        if(tabs == null)
        {
            tabs = new List<StoreTabButton>();
        }

        for(int i = 0; i < 8; i++)
        {
            StoreTabButton tab = Instantiate(tabButtonPrefab, scrollTabContent);
            if(tab != null)
            {
                tab.ConfigureTab(i, (button) => { TabSelected(i, button); }, StickerTabPath((StickerType)i));
                tabs.Add(tab);
            }
        }

        TabSelected(0, tabs[0]);
    }

    private string StickerTabPath(StickerType type)
    {
        // For example, a type named X gives the resource path "StickerTabs/Icon_X".
        return "StickerTabs/Icon_" + type.ToString();
    }

    /// <summary>
    /// Deselects every tab before selecting the clicked one, so exactly one tab is highlighted; the
    /// category comes from button.Index.
    /// </summary>
    private void TabSelected(int index, StoreTabButton button)
    {
        foreach(StoreTabButton tab in tabs)
        {
            tab.Deselect();
        }

        selectedTab = button;
        button.Select();

        FillItems((StickerType)button.Index);
    }

    #endregion

    #region Events

    /// <summary>
    /// Adds one random sticker of each type that has catalogue entries. A temporary cell is
    /// configured, made to create its sticker, and then destroyed. The integer Random.Range
    /// excludes its upper bound, so three entries give an index of 0, 1 or 2.
    /// </summary>
    public void OnRandomise()
    {
        foreach(StickerType stickerType in Enum.GetValues(typeof(StickerType)))
        {
            StickerItem[] itemsOfType = stickers.Where(x => x.Type == stickerType).ToArray();
            if(itemsOfType.Length > 0)
            {
                StickerCell cell = Instantiate(stickerCellPrefab, transform);
                cell.Configure(itemsOfType[UnityEngine.Random.Range(0, itemsOfType.Length)], stickerItemPrefab, photo.transform);
                cell.OnCreateSticker();
                Destroy(cell.gameObject);
            }
        }
    }

    public void OnDelete()
    {
        StickerCell.Index--;
    }

    /// <summary>
    /// The photo is baked and saved before the sticker types are reported.
    /// </summary>
    public void OnDone()
    {
        PaintEditedPhoto();

        if(onPhotoEdited != null)
        {
            List<StickerType> stickerTypesUsed = new List<StickerType>();

            // Collapses the stickers into distinct types; for example, stickers of types A, A and
            // B give [A, B].
            for(int i = 0; i < UsedStickers.Count; i++)
            {
                StickerType stickerType = UsedStickers[i].Sticker.Type;
                if(!stickerTypesUsed.Contains(stickerType))
                {
                    stickerTypesUsed.Add(stickerType);
                }
            }

            onPhotoEdited(stickerTypesUsed);
        }
    }

    private void ShowUI(bool show = true)
    {
        scrollContent.gameObject.SetActive(show);
        scrollTabContent.gameObject.SetActive(show);
    }

    #endregion

    #region Save

    /// <summary>
    /// Renders the photo texture at full resolution, then paints each child Image on top at its
    /// position, size and rotation. The result is saved as a PNG plus a thumbnail.
    /// </summary>
    void PaintEditedPhoto()
    {
        int width = photo.mainTexture.width;
        int height = photo.mainTexture.height;
        Vector2 size = new Vector2(width, height);

        TexturePainter painter = new TexturePainter(new Vector2Int(width, height), Color.white);

        painter.FillTiling(photo.mainTexture, Vector2.one, Color.white, 0.0f);

        // Adding half the rect size moves a position measured from the photo's centre to one
        // measured from its bottom-left corner.
        Vector2 centre = photo.rectTransform.rect.size * 0.5f;

        for(int i = 0; i < photo.transform.childCount; i++)
        {
            Image child = photo.transform.GetChild(i).GetComponent<Image>();
            if(child != null)
            {
                // Worked example: with a 400x300 rect and a 1600x1200 texture, a sticker at (100,
                // -50) becomes (300, 100), then (0.75, 0.333), then pixel (1200, 400).
                Vector2 localPosition = child.rectTransform.localPosition;
                localPosition += centre;
                localPosition.x /= photo.rectTransform.rect.size.x;
                localPosition.y /= photo.rectTransform.rect.size.y;

                // A 100x80 sticker at scale 1.5 becomes 150x120, and the larger side, 150, is
                // passed as the paint size.
                Vector2 scale = child.rectTransform.rect.size;
                scale.x *= child.transform.localScale.x;
                scale.y *= child.transform.localScale.y;

                localPosition.Scale(size);
                // The Z rotation is negated before painting.
                painter.PaintTexture(child.mainTexture, localPosition, Color.white, Mathf.Max(scale.x, scale.y), -child.transform.eulerAngles.z);
            }
        }

        Texture2D renderedTexture = painter.BakeToTexture2D(TextureFormat.RGB24, "Edited_Photo");
        byte[] byteArray = renderedTexture.EncodeToPNG();
        // Saves into the slot for the current PhotoIndex and then increments it, so the next
        // capture or edit gets a new slot.
        File.WriteAllBytes(PhotoUtils.Instance.StoredPath(PhotoUtils.PhotoIndex, PhotoUtils.PhotoType.Photo), byteArray);

        // The thumbnail is the baked texture resized by a factor of 0.25.
        Texture2D thumbnail = renderedTexture.ResizeTexture(MKExtensions.ImageFilterMode.Average, 0.25f);
        byteArray = thumbnail.EncodeToPNG();
        File.WriteAllBytes(PhotoUtils.Instance.StoredPath(PhotoUtils.PhotoIndex, PhotoUtils.PhotoType.Thumbnail), byteArray);

        PhotoUtils.PhotoIndex++;

        // Textures created at runtime hold native memory until they are destroyed, so each one is
        // freed once it has been written.
        Destroy(renderedTexture);
        Destroy(thumbnail);
        painter.Destroy();

        // Hiding runs OnHide, which removes the stickers, cells and tabs.
        Hide();
    }

    #endregion

    public override void OnBackPressed()
    {
        // do nothing; the photo HAS to be edited or discarded
    }

    private void OnSaveComplete()
    {
    }

    #region Android

    void OnSaveImageComplete(string success)
    {
        // bool.Parse only accepts "true" or "false" in any letter case; the callers here pass only
        // those strings.
        if (!bool.Parse(success))
        {
            return;
        }
    }
    /**
    * @brief 安卓保存到相册
    * @param Path 保存的路径
    * @param game_object_name 游戏物体名称
    * @param callback_function_name 保存图片完成的回调
    */
    void SaveToCameraRoll(string Path, string game_object_name, string callback_function_name)
    {
        try
        {
            // Gets the running activity through UnityPlayer and passes its ContentResolver to the
            // static insertImage method of the Java helper class.
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject jo = currentActivity.Call<AndroidJavaObject>("getContentResolver");

            AndroidJavaClass jcPhoto = new AndroidJavaClass("com.android.camera.CapturePhotoUtils");

            // A local timestamp string is used for both of insertImage's text arguments.
            string title = System.DateTime.Now.ToLocalTime().ToString("yyyyMMddhhmmss");
            jcPhoto.CallStatic<string>("insertImage", jo, Path, title, title);

            OnSaveImageComplete("true");
        }
        catch(System.Exception)
        {
            OnSaveImageComplete("false");
        }

    }

    #endregion

    #region Access

    /// <summary>
    /// These three helpers check, and request, the storage-write permission by name through
    /// PermissionManager.
    /// </summary>
    public static bool CanSaveToCameraRoll()
    {
        return PermissionManager.HasPermission("WRITE_EXTERNAL_STORAGE");
    }

    public static bool HasRequestedCameraRollAccess()
    {
        return PermissionManager.HasRequestedPermission("WRITE_EXTERNAL_STORAGE");
    }

    public static void RequestPermission()
    {
        PermissionManager.RequestPermission("WRITE_EXTERNAL_STORAGE");
    }

    #endregion
}
