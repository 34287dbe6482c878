/*
 * A ScriptableObject asset describing one cat bio trait: its category, its rarity and extra
 * strings that also identify it. Its localisation key is built from rarity, category and asset
 * name. Its display text is that key looked up through Translation. Comparison matches a search
 * string against the asset name first, then the alternative terms, and otherwise orders by
 * translated text.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Cat Bio Item.asset", menuName = "KittyKeeper/CatBio/CatBioItem")]
public class CatBioItem : ScriptableObject
{
    public enum CatBioType
    {
        Interest,
        Personality,
        FavouriteFood,
    }

    [SerializeField]
    private CatBioType type;

    public CatBioType Type
    {
        get
        {
            return type;
        }
    }

    [SerializeField]
    private KittyController.Rarity rarity;

    public KittyController.Rarity Rarity
    {
        get
        {
            return rarity;
        }
    }

    public string Term
    {
        get
        {
            // Example: a Common Interest asset named Yarn gives the key
            // Cats/Bio/Common/Interest/Yarn.
            return string.Format("Cats/Bio/{0}/{1}/{2}", rarity, type.ToString(), name);
        }
    }

    [SerializeField]
    private string[] alternativeSearchTerms;

    public string Text
    {
        get
        {
            return Translation.Get(Term);
        }
    }

    public CatBioItem(KittyController.Rarity rarity, CatBioType type)
    {
        this.rarity = rarity;
        this.type = type;
    }

    internal static T CreateInstance<T>(KittyController.Rarity rarity, CatBioType type) where T : CatBioItem
    {
        var asset = CreateInstance<CatBioItem>();
        asset.type = type;
        asset.rarity = rarity;

        return asset as T;
    }

    public static int Comparison(CatBioItem item, string value)
    {
        if (string.Compare(item.name, value) == 0)
        {
            return 0;
        }

        foreach (var altSearchTerm in item.alternativeSearchTerms)
        {
            if (string.Compare(altSearchTerm, value) == 0)
            {
                return 0;
            }
        }

        // Neither the name nor an alternative term matched, so the sign of the text comparison is
        // returned; equal text still yields 0.
        if (string.Compare(item.Text, value) > 0)
        {
            return 1;
        }
        else if(string.Compare(item.Text, value) < 0)
        {
            return -1;
        }

        return 0;
    }
}
