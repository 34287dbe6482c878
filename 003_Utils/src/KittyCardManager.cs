/*
 * Keeps the card catalogue set up in the Inspector and the player's per-card counts, which are
 * loaded lazily from a JSON string pref and written back after every add or remove. Counts are
 * KittyCardCounter entries matched to cards by identifier: a card is found once an entry exists,
 * and owned while that entry's count is above zero. Ownership checks, filtered and sorted card
 * lists, random owned cards and matching kitties against a category's trait lists all build on
 * these counts. Start loads the counts and registers a debug menu action that adds cards.
 */
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;
using System.Linq;
using TorvaRa;

using CCounter = KittyCardCounter;

/// <summary>
/// Manages the core values of cards as well as all the current Kitty Cards the player has
/// </summary>
public class KittyCardManager : Singleton<KittyCardManager>
{
    /// <summary>
    /// The underlying ints index cardCategories in GetCardCategory, so that list must be ordered
    /// Interests, Personality, Food.
    /// </summary>
    public enum KittyCardCategory
    {
        Interests = 0,
        Personality,
        Food,

        Unknown
    }

    /// <summary>
    /// Enum names, not values, appear in sprite paths and translation terms, so renaming a member
    /// changes which resources and translations are looked up.
    /// </summary>
    public enum KittyCardType
    {
        Sports = 0,
        Academic,
        Creatures,
        Relaxation,
        Extreme,
        CatThings,
        RandomStuff,
        HumanThings,
        Culture,

        Fun,
        Difficult,
        Lively,
        Quiet,
        Frightened,
        Mad,
        Positive,

        Sweets,
        Extras,
        Snack,
        Healthy,
        Breakfast,
        Dinner,
        Global,
        Ocean,

        None
    }

    /// <summary>
    /// Chooses GetCardList's ordering: None keeps catalogue order, Alphabetical sorts by name,
    /// OwnedFoundUndiscovered sorts by name within three groups.
    /// </summary>
    public enum KittyCardSort
    {
        None = 0,
        Alphabetical,
        OwnedFoundUndiscovered
    }

    public List<KittyCard> KittyCards{ get { return kittyCards; } }
    public KittyCard UnknownCard{ get { return unknownCard; } }

    [SerializeField, Header("Cards")] List<KittyCard> kittyCards;
    [SerializeField, Header("Unknown card")] private KittyCard unknownCard;
    [SerializeField, Header("Categories")] List<CardCategory> cardCategories;

    const string prefsKey = "KittyCardManager_PlayerCards";
    const string KittyCardCountPrefsKey = "KittyCardManager_PlayerCardCount";

    ObservablePrefString playerCardsPref = null;

    /// <summary>
    /// Creates the pref wrapper on first use under KittyCardCountPrefsKey, so it exists whenever
    /// the counts are first read, whether or not Start has run.
    /// </summary>
    private ObservablePrefString PlayerCardsPref
    {
        get
        {
            if (playerCardsPref == null)
            {
                playerCardsPref = new ObservablePrefString(KittyCardCountPrefsKey);
            }
            return playerCardsPref;
        }
    }

    List<CCounter> playerCards;
    /// <summary>
    /// Builds the count list on first access: an empty pref value yields an empty list, otherwise
    /// the JSON array is parsed. That same list instance is then changed in place by AddCards and
    /// RemoveCards and serialised by SavePlayerCardsPref.
    /// </summary>
    public List<CCounter> PlayerCardsCounterTemp
    {
        get
        {
            if (playerCards == null)
            {
                playerCards = new List<CCounter>();
                string raw = PlayerCardsPref.Value;
                if (string.IsNullOrEmpty(raw) == false)
                {
                    playerCards = JsonHelper.FromJson<CCounter>(raw).ToList();
                }
            }
            return playerCards;
        }
    }

	#region Required functions for using as Singleton

    /// <summary>
    /// Loading comes first so the counts are read from prefs before the debug option that adds
    /// cards is registered.
    /// </summary>
    private void Start()
    {
        LoadKittyCards();
        AddDebugOptions();
    }

	#endregion
	
	#region Debug

    private void AddDebugOptions()
    {
        DebugMenu.Instance.SetFunction("KittyCards_AddEveryCardx100", "Add 100 of Each Card", () =>
        {
            AddXCardsOfEachType(100);
        }
        );
    }

    /// <summary>
    /// Repeats each catalogue card count times in one list, so AddCards raises every card's counter
    /// by count (100 from the debug menu) and saves only once.
    /// </summary>
    private void AddXCardsOfEachType(int count)
    {
        List<KittyCard> cardsToAdd = new List<KittyCard>();
        foreach (var c in KittyCards)
        {
            for (int i = 0; i < count; i ++)
            {
                cardsToAdd.Add(c);
            }
        }
        AddCards(cardsToAdd);
    }

	#endregion

    #region Saving and Loading Kitty Cards

    /// <summary>
    /// Reading PlayerCardsCounterTemp performs the lazy load from prefs; a null result is only
    /// logged.
    /// </summary>
    public void LoadKittyCards()
    {
        if (PlayerCardsCounterTemp == null)
        {
            Debug.LogError("PlayerCardsCounterTemp not loaded correctly");
        }
    }

