using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Exactly one asset is expected per category; KittyCardManager picks an asset by the category's
/// enum position in its list.
/// </summary>
[CreateAssetMenu(fileName = "New Card Category.asset", menuName = "KittyKeeper/CardCategories/CardCategory")]
public class CardCategory : ScriptableObject
{
    [SerializeField] KittyCardManager.KittyCardCategory cardCategory;
    [SerializeField] List<Traits> cardTraits;

    /// <summary>
    /// Gets the traits of a particular Kitty within a certain category
    /// </summary>
    public List<string> GetTraitsForType(KittyCard card)
    {
        // The first entry whose type matches wins. If no entry matches, the method returns null,
        // so callers that use the result directly need an entry for every card type.
        foreach (var c in cardTraits)
        {
            if (card.type == c.type)
            {
                return c.traits;
            } 
        }
        return null;
    }
}
