using System;
using UnityEngine;
using UnityEngine.UI;
using Parse;

/// <summary>
/// A KittyButton used as a tab. One of the ConfigureTab overloads or ConfigureFriendTab sets what
/// the tab stands for, which callback it raises, and an icon path that Start loads into the tab
/// icon. Select shows the selected sprite and disables the button; Deselect reverses both, and
/// Awake starts every tab deselected. TabPressed raises at most one delegate, checking sticker
/// first, then friends, then the plain pressed delegate. Coming-soon tabs ignore presses.
/// </summary>
public class StoreTabButton : KittyButton
{
    public delegate void OnPressedDelegate();

    public delegate void StickerDelegate(StoreTabButton tab);

    public delegate void OnFriendsPressedDelegate(int index);

    ItemManager.ItemCategories category;

    ItemManager.ClothingSubCategories clothingSubCategory;

    ItemManager.FurnitureSubCategories furnitureSubCategory;

    [SerializeField]
    ManagedImage tabIcon;

    [SerializeField]
    Sprite selectedSprite;

    [SerializeField]
    Sprite deselectedSprite;

    [SerializeField]
    Image comingSoon;

    [SerializeField]
    Image newBadge;

    [SerializeField]
    Image content;

    /// <summary>
    /// When empty, Start leaves the icon alone. Since Start runs once, a tab has to be configured
    /// before its Start for the icon to load.
    /// </summary>
    string spriteFileName = string.Empty;
    bool isComingSoon;
    Image buttonImage;

    public ItemManager.ItemCategories Category
    {
        get
        {
            return category;
        }
    }
    public ItemManager.ClothingSubCategories ClothingSubCategory
    {
        get
        {
            return clothingSubCategory;
        }
    }
    public ItemManager.FurnitureSubCategories FurnitureSubCategory
    {
        get
        {
            return furnitureSubCategory;
        }
    }

    public ManagedImage TabIcon { get { return tabIcon; } }

    public Image NewBadge { get { return newBadge; } }

    /// <summary>
    /// Hides the base member with new, so code holding a base-type reference reads the base Index,
    /// not this one.
    /// </summary>
    public new int Index { get; set; }

    public OnPressedDelegate pressedDelegate;
    public StickerDelegate stickerDelegate;
    public OnFriendsPressedDelegate friendsPressedDelegate;

    protected override void Awake()
    {        
        // GetComponentInChildren checks this GameObject before its children, so the button's own
        // Image is found first if it has one.
        buttonImage = GetComponentInChildren<Image>();

        Deselect();
    }

    protected override void Start()
    {
        if (!string.IsNullOrEmpty(spriteFileName))
        {
            TabIcon.SetSprite(spriteFileName);
        }
    }

    public void Select()
    {
        if (buttonImage != null)
        {
            buttonImage.sprite = selectedSprite;
        }

        // A selected tab cannot be pressed again until it is deselected.
        Interactable = false;
    }

    public void Deselect()
    {
        if (buttonImage != null)
        {
            buttonImage.sprite = deselectedSprite;
        }

        Interactable = true;
    }

    public void SetComingSoon(bool isComingSoon)
    {
        this.isComingSoon = isComingSoon;

        comingSoon.gameObject.SetActive(isComingSoon);

        // Interactable simply follows the flag.
        Interactable = !isComingSoon;
    }

    public void ConfigureTab(ItemManager.ItemCategories category, ItemManager.ClothingSubCategories clothingSubCategory)
    {
        this.category = category;
        this.clothingSubCategory = clothingSubCategory;

        content.GetComponent<Image>().material = Utils.Colours.LoadMaterial();

        // The icon path is "ShopTabImages/Icon_" followed by the clothing subcategory's enum name.
        spriteFileName = "ShopTabImages/Icon_" + clothingSubCategory.ToString();
    }

    public void ConfigureTab(ItemManager.ItemCategories category, ItemManager.FurnitureSubCategories furnitureSubCategory)
    {
        this.category = category;
        this.furnitureSubCategory = furnitureSubCategory;

        // Furniture tabs get a material chosen per subcategory; the other overloads use the
        // default material.
        content.GetComponent<Image>().material = Utils.Colours.LoadMaterial(furnitureSubCategory);

        spriteFileName = "ShopTabImages/Icon_" + furnitureSubCategory.ToString();
    }

    public void ConfigureTab(int index, OnPressedDelegate pressedDelegate)
    {
        this.pressedDelegate = pressedDelegate;

        content.GetComponent<Image>().material = Utils.Colours.LoadMaterial();

        // Index 2 gives the tag icon, 0 gives the coin icon, and any other value, such as 1 or 3,
        // gives the gem icon.
        if (index == 2)
            spriteFileName = "ShopTabImages/Icon_Tag";
        else
            spriteFileName = "ShopTabImages/Icon_" + (index == 0 ? "Coin" : "Gem");
    }

    /// <summary>
    /// Sticker tabs take their icon path verbatim.
    /// </summary>
    public void ConfigureTab(int index, StickerDelegate stickerDelegate, string path)
    {
        this.stickerDelegate = stickerDelegate;
        Index = index;
        spriteFileName = path;
    }

    public void ConfigureFriendTab(int index, string spritePath, OnFriendsPressedDelegate friendsPressedDelegate)
    {
        this.friendsPressedDelegate = friendsPressedDelegate;
        Index = index;
        spriteFileName = spritePath;
    }

    /// <summary>
    /// Delegates set by earlier configure calls are never cleared. For example, a tab given a
    /// sticker delegate keeps raising it even after ConfigureTab(int, OnPressedDelegate).
    /// </summary>
    public void TabPressed()
    {
        if (isComingSoon)
        {
            return;
        }

        if (stickerDelegate != null)
        {
            stickerDelegate(this);
            return;
        }

        if (friendsPressedDelegate != null)
        {
            friendsPressedDelegate(Index);
            return;
        }

        if (pressedDelegate != null)
        {
            pressedDelegate();
        }
    }

}