    public void SaveKittyCards()
    {
    }

	#endregion

	#region Getting information for cards

    /// <summary>
    /// Parses the card's hex colour string and passes the result through NormaliseColour before
    /// returning it.
    /// </summary>
    public Color GetColourForCardType(KittyCard kittyCard)
    {
        return Utils.Colours.NormaliseColour(Utils.Colours.HexToColour(kittyCard.colour));
    }

    /// <summary>
    /// Loads the sprite at KittyCards/category/type, for example KittyCards/Food/Sweets for a
    /// Sweets food card.
    /// </summary>
    public Sprite GetSpriteForCard(KittyCard kittyCard)
    {
        return SpriteManager.GetResourceSprite(string.Format("KittyCards/{0}/{1}", System.Enum.GetName(typeof(KittyCardCategory), kittyCard.category), System.Enum.GetName(typeof(KittyCardType), kittyCard.type)));
    }

    /// <summary>
    /// The path is KittyCards/Overlays/Card, then Small when requested, then an underscore and the
    /// category name, giving CardSmall_Food or Card_Food.
    /// </summary>
    public Sprite GetOverlayForCardCategory(KittyCardCategory kittyCardCategory, bool small = false)
    {
        return SpriteManager.GetResourceSprite(string.Format("KittyCards/Overlays/Card{0}_{1}", small ? "Small" : string.Empty, System.Enum.GetName(typeof(KittyCardCategory), kittyCardCategory)));
    }

	#endregion

    #region Card Collection
    /// <summary>
    /// Returns null for a null or empty identifier; an unknown identifier gives a default KittyCard
    /// rather than null, because FirstOrDefault over structs yields the default struct, which the
    /// nullable then wraps.
    /// </summary>
    public KittyCard? GetKittyCardFromIdentifier(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
        {
            return null;
        }
        return kittyCards.FirstOrDefault(x => x.identifier == identifier);
    }

    /// <summary>
    /// Checking found first guarantees a matching counter exists before its count is read; a found
    /// card can still report 0 after removals.
    /// </summary>
    public int GetOwnedCardCount(KittyCard kittyCard)
    {
        if (CheckIfFound(kittyCard) == false)
        {
            return 0;
        }
        return PlayerCardsCounterTemp.FirstOrDefault(x => x.identifier == kittyCard.identifier).count;
    }

    /// <summary>
    /// A card is found once any counter exists for its identifier, even if that count has since
    /// dropped to zero.
    /// </summary>
    public bool CheckIfFound(KittyCard kittyCard)
    {
        return PlayerCardsCounterTemp.Exists(x => x.identifier == kittyCard.identifier);
    }

	#endregion

    /// <summary>
    /// Returns null when kitty is null. Each card is tested against kitty.interests, using the
    /// trait list that the card's CardCategory holds for the card's type.
    /// </summary>
    public List<KittyCard> GetCardsThatMatch(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return null;
        }

