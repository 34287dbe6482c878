/*
 * Scene component that holds the configured rare kitties, adventure kitties and cat trait assets,
 * and answers lookups against them. The first instance to wake becomes the static Instance, and
 * other code reaches it through that. Cat IDs resolve either by adventure prefix to a fixed slot
 * in the adventure list or by exact ID in the rare list, while names resolve against the rare list
 * only. It also filters kitties by rarity and availability, loads a kitty into its room and the
 * player's collection, and translates trait strings through CatBioItem matching.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class KittyManager : MonoBehaviour
{
    //===============================
    // Consts
    //===============================
    private const string KittyAdventuresPrefix = "KA";
    private const string KADinoIdentifier = "KADino"; // Dino, Donut, Posh, Shark
    private const string KADonutIdentifier = "KADonut";
    private const string KAPoshIdentifier = "KAPosh";
    private const string KASharkIdentifier = "KAShark";

    //===============================
    // Serialized Fields
    //===============================

    [SerializeField]
    [Header("Kitty Animations")]
    private Transform kittyCelebrationTransitionPoints;

    [Header("Rare Kitties")]
    [SerializeField]
    private List<KittyItem> kitties;

    [Header("Adventure Kitties")]
    [SerializeField]
    private List<KittyItem> adventureKitties;

    [Header("Introduce Kitties")]
    [SerializeField]
    private List<KittyItem> kittiesToIntroduce;

    [SerializeField]
    [Header("Cat Traits")]
    private List<CatBioItem> catTraits;

    [Header("Availability")]
    [SerializeField]
    private bool hideStCatrick;


    public static KittyManager Instance { get; private set; }
    public static Transform KittyCelebrationTransitionPoints
    {
        get
        {
            // Returns null before any KittyManager has woken, rather than failing on the missing
            // instance.
            if (Instance == null)
            {
                return null;
            }

            return Instance.kittyCelebrationTransitionPoints;
        }
    }

    public List<KittyItem> Kitties
    {
        get { return kitties; }
    }
    public List<KittyItem> AdventureKitties
    {
        get { return adventureKitties; }
    }
    public List<KittyItem> KittiesToIntroduce
    {
        get { return kittiesToIntroduce; }
    }

    private List<CatBioItem> CatTraits
    {
        get
        {
            // A missing or empty serialized list is replaced by a fresh empty list, so callers
            // always get a non-null list.
            if (catTraits == null || catTraits.Count < 1)
            {
                catTraits = new List<CatBioItem>();
            }
            return catTraits;
        }
    }
    public bool HideStCatrick { get { return hideStCatrick; } }

    /// <summary>
    /// Each named kitty is searched for by display name in the rare list every time it is read.
    /// Nothing is cached, and null comes back when no kitty has that name.
    /// </summary>
    public KittyItem Tipple
    {
        get { return GetKittyItemWithName("Tipple"); }
    }

    public KittyItem Kola
    {
        get { return GetKittyItemWithName("Kola"); }
    }

    public KittyItem Nosfurratu
    {
        get { return GetKittyItemWithName("Nosfurratu"); }
    }

    public KittyItem Rudolph
    {
        get { return GetKittyItemWithName("Rudolph"); }
    }

    public KittyItem SantaPaws
    {
        get { return GetKittyItemWithName("Santa Paws"); }
    }

    public KittyItem Snowy
    {
        get { return GetKittyItemWithName("Snowy"); }
    }

    private void Awake()
    {
        if (Instance != null)
        {
            return;
        }
        // Later instances return early and leave Instance pointing at the first one; nothing here
        // destroys them or clears Instance.
        Instance = this;
    }

    // Kitty Adventures
    public bool IsAdventuresKitty(string catId)
    {
        if (string.IsNullOrEmpty(catId))
        {
            return false;
        }
        return catId.StartsWith(KittyAdventuresPrefix);
    }

    public bool IsKADino(string kittyId)
    {
        return kittyId.StartsWith(KADinoIdentifier);
    }
    public bool IsKADonut(string kittyId)
    {
        return kittyId.StartsWith(KADonutIdentifier);
    }
    public bool IsKAPosh(string kittyId)
    {
        return kittyId.StartsWith(KAPoshIdentifier);
    }
    public bool IsKAShark(string kittyId)
    {
        return kittyId.StartsWith(KASharkIdentifier);
    }

    public KittyItem GetKittyItem(string catId)
    {
        if (string.IsNullOrEmpty(catId))
        {
            return null;
        }

        // Kitty adventures kitties have default IDs, compare to "started with" as it would also include adventures cats
        // Example: KADino - Would also capture KADinoNature or KADinoThief with simple string comparisons.
        if (IsAdventuresKitty(catId))
        {
            // Each of these four identifiers maps to a fixed index of adventureKitties, so that
            // list must keep Dino, Donut, Posh and Shark in slots 0 to 3.
            if (IsKADino(catId))
            {
                return adventureKitties[0];
            }
            if (IsKADonut(catId))
            {
                return adventureKitties[1];
            }
            if (IsKAPosh(catId))
            {
                return adventureKitties[2];
            }
            if (IsKAShark(catId))
            {
                return adventureKitties[3];
            }
        }
        
        // IDs with the KA prefix that match none of the four identifiers fall through here along
        // with all other IDs, and need an exact match in the rare list; otherwise null.
        return Kitties.FirstOrDefault(x => x.Attributes.catId == catId);
    }

    public KittyItem GetKittyItemWithName(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }
        return Kitties.FirstOrDefault(x => x.Attributes.GeneratedOrUserDefinedName == name);
    }

    public void LoadKitty(string catId)
    {
        if (string.IsNullOrEmpty(catId))
        {
            return;
        }

        KittyItem kitty = GetKittyItem(catId);
        if (kitty == null)
        {
            return;
        }

        // The rig is placed in the room stored in the kitty's attributes before the kitty is added
        // to the player's collection.
        kitty.AddKittyRig(HouseController.Instance.GetRoom(kitty.Attributes.roomNumber));
        PlayerKitties.Instance.AddKittyToCollection(kitty, false, string.Empty);
    }

    public List<KittyItem> GetKittiesWithRarity(KittyController.Rarity rarity)
    {
        // Returns a new list, so callers can change it without touching the serialized list.
        return kitties.Where(x => x.Attributes.rarity == rarity).ToList();
    }

    public List<CustomKittyAttributes> GetAttributesFromRarity(KittyController.Rarity rarity)
    {
        List<CustomKittyAttributes> attributes = new List<CustomKittyAttributes>();
        foreach (KittyItem kitty in GetKittiesWithRarity(rarity))
        {
            // Null items and items without attributes are skipped.
            if (kitty == null || kitty.Attributes == null)
            {
                continue;
            }
            attributes.Add(kitty.Attributes);
        }

        // Remove cats that aren't currently available
        attributes = attributes.Where(x => CustomKittyAttributes.IsAvailableAt(x, Utils.Date.GetServerTime()) || x.owned).ToList();

        // Remove special event cats the player doesn't own while a special event is running.
        for (int i = attributes.Count - 1; i >= 0; --i)
        {
            CustomKittyAttributes attribute = attributes[i];
            if (attribute == null)
            {
                continue;
            }

            // Removal needs all three conditions: a special-event cat, an event currently running,
            // and the player not holding this cat ID.
            if (attribute.isSpecialEventCat
                && SpecialEventManager.CurrentSpecialEvent != null
                && !PlayerKitties.Instance.ContainsKittyId(attribute.catId))
            {
                attributes.Remove(attribute);
            }
        }

        return attributes;
    }

    public CustomKittyAttributes GetKittyAttributes(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        KittyItem kittyItem = kitties.FirstOrDefault(x => x.Attributes.GeneratedOrUserDefinedName == name);
        if (kittyItem == null)
        {
            return null;
        }

        return kittyItem.Attributes;
    }

    public CustomKittyAttributes GetKittyAttributesWithId(string kittyId)
    {
        if (string.IsNullOrEmpty(kittyId))
        {
            return null;
        }

        KittyItem kittyItem = kitties.FirstOrDefault(x => x.Attributes.catId == kittyId);
        if (kittyItem == null)
        {
            return null;
        }

        return kittyItem.Attributes;
    }

    public string TranslateTrait(string trait)
    {
        if (string.IsNullOrEmpty(trait))
        {
            return null;
        }

        // The first trait asset whose name, alternative term or translated text equals the input
        // supplies the translated text. No match logs an error and returns null.
        CatBioItem item = CatTraits.FirstOrDefault(x => CatBioItem.Comparison(x, trait) == 0);
        if (item != null)
        {
            return item.Text;
        }
        Debug.LogError(string.Format("Unable to find CatBioItem with trait: {0}", trait));
        return null;
    }

    public static bool IsSpriteCreatedFromTexture(CustomKittyAttributes customKittyAttributes)
    {
        if (customKittyAttributes == null)
        {
            return false;
        }
        // Common cats and adventure kitties count as built from a texture; an adventure ID is only
        // recognised while Instance exists.
        return (customKittyAttributes.rarity == KittyController.Rarity.Common) || ((Instance != null) && Instance.IsAdventuresKitty(customKittyAttributes.catId));
    }
}
