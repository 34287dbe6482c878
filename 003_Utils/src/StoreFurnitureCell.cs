/*
 * Shows one ShopItem in a store or inventory grid. Configure fills the price, level-lock text, XP
 * bonus, map icon, glow and "new" badge from the item and from ItemManager's owned and placed
 * counts. It then sets IsAvailable, whose setter runs CalculateSoldStatus to choose an
 * out-of-stock or sold-out badge. Selecting the cell passes it to whichever of InventoryPanel or
 * StorePanel is active, then calls the callback given to Configure. Until Configure supplies an
 * item, selection and the sold-status check both return early.
 */
using System;
using UnityEngine;
using TMPro;

public class StoreFurnitureCell : InventoryShopPanelCell
{
    private ShopItem item;
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private TextMeshProUGUI lockedText;
    [SerializeField]
    private UnityEngine.UI.Image mapIcon;
    [SerializeField]
    private UnityEngine.UI.Image xpImage;
    [SerializeField]
    private TextMeshProUGUI xpMultiplier;
    [SerializeField]
    private ManagedImage availableImage;
    [SerializeField]
    private UnityEngine.UI.Image glowImage;
    [SerializeField]
    private TextMeshProUGUI newItem;

    private bool isUnlocked;
    private bool isPlaced;
    private bool available;
    private const string IconPrefix = "ShopBadges/Icon_";

    public ShopItem Item { get { return this.item; } }

    public UnityEngine.UI.Image AvailableImage { get { return this.availableImage; } }

    public UnityEngine.UI.Image GlowImage { get { return this.glowImage; } }

    public TextMeshProUGUI NewItem { get { return this.newItem; } }

    /// <summary>
    /// The setter recalculates the badge on every assignment, even when the value is unchanged.
    /// </summary>
    public bool IsAvailable { get {
        return this.available;
    } set {
        this.available = value;
        this.CalculateSoldStatus();
    } }

    public override void OnCellSelected()
    {
        if (this.item == null)
        {
            return;
        }
        Panel activePanel = Singleton<PanelManager>.Instance.GetActivePanel();
        if (activePanel != null)
        {
            // These are exact type comparisons, so a panel of a derived type receives no
            // CellPressed call.
            if (activePanel.GetType() == typeof(InventoryPanel))
            {
                ((InventoryPanel)activePanel).CellPressed(this);
            } else if (activePanel.GetType() == typeof(StorePanel))
            {
                ((StorePanel)activePanel).CellPressed(this);
            }
        }
        if (this.cellSelectedDelegate != null)
        {
            this.cellSelectedDelegate();
        }
    }