        List<KittyCard> cardsThatMatch = new List<KittyCard>();
        foreach (var c in kittyCards)
        {
            var cardCategory = GetCardCategory(c);
            if (cardCategory.GetTraitsForType(c).Contains(kitty.interests))
            {
                cardsThatMatch.Add(c);
            }
        }
        return cardsThatMatch;
    }

    /// <summary>
    /// Indexes cardCategories by the category's enum value, so entry 0 must be Interests, 1
    /// Personality and 2 Food.
    /// </summary>
    public CardCategory GetCardCategory(KittyCard card)
    {
        return cardCategories[(int)card.category];
    }

    /// <summary>
    /// A null input list is returned as is. A kitty is kept when the card's trait list contains the
    /// kitty field matching the card's category: interests, personalities or favouriteFoods; any
    /// other category adds nothing and yields an empty list.
    /// </summary>
    public List<CustomKittyAttributes> FilteredList(KittyCard card, List<CustomKittyAttributes> kitties)
    {
        if (kitties == null)
        {
            return kitties;
        }

        var output = new List<CustomKittyAttributes>();
        var cardCategory = GetCardCategory(card);
        foreach (var kitty in kitties)
        {
            switch (card.category)
            {
                case (KittyCardCategory.Interests):
                    if (cardCategory.GetTraitsForType(card).Contains(kitty.interests))
                    {
                        output.Add(kitty);
                    }
                    break;
                case (KittyCardCategory.Personality):
                    if (cardCategory.GetTraitsForType(card).Contains(kitty.personalities))
                    {
                        output.Add(kitty);
                    }
                    break;
                case (KittyCardCategory.Food):
                    if (cardCategory.GetTraitsForType(card).Contains(kitty.favouriteFoods))
                    {
                        output.Add(kitty);
                    }
                    break;
            }
        }
        return output;
    }

    #region Adding cards

    /// <summary>
    /// Wraps one card in a list so the single and batch paths share the same increment and save.
    /// </summary>
    public void AddCards(KittyCard kittyCard)
    {
        List<KittyCard> cards = new List<KittyCard>();
        cards.Add(kittyCard);
        AddCards(cards);
    }

    /// <summary>
    /// A counter is created the first time an identifier is seen, then located again, copied into
    /// temp, incremented and written back to the same index so the list entry itself changes.
    /// Duplicate cards in the input each add one more, and the pref is saved once after the loop.
    /// </summary>
    public void AddCards(List<KittyCard> kittyCards)
    {
        foreach (KittyCard kittyCard in kittyCards)
        {
			if (!PlayerCardsCounterTemp.Exists(x => x.identifier == kittyCard.identifier))
			{
                PlayerCardsCounterTemp.Add(CCounter.MakeCounter(kittyCard));
			}

            int index = PlayerCardsCounterTemp.FindIndex(x => x.identifier == kittyCard.identifier);
            CCounter temp = PlayerCardsCounterTemp[index];

            temp.count++;

            PlayerCardsCounterTemp[index] = temp;
        }
        SavePlayerCardsPref();
        SaveKittyCards();
    }

	#endregion

    #region Removing Cards

    /// <summary>
    /// Single-card form of RemoveCards.
    /// </summary>
    public void RemoveCard(KittyCard kittyCard)
    {
        List<KittyCard> cards = new List<KittyCard>();
        cards.Add(kittyCard);
        RemoveCards(cards);
    }


    /// <summary>
    /// Cards with no counter are logged and skipped. Others drop by one but never below zero, and
    /// their counter stays in the list, so they remain found. The pref is saved once after the
    /// loop.
    /// </summary>
    public void RemoveCards(List<KittyCard> kittyCards)
    {
        foreach (var kittyCard in kittyCards)
        {
            if (!PlayerCardsCounterTemp.Exists(x => x.identifier == kittyCard.identifier))
            {
                Debug.Log("Trying to remove item from list when it is not in the list");
                continue;
            }

            int index = PlayerCardsCounterTemp.FindIndex(x => x.identifier == kittyCard.identifier);
            CCounter temp = PlayerCardsCounterTemp[index];
            temp.count = Mathf.Max(0, temp.count - 1);
            PlayerCardsCounterTemp[index] = temp;
        }
        SavePlayerCardsPref();
        SaveKittyCards();
    }

	#endregion

    /// <summary>
    /// Serialises the whole count list as a JSON array into the pref and saves it;
    /// PlayerCardsCounterTemp reads this same format back.
    /// </summary>
    void SavePlayerCardsPref()
    {
        PlayerCardsPref.Value = JsonHelper.ToJson(PlayerCardsCounterTemp.ToArray());
        PlayerCardsPref.Save();
    }

    /// <summary>
    /// Unlike GetKittyCardFromIdentifier, a miss returns a default KittyCard instead of null.
    /// </summary>
    public KittyCard GetCard(string identifier)
    {
        return KittyCards.FirstOrDefault(x => x.identifier == identifier);
    }

    /// <summary>
    /// True when at least one distinct catalogue card has a count above zero.
    /// </summary>
    public bool PlayerHasCards
    {
        get
        {
            return GetCardList(KittyCardSort.None, KittyCard.Owned).Count > 0;
        }
    }

    /// <summary>
    /// With no owned cards it logs an error and returns the unknown card; otherwise it picks one of
    /// the distinct owned cards with RandomItem.
    /// </summary>
    public KittyCard GetRandomPlayerCard()
	{
        if (PlayerHasCards == false)
        {
            Debug.LogError("This should not be returning the default card");
            return unknownCard;
		}

		return GetCardList(KittyCardSort.None, KittyCard.Owned).RandomItem();
	}

    /// <summary>
    /// Removes duplicates with KittyCardComparer, applies the optional selector, then orders by
    /// sort, where sorting uses KittyCard.CompareTo and so goes by name. For OwnedFoundUndiscovered
    /// the name-sorted list is split into owned, found but not owned, and never found, and the
    /// groups are joined in that order, each keeping name order.
    /// </summary>
    public List<KittyCard> GetCardList(KittyCardSort sort = KittyCardSort.None, System.Func<KittyCard, bool> selector = null)
    {
        var sorted = KittyCards.Distinct(new KittyCardComparer()).ToList<KittyCard>();
        if (selector != null)
        {
            sorted = sorted.Where<KittyCard>(selector).ToList<KittyCard>();
        }

        if (sort == KittyCardSort.None)
        {
            return sorted;
        }

        sorted.Sort();

        if (sort == KittyCardSort.Alphabetical)
        {
            return sorted;
        }

        // Owned cards first
        var owned = sorted.Where(KittyCard.Owned);

        // Then found cards (but not owned)
        var found = sorted.Where(x => KittyCard.Owned(x) == false && KittyCard.HasBeenFound(x));

        // Then undiscovered cards
        var undiscovered = sorted.Where(x => KittyCard.HasBeenFound(x) == false);

        // The three Where queries are lazy, so ownership and discovery are evaluated here as each
        // group is appended.
        List<KittyCard> finalOrdered = new List<KittyCard>();
        finalOrdered.AddRange(owned);
        finalOrdered.AddRange(found);
        finalOrdered.AddRange(undiscovered);

        return finalOrdered;
    }
}
