/*
 * An asset bundling kitty items, shop items and hat items for one special offer. Each list
 * property returns the serialized list itself, so changes made through it alter the asset's list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SpecialOfferPackage.asset", menuName = "KittyKeeper/SpecialOffers/SpecialOfferPackage")]
public class SpecialOfferPackage : ScriptableObject
{
    #region Vars
    [SerializeField]
    private List<KittyItem> kittyItems;
    [SerializeField]
    private List<ShopItem> shopItems;
    [SerializeField]
    private List<ShopHatItem> shopHatItems;
    #endregion

    #region Properties
    public List<KittyItem> KittyItems { get { return kittyItems; } }
    public List<ShopItem> ShopItems { get { return shopItems; } }
    public List<ShopHatItem> ShopHatItems { get { return shopHatItems; } }
    #endregion

    #region PublicFunctions
    public bool ContainsKitty(KittyItem kitty)
    {
        // Uses List.Contains, which relies on KittyItem's default equality.
        return KittyItems.Contains(kitty);
    }
    #endregion
}