    public void Configure(ShopItem item, OnCellSelectedDelegate cellSelected)
    {
        this.item = item;
        this.cellSelectedDelegate = cellSelected;
        // A null item only clears the image. The callback is still stored, and the other widgets
        // keep whatever state they had before.
        if (this.item == null)
        {
            this.SetItemImageAsTransparent();
            return;
        }
        this.SetItemImage(ManagedSprite.GetParameterWrapper(this.item, true, SpriteManager.TransparentSprite));
        this.itemImage.preserveAspect = true;
        this.newItem.gameObject.SetActive(this.item.IsNew);
        // The price is first shown only for items that are unlocked and have no map location. The
        // daily-reward checks below can then override this.
        this.priceText.gameObject.SetActive(!this.item.ItemLocked && this.item.Location == null);
        this.priceText.text = this.item.ItemCost.CostString;
        // For a daily-reward item, the price is hidden when exactly one copy is placed and the
        // player is below the item's level. Otherwise it is forced on if it is not active in the
        // hierarchy. That test also counts inactive parents, not just the price object itself.
        if (this.item.dailyRewardUnlocked && ItemManager.Instance.GetItemPlacedCount(this.item) == 1 && PlayerLevel.Instance.Level < this.item.MinimumLevel)
        {
            this.priceText.gameObject.SetActive(false);
        } else if (this.item.dailyRewardUnlocked && !priceText.gameObject.activeInHierarchy)
        {
            this.priceText.gameObject.SetActive(true);
        }
        this.mapIcon.gameObject.SetActive(false);
        bool hasXpMultiplier = this.item.XpMultiplier > 0f;
        this.xpImage.gameObject.SetActive(hasXpMultiplier);
        this.xpMultiplier.gameObject.SetActive(hasXpMultiplier);
        // For example, an XpMultiplier of 5 gives "+5%". The hidden text falls back to "0%".
        xpMultiplier.text = hasXpMultiplier ? String.Format("+{0}%", this.item.XpMultiplier) : "0%";
        ShopFurnitureItem shopFurnitureItem = this.item as ShopFurnitureItem;
        // Furniture findable through a story quest never shows the level lock, even when
        // ItemLocked is true.
        bool storyQuestFindable = shopFurnitureItem != null && shopFurnitureItem.StoryQuestFindable;
        if (this.item.ItemLocked && !storyQuestFindable)
        {
            // The text reads as the translated "Level" term followed by the minimum level. The
            // item image becomes a black silhouette.
            this.lockedText.text = string.Format("{0} {1}", Translation.Get("Panels/Common/Term/Level"), this.item.MinimumLevel);
            SetItemImageColour(true);
        } else
        {
            this.lockedText.gameObject.SetActive(false);
            if (storyQuestFindable)
            {
                // The price shows only while an owned copy is still unplaced. For example, 2 owned
                // and 1 placed shows it; 2 owned and 2 placed hides it.
                this.priceText.gameObject.SetActive(ItemManager.Instance.GetItemPlacedCount(this.item) < ItemManager.Instance.GetItemOwnedCount(this.item));
            }
        }
        // A free item overrides the earlier lock text. The text is blanked, the map icon is shown,
        // and the (empty) locked label stays active only while the item is not owned.
        if (this.item.ItemCost.CostAmount == 0)
        {
            this.lockedText.text = string.Empty;
            this.mapIcon.gameObject.SetActive(true);
            this.lockedText.gameObject.SetActive(!ItemManager.Instance.GetItemOwned(this.item));
        }
        if (ItemManager.Instance.GetItemOwned(this.item) && this.item.ItemCost.CostAmount == 0)
        {
            this.glowImage.gameObject.SetActive(true);
        }
        // Suppose GetCount is 3 and Quantity is 3. Then available is true and the badge is shown.
        // The next assignment stores the inverse, false, and runs CalculateSoldStatus with
        // IsAvailable false.
        this.available = (this.item.GetCount() >= this.item.Quantity);
        this.availableImage.gameObject.SetActive(this.available);
        this.IsAvailable = !this.available;
    }

    private void CalculateSoldStatus()
    {
        if (this.item == null)
        {
            return;
        }
        this.isUnlocked = ItemManager.Instance.GetItemOwned(this.item);
        this.isPlaced = ItemManager.Instance.GetItemPlaced(this.item);
        bool hasLocation = this.item.Location != null;
        // This covers an item that is owned, placed and flagged unavailable. It starts with the
        // out-of-stock badge, which becomes sold-out when the count exactly equals Quantity or the
        // item has a map location.
        if (this.isUnlocked && this.isPlaced && !this.IsAvailable)
        {
            this.availableImage.gameObject.SetActive(true);
            this.availableImage.SetSprite(this.OutOfStockSprite(), ManagedSprite.LoadOrigins.Resources, SpriteManager.TransparentSprite);
            if (this.item.GetCount() == this.item.Quantity || hasLocation)
            {
                this.availableImage.SetSprite(this.SoldOutSprite(), ManagedSprite.LoadOrigins.Resources, SpriteManager.TransparentSprite);
            }
        } else
        {
            // In every other case, only a located item that is owned and placed gets the sold-out
            // sprite. The badge is hidden when the item has no location or no sprite has been set
            // on the badge.
            if (hasLocation && ItemManager.Instance.GetItemOwned(this.item) && ItemManager.Instance.GetItemPlaced(this.item))
            {
                this.availableImage.SetSprite(this.SoldOutSprite(), ManagedSprite.LoadOrigins.Resources, SpriteManager.TransparentSprite);
            }
            if (!hasLocation || this.AvailableImage.sprite == null)
            {
                this.availableImage.gameObject.SetActive(false);
            }
        }
        // A daily-reward item above the player's level always gets the out-of-stock sprite,
        // whichever branch ran above. This line changes only the sprite, not whether the badge is
        // active.
        if (item.MinimumLevel > PlayerLevel.Instance.Level.Value && item.dailyRewardUnlocked)
        {
            this.availableImage.SetSprite(this.OutOfStockSprite(), ManagedSprite.LoadOrigins.Resources, SpriteManager.TransparentSprite);
        }
    }

    /// <summary>
    /// Both badge sprites are loaded from Resources paths on each call.
    /// </summary>
    private Sprite OutOfStockSprite()
    {
        return SpriteManager.GetResourceSprite("ShopBadges/Icon_OutOfStock");
    }

    private Sprite SoldOutSprite()
    {
        return SpriteManager.GetResourceSprite("ShopBadges/Icon_SoldOut");
    }
}
