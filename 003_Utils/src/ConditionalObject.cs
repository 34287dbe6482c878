/*
 * Defines scriptable conditions that answer a yes/no check, and one condition that is met when a
 * given shop item is unlocked.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New ShopItemUnlocked Condition Item.asset", menuName = "KittyKeeper/Availability/Conditions/ShopItemUnlocked")]
public class ShopItemUnlockedCondition : ConditionalObject
{
    [SerializeField] private ShopItem shopItem;

    public override bool MeetsCondition()
    {
        if (shopItem == null)
        {
            return false;
        }

        // Hats are checked through HatManager first; every other item reaches the ItemLocked
        // check, since the field always holds a ShopItem.
        if (shopItem is ShopHatItem)
        {
            return HatManager.Instance.IsHatUnlocked((ShopHatItem)shopItem);
        }
        else if (shopItem is ShopFurnitureItem || shopItem is ShopItem)
        {
            return !shopItem.ItemLocked;
        }

        return false;
    }
}

public abstract class ConditionalObject : ScriptableObject, iConditionalObject
{
    public abstract bool MeetsCondition();
}
