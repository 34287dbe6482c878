/*
 * Shop data asset for a furniture item, created from the editor asset menu, linking the prefab,
 * material and category flags. It narrows the base shop item: findable items that are not
 * special-event items report a quantity of 1, and the name term is formatted with the Furniture
 * category and a short key taken from the id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Shop Furniture Item.asset", menuName = "KittyKeeper/ShopItems/ShopFurnitureItem")]
public class ShopFurnitureItem : ShopItem
{
    [Header("Furniture Details")]
    [SerializeField] FurnitureItem furniturePrefab;
    [SerializeField] Material furnitureMaterial;
    [SerializeField] bool storyQuestFindable;
    [SerializeField] protected ItemManager.FurnitureSubCategories subCategory;

    [SerializeField] bool iapItem;
    [SerializeField] bool findable;

    public FurnitureItem FurniturePrefab
    {
        get
        {
            return furniturePrefab;
        }
    }

    public Material FurnitureMaterial
    {
        get
        {
            return furnitureMaterial;
        }
    }

    public bool StoryQuestFindable
    {
        get
        {
            return storyQuestFindable;
        }
    }
    public ItemManager.FurnitureSubCategories SubCategory
    {
        get
        {
            return subCategory;
        }
    }

    public bool IapItem
    {
        get
        {
            return iapItem;
        }
        set
        {
            iapItem = value;
        }
    }

    public bool IsFindable
    {
        get
        {
            return findable;
        }
    }

    public override int Quantity
    {
        get
        {
            return IsFindable && !IsSpecialEventItem ? 1 : base.Quantity;
        }
    }

    public override string NameTerm
    {
        get
        {
            return string.Format(base.NameTerm, "Furniture", UniqueTranslationKey);
        }
    }

    /// <summary>
    /// First five characters of ItemId, e.g. "sofa_blue" becomes "sofa_"; ids of five characters or
    /// fewer are used whole.
    /// </summary>
    string UniqueTranslationKey
    {
        get
        {
            return ItemId.Length > 5 ? ItemId.Remove(5) : ItemId;
        }
    }

    protected override void SetCategory()
    {
        itemCategory = ItemManager.ItemCategories.Furniture;
    }

    /// <summary>
    /// Ownership is looked up by id in the item manager, so any shop item can be checked, not only
    /// furniture.
    /// </summary>
    public static bool IsOwned(ShopItem shopItem)
    {
        return ItemManager.Instance.GetItemOwned(shopItem.ItemId);
    }
}
