/*
 * Abstract base for item cells in the inventory and store grids. It is a button whose background
 * swaps between a normal and a selected sprite, and whose item image can be set, cleared to
 * transparent, or tinted black as a silhouette. Subclasses implement OnCellSelected and may keep a
 * callback in cellSelectedDelegate. Every serialized image reference is null-checked before use,
 * so a prefab missing one still works.
 */
using UnityEngine;

public abstract class InventoryShopPanelCell : KittyButton
{
    [SerializeField]
    protected UnityEngine.UI.Image backgroundImage;
    [SerializeField]
    protected ManagedImage itemImage;
    [SerializeField]
    private Sprite normalSprite;
    [SerializeField]
    private Sprite selectedSprite;

    public delegate void OnCellSelectedDelegate();
    protected OnCellSelectedDelegate cellSelectedDelegate;

    protected override void Awake()
    {
        base.Awake();
    }

    public abstract void OnCellSelected();

    /// <summary>
    /// Only the background sprite changes. A cell with no background image ignores the call.
    /// </summary>
    public void Select(bool selected)
    {
        if (selected)
        {
            if (this.backgroundImage != null)
            {
                this.backgroundImage.sprite = this.selectedSprite;
            }
        } else if (this.backgroundImage != null)
        {
            this.backgroundImage.sprite = this.normalSprite;
        }
    }

    public void SetItemImage(ManagedSprite.ParameterWrapper spriteParameterWrapper)
    {
        if (this.itemImage != null)
        {
            this.itemImage.SetSprite(spriteParameterWrapper);
        }
    }

    protected virtual void SpriteCleanUp()
    {
        this.SetItemImageAsTransparent();
    }

    protected virtual void SetItemImageAsTransparent()
    {
        if (this.itemImage != null)
        {
            this.itemImage.SetSpriteAsTransparent();
        }
    }

    /// <summary>
    /// The default false gives white, which shows the sprite untinted. true gives black, which
    /// reduces it to a silhouette.
    /// </summary>
    protected virtual void SetItemImageColour(bool useSilhouette=false)
    {
        if (this.itemImage != null)
        {
            this.itemImage.color = useSilhouette ? Color.black : Color.white;
        }
    }
}
