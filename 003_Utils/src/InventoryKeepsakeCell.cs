/*
 * Shows either a keepsake collectable or a stored photo thumbnail. Configure sets a collectable,
 * while ConfigurePhoto loads the thumbnail saved at a photo position. In both modes the "found"
 * object stands in whenever there is nothing to show. OnCellSelected fires every delegate that has
 * been set, so a cell configured both ways reports both the item and the position.
 */
using TorvaRa;
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;

public class InventoryKeepsakeCell : InventoryShopPanelCell
{
    [SerializeField]
    private GameObject found;

    private CollectableItem item;
    private int position;

    public delegate void OnCellItemSelectedDelegate(CollectableItem item);
    protected OnCellItemSelectedDelegate cellItemSelectedDelegate;
    public delegate void OnCellPhotoSelectedDelegate(int position);
    protected OnCellPhotoSelectedDelegate cellPhotoSelectedDelegate;

    public override void OnCellSelected()
    {
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }

        if (cellItemSelectedDelegate != null)
        {
            cellItemSelectedDelegate(item);
        }

        if (cellPhotoSelectedDelegate != null)
        {
            cellPhotoSelectedDelegate(position);
        }
    }

    public void Configure(CollectableItem collectable, OnCellItemSelectedDelegate cellSelected)
    {
        cellItemSelectedDelegate = cellSelected;
        item = collectable;

        // A null collectable shows the placeholder, and a tap then reports null to the item
        // callback.
        if (collectable == null)
        {
            itemImage.gameObject.SetActive(false);
            found.gameObject.SetActive(true);
            return;
        }


        if (collectable.Unlocked)
        {
            SetItemImage(ManagedSprite.GetParameterWrapper(collectable, true, SpriteManager.TransparentSprite));
            itemImage.gameObject.SetActive(true);
            found.gameObject.SetActive(false);
        }
        else
        {
            itemImage.gameObject.SetActive(false);
            found.gameObject.SetActive(true);
        }
    }

    public void ConfigurePhoto(int position, OnCellPhotoSelectedDelegate cellSelected)
	{
        cellPhotoSelectedDelegate = cellSelected;
        this.position = position;

        // StoredPath also creates the thumbnail folder if it is missing.
        var thumbnailPath = PhotoUtils.Instance.StoredPath(position, PhotoUtils.PhotoType.Thumbnail);
        if (!string.IsNullOrEmpty(thumbnailPath))
		{
            StartCoroutine(LoadFile(thumbnailPath));
        }
    }

    /// <summary>
    /// The whole file is read and decoded before the first yield, so the load happens within one
    /// frame.
    /// </summary>
    IEnumerator LoadFile(string file)
	{
        if (File.Exists(file))
        {
            // The 0×0 size is only a start; LoadImage sets the real size from the PNG data.
            Texture2D texture = new Texture2D(0, 0, TextureFormat.RGBA32, false);
            texture.LoadImage(File.ReadAllBytes(file));

            // The sprite rect is 0.25 of the texture's width and height, the same factor passed to
            // ResizeTexture; a 400×300 thumbnail gives 100×75.
            SetItemImage(new ManagedSprite.ParameterWrapper(Sprite.Create(texture.ResizeTexture(MKExtensions.ImageFilterMode.Average, 0.25f), new Rect(0f, 0f, texture.width * 0.25f, texture.height * 0.25f), new Vector2(.5f, .5f)), ManagedSprite.LoadOrigins.Texture, SpriteManager.TransparentSprite));
            Destroy(texture);

            itemImage.gameObject.SetActive(true);
            found.gameObject.SetActive(false);
        }
        else
        {
            itemImage.gameObject.SetActive(false);
            found.gameObject.SetActive(true);
        }

        yield return null;
    }
}
