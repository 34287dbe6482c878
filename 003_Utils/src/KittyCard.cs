/*
 * Describes one card as serializable data and answers ownership and discovery questions by asking
 * the KittyCardManager singleton, so those static helpers need that instance to exist.
 */
using UnityEngine;

using TorvaRa;

[System.Serializable]
public struct KittyCard : System.IComparable
{
    public string identifier;
    public string name;
    public KittyCardManager.KittyCardCategory category;
    public KittyCardManager.KittyCardType type;
    public string colour;
    public bool found;

    public string DisplayName
    {
        get
        {
            // The translation term is built from the enum names, for example category Food and
            // type Sweets give Cats/Food/Sweets.
            return Translation.Get(string.Format("Cats/{0}/{1}", category.ToString(), type.ToString()));
        }
    }

    public static int OwnedCount(KittyCard kittyCard)
    {
        return KittyCardManager.Instance.GetOwnedCardCount(kittyCard);
    }

    public static bool Owned(KittyCard kittyCard)
    {
        return KittyCardManager.Instance.GetOwnedCardCount(kittyCard) > 0;
    }

    public static bool HasBeenFound(KittyCard kittyCard)
    {
        return KittyCardManager.Instance.CheckIfFound(kittyCard);
    }

    public int CompareTo(object obj)
    {
        if (obj is KittyCard)
        {
            // Ordering uses only the name field through string.CompareTo, so two cards with equal
            // names compare as 0.
            return this.name.CompareTo(((KittyCard)obj).name);
        }
        throw new System.ArgumentException("Object is not a KittyCard");
    }
}
