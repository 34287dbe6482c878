/*
 * A sticker picker button for the photo editor. Configure records the sticker, a draggable
 * template and the parent to spawn under. OnCreateSticker clones the current template there at one
 * of four corner offsets, tags it with a shared running index, plays a sound, and registers it
 * with the edit panel's undo list and used-sticker tracking. The static index is shared by every
 * StickerCell, so tags stay distinct across cells.
 */
using System;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

public class StickerCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage stickerImage = null;

    /// <summary>
    /// Incremented after each spawn. Its value names and tags the new sticker, and
    /// UndoManager.DeleteSticker matches stickers by that tag. It can also be set from outside
    /// through Index.
    /// </summary>
    private static int index = 0;
    public static int Index
    {
        get
        {
            return StickerCell.index;
        }
        set
        {
            StickerCell.index = value;
        }
    }
    /// <summary>
    /// Keeps the template given at Configure time. Spawning falls back to it when the latest clone
    /// has been destroyed and the Unity null check on draggableItem succeeds.
    /// </summary>
    private StickerDraggableItem backup;
    private StickerDraggableItem draggableItem;

    private Transform parent;

    private StickerItem sticker;
    public StickerItem Sticker
    {
        get
        {
            return sticker;
        }
    }

    private const int x = 250;
    private const int y = 250;

    /// <summary>
    /// The four corners, at plus or minus 250 on each axis, in the parent's local space.
    /// </summary>
    private readonly static Vector2[] stickerPos = new Vector2[] 
    {
        new Vector2(-250,-250),
        new Vector2(-250,250),
        new Vector2(250,-250),
        new Vector2(250,250)
    };

    public void Configure(StickerItem sticker, StickerDraggableItem draggableItem, Transform parent)
    {
        this.sticker = sticker;
        this.draggableItem = draggableItem;
        backup = draggableItem;
        this.parent = parent;
        stickerImage.SetSprite(ManagedSprite.GetParameterWrapper(sticker));
    }

    public void OnCreateSticker()
    {
        if(draggableItem == null)
        {
            draggableItem = backup;
        }

        // Clones draggableItem. After the first spawn this is the previously created sticker, not
        // the original template.
        StickerDraggableItem sticker = Instantiate(draggableItem, parent);
        if (sticker == null)
        {
            return;
        }

        sticker.gameObject.layer = LayerMask.NameToLayer(Utils.LayerMasks.Photo);
        sticker.GetComponent<RectTransform>().localPosition = RandomiseStickerPosition();
        sticker.name = index.ToString();
        sticker.SetSticker(Sticker);
        // Sets the int tag property of StickerDraggableItem, not the GameObject's tag string.
        sticker.GetComponent<StickerDraggableItem>().tag = index;
        sticker.uiCamera = MasterCamera.Instance.UiCam;

        MKAudioManager.Play("sticker add (photo)", Utils.SoundLibraries.Sounds);

        EditPhotoPanel editPanel = Singleton<PanelManager>.Instance.GetPanel<EditPhotoPanel>();

        if(editPanel != null)
        {
            editPanel.UndoManager.AddEvent(new UndoableEvent(sticker.gameObject));
            editPanel.UpdateNotificationCount();
            editPanel.AddUsedSticker(sticker);

        }

        // The next spawn copies this clone, so later stickers start with the last sticker's
        // rotation and scale. Only the position is replaced.
        draggableItem = sticker;
        index++;
    }

    /// <summary>
    /// Picks one of the four corners with equal chance. The int overload of Random.Range excludes
    /// the upper bound, so the indices are 0 to 3.
    /// </summary>
    private Vector2 RandomiseStickerPosition()
    {
        if (stickerPos == null || stickerPos.Length == 0)
        {
            return Vector2.zero;
        }

        return stickerPos[UnityEngine.Random.Range(0, stickerPos.Length)];
    }
}
