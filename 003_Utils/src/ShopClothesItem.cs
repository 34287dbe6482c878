/*
 * A clothes shop item. Its name term fills the base pattern with "Clothes" and a short key, and
 * SetCategory tags it as Clothes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShopClothesItem : ShopItem
{
    [Header("Clothes Details")]
    [SerializeField]
    protected ItemManager.ClothingSubCategories subCategory;

    public ItemManager.ClothingSubCategories SubCategory{ get { return subCategory; } }
       
    public override string NameTerm
    {
        get
        {
            return string.Format(base.NameTerm, "Clothes", UniqueTranslationKey);
        }
    }

    private string UniqueTranslationKey
    {
        get
        {
            // Keeps the first five characters: "ABCDEFG" becomes "ABCDE", and shorter ids stay as
            // they are.
            return ItemId.Length > 5 ? ItemId.Remove(5) : ItemId;
        }
    }

    protected override void SetCategory()
    {
        itemCategory = ItemManager.ItemCategories.Clothes;
    }
}
