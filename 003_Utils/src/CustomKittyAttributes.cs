using System;
using System.Collections.Generic;
using System.IO;
using TorvaRa;
using UnityEngine;

/*! Class containing custom attributes for a user's cat
 */
[Serializable]
public class CustomKittyAttributes
{
	//! Constructor
	/*!
	 * \param catId id of the cat
	 * \param gender the gender of the cat
	 * \param name the name of the cat
	 * \param roomNumber the room in which the cat resides in
	 */
	public CustomKittyAttributes(string catId, KittyController.Gender gender, string name, string roomNumber)
	{
		// New cats start flagged as new at level 1 with no XP and no treat. The player's days
		// played and session count are recorded at this moment for analytics.
		isNew = true;
		this.catId = catId;
		this.gender = gender;
		GeneratedOrUserDefinedName = name;
		this.roomNumber = roomNumber;
		playerAgeOnCreation = MKAnalytics.SessionManager.DaysPlayed;
		playerSessionCountOnCreation = MKAnalytics.SessionManager.SessionCount;
		level = 1;
		levelXP = 0;
		treatId = null;
		// Multipliers are derived fields, so they are rebuilt here rather than left at their
		// default of zero.
		SetMultipliers();
	}
	
	//! \overload
	/*!
	 * \param attributes custom attributes to use for this cat
	 */
	public CustomKittyAttributes(CustomKittyAttributes attributes)
	{
		// Exploring, hat start, visiting start, card, last used item and unlock locations are not
		// copied and keep their defaults.
		owned = attributes.owned;
		placed = attributes.placed;
		isNew = attributes.isNew;
		isLocked = attributes.isLocked;
		isVisiting = attributes.isVisiting;
		GeneratedOrUserDefinedName = attributes.GeneratedOrUserDefinedName;
		gender = attributes.gender;
		rarity = attributes.rarity;
		catId = attributes.catId;
		roomNumber = attributes.roomNumber;
		playerAgeOnCreation = MKAnalytics.SessionManager.DaysPlayed;
		playerSessionCountOnCreation = MKAnalytics.SessionManager.SessionCount;
		level = 1;
		levelXP = 0;
		// The bio strings are shared references, so the copy and the source hold the same string
		// instances.
		interests = attributes.interests;
		personalities = attributes.personalities;
		favouriteFoods = attributes.favouriteFoods;
		favouriteToys = attributes.favouriteToys;
		bodyId = attributes.bodyId;
		headId = attributes.headId;
		furId = attributes.furId;
		hatId = attributes.hatId;
		mainColor = attributes.mainColor;
		secondaryColor = attributes.secondaryColor;
		tertiaryColor = attributes.tertiaryColor;
		outlineColor = attributes.outlineColor;
		eyeColor = attributes.eyeColor;
		// The hat is copied but the treat is not, so the multipliers below reflect only the hat.
		treatId = null;
		SetMultipliers();
	}
	
	//! Returns/sets the generated or user defined name
	/*!
	 * \return cat's generated or user-defined based on whether it is being read or written
	 */
	public string GeneratedOrUserDefinedName
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	//! Returns the name's term
	/*!
	 * \return the name's term
	 */
	string NameTerm()
	{
		// For example, a catId of "tabby" gives "Cats/tabby/Name".
		return string.Format("Cats/{0}/Name", catId);
	}
	
	//! Returns the name of the cat
	/*!
	 * \return the translated name if a translation exists, otherwise its user defined name
	 */
	public string Name
	{
		get
		{ 
			// A translation keyed on the cat id takes priority over the stored name. A cat with a
			// translated name therefore shows that text even after the player renames it.
			if (Translation.Has(NameTerm()))
				return Translation.Get(NameTerm());

			return GeneratedOrUserDefinedName;
		}
	}

	public string GenderPronoun {
		get { return Translation.Get("Cats/Gender/{0}/Pronoun", gender.ToString()); }
	}

	public string GenderText { // get the string of the gender
		get { return Translation.Get("Cats/Gender/{0}", gender.ToString()); }
	}

	public string Interests {
		get { return KittyManager.Instance.TranslateTrait(interests); }
	}

	public string Personalities {
		get { return KittyManager.Instance.TranslateTrait(personalities); }
	}

	public string FavouriteFoods {
		get { return KittyManager.Instance.TranslateTrait(favouriteFoods); }
	}
	
	//! Returns the location of the cat
	/*!
	 * \return returns location if manager exists, otherwise return null
	 */
	public LocationItem locationObject
	{
		// Looks the location up by the stored id each time it is read. It is null when no
		// LocationManager exists.
		get { return LocationManager.Instance == null ? null : LocationManager.Instance.GetLocationWithName(location); }
	}

	//! Returns/Sets the modifier to the chance of catching a cat
	/*!
	 * \return modifier with 1 added if being read from, if being written to then sets the base modifier
	 */
	public float LuresChanceModifier
	{
		// The stored value is a bonus on top of 1. Setting 0.25 makes the getter return 1.25, and
		// a fresh cat reads 1.
		get { return 1 + chanceModifier; }
		set { chanceModifier = value; }
	}

	//! Returns if the cat has a hat or not
	/*!
	 * \return true if cat has a hat and false otherwise
	 */
	public bool HasHat
	{
		get { return !string.IsNullOrEmpty(hatId); }
	}

	//! Returns if the cat has a treat or not
	/*!
	 * \return true if cat has a treat and false otherwise
	 */
	public bool HasTreat
	{
		get { return !string.IsNullOrEmpty(treatId); }
	}
	//! Returns whether this cat is in the house or not
	/*!
	 * \return true if the cat is owned and placed in the house, false otherwise
	 */
	public bool IsInHouse { get { return owned && placed; } }

	//! Returns whether this cat is in the collection or not
	/*!
	 * \return true if the cat is owned and not placed in the house, false otherwise
	 */
	public bool IsInCollection { get { return owned && !placed; } }
	
	//! Sets multipliers based on cat's equipped treat if it hasn't completed, and its equipped hat if the hat hasn't completed
	public void SetMultipliers()
	{
		// All bonuses are measured against a base of 1, so each modifier is the amount a
		// multiplier adds above 1.
		var xpMultiplier = 1f;
		var luckMultiplier = 1f;
		var coinMultiplier = 1f;

		var treatXPModifier = 0.0f;
		var treatLuckModifier = 0.0f;
		var treatCoinModifier = 0.0f;

		var hatXPModifier = 0.0f;
		var hatCoinModifier = 0.0f;

		// IsTreatComplete clears an expired treat as a side effect, so calling it here can change
		// treatId before the lookup below.
		if (!IsTreatComplete())
		{
			var treatItem = TreatsManager.Instance.GetTreatWithName(treatId);
			// Only the first tier is used, whatever treatIdx holds.
			var treatTier = treatItem.Tiers[0];

			treatXPModifier = xpMultiplier * treatTier.xpMultiplier - xpMultiplier;
			treatLuckModifier = luckMultiplier * treatTier.explorationLuckMultiplier - luckMultiplier;
			treatCoinModifier = coinMultiplier * treatTier.coinMultiplier - coinMultiplier;
		}

		// A cat counts as having no active hat when hatId is empty or when HatManager finds no hat
		// with that id.
		if (!IsHatComplete())
		{
			var hatItem = HatManager.Instance.GetHatWithId(hatId);
			
			hatXPModifier = xpMultiplier * hatItem.XpMultiplier - xpMultiplier;
			hatCoinModifier = xpMultiplier * hatItem.CoinMultiplier - xpMultiplier;
		}

		//multipliers are grouped so bonuses don't go exponential
		this.xpMultiplier = xpMultiplier + treatXPModifier + hatXPModifier;
		// Only the treat affects luck; hats add nothing here.
		this.luckMultiplier = luckMultiplier + treatLuckModifier;
		this.coinMultiplier = coinMultiplier + treatCoinModifier + hatCoinModifier;
	}

	//! Sets cat's rarity
	/*!
	 * \param rarity the rarity to set, this defaults to common if no parameter is provided
	 */
	public void SetRarity(KittyController.Rarity rarity = KittyController.Rarity.Common)
	{
		this.rarity = rarity;
	}

	//! Sets the cat's head, body and fur
	/*!
	 * \param headId the cat's head id
	 * \param bodyId the cat's body id
	 * \param furId the cat's fur id
	 */
	public void SetComponents(string headId, string bodyId, string furId)
	{
		this.headId = headId;
		this.bodyId = bodyId;
		this.furId = furId;
	}

	//! Sets the cat's colors
	/*!
	 * \param mainColor the cat's main color
	 * \param secondaryColor the cat's secondary color
	 * \param tertiaryColor the cat's tertiary color
	 * \param outlineColor the cat's outline color
	 * \param eyeColor the cat's eye color
	 */
	public void SetColors(Color mainColor, Color secondaryColor, Color tertiaryColor, Color outlineColor, Color eyeColor)
	{
		this.mainColor = mainColor;
		this.secondaryColor = secondaryColor;
		this.tertiaryColor = tertiaryColor;
		this.outlineColor = outlineColor;
		this.eyeColor = eyeColor;
	}

	//! Sets the cat's bio
	/*!
	 * \param bio the new bio
	 */
	public void SetBio(Bio bio)
	{
		interests = bio.interests;
		personalities = bio.personalities;
		favouriteFoods = bio.favouriteFoods;
		favouriteToys = bio.favouriteToys;
	}

	//! Sets the last item this cat used/ate
	/*!
	 * \param itemId id of the last item this cat used
	 * \param usedDate date the cat last used this item
	 */
	public void SetLastUsedItem(string itemId, DateTime usedDate)
	{
		lastUsedItemId = itemId;
		lastUsedDate = usedDate;
	}

	//! Sets cat's exploring attribute
	/*!
	 * \param exploring whether this cat is exploring or not
	 * \param explorationReturn returning date of the cat from the exploration
	 * \param location the location where the cat is exploring
	 */
	public void SetExploring(bool exploring, JsonDateTime explorationReturn, LocationItem location)
	{
		this.exploring = exploring;
		explorationStart = DateTime.Now;
		this.explorationReturn = explorationReturn;
		// Stores only the id of the location, so the location argument must not be null. The start
		// time is always now, even when exploring is false.
		this.location = location.Id;
	}

	//! Sets whether cat is visiting or not
	/*!
	 * \param visiting whether this cat is visiting or not
	 */
	public void SetVisiting(bool visiting)
	{
		isVisiting = visiting;
		// When the cat is not visiting, the start time is set to DateTime.MaxValue rather than
		// cleared.
		visitingStart = visiting ? DateTime.Now : DateTime.MaxValue;
	}

	//! Sets the cat's hat
	/*!
	 * \param hatId id of the hat to use
	 */
	public void SetHat(string hatId)
	{
		this.hatId = hatId;
		// Setting a hat does not recompute the multipliers; SetMultipliers must be called
		// afterwards for the hat bonus to apply.
		hatStart = DateTime.Now;
	}

	//! Clears any hat that the cat has worn before and sets multipliers
	void ClearHat()
	{
		hatId = null;
		// Zeroing the raw value resets the stored start time.
		hatStart.value = 0;
		SetMultipliers();
	}

	//! Sets the time the cat began a quest giveaway
	public void SetGiveawayTime()
	{
		giveawayStart = DateTime.Now;
	}

	//! Does the checks to see if the hat's completion time has completed
	/*!
	 * \return true if the hat is complete
	 */
	public bool IsHatComplete()
	{
		// An empty hat id counts as complete, so callers treat "no hat" and "finished hat" the
		// same way.
		if (string.IsNullOrEmpty(hatId))
			return true;
		var hatItem = HatManager.Instance.GetHatWithId(hatId);

		return hatItem == null;
	}

	//! Sets the cat's new level
	/*!
	 * \param level the level to set
	 */
	public void SetLevel(int level)
	{
		this.level = level;
		// Any XP gained toward the previous level is discarded.
		levelXP = 0;
	}

	//! Sets a new treat for the cat to use
	/*!
	 * \param treat the treat item to add
	 * \param idx the index of tier of the treat
	 */
	public void SetTreat(TreatItem treat, int idx)
	{
		treatId = treat.TreatId;
		// The tier index is stored, but SetMultipliers and IsTreatComplete read only tier 0.
		treatIdx = idx;
		treatStart = DateTime.Now;
		
		// Recomputing right away lets the new treat's bonus apply at once.
		SetMultipliers();
	}

	//! Returns whether the treat is complete or not, has a side effect
	/*!
	 * \return true if the treat is complete, false otherwise
	 *
	 * if the cat is using a treat that has been completed, ClearTreat is called
	 */
	public bool IsTreatComplete()
	{
		// An unknown or empty treat id counts as complete.
		var treatItem = TreatsManager.Instance.GetTreatWithName(treatId);
		if (treatItem == null)
			return true;

		// The duration from tier 0 is compared in hours. For example, a treat started 5 hours ago
		// with a duration of 4 is complete.
		var totalTime = (DateTime.Now - treatStart.date).TotalHours;
		// Clearing happens before the return, so treatId is already null when this returns true
		// for an expired treat.
		if ((DateTime.Now - treatStart.date).TotalHours >= treatItem.Tiers[0].duration)
			ClearTreat();
		return totalTime >= treatItem.Tiers[0].duration;
	}

	//! Clear the treat that cat is using
	public void ClearTreat()
	{
		treatId = null;
		treatIdx = 0;
		treatStart.value = 0;
		// Recomputes without the treat, so an expired treat's bonus stops right away.
		SetMultipliers();
	}

	/// <summary>
	/// The size only sets the initial texture; LoadImage resizes it to match the image file. The
	/// pivot is the centre of the image.
	/// </summary>
	Sprite GetSprite(int size, string path)
	{
		if (File.Exists(path))
		{
			MKLog.Log("LOADING SPRITE FOR CAT: " + catId, "yellow");
			var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
			tex.LoadImage(File.ReadAllBytes(path));
			var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			return sprite;
		}
		
		// When the file is missing, a save of the cat image is requested and null is returned this
		// time, so callers must handle null and may get the sprite on a later call.
		MKLog.Log("NO SPRITE EXISTS FOR CAT: " + catId, "yellow");
		KittyGenerator.Instance.SaveCatImage(this);
		return null;
	}

	//! Returns the cat sprite thumbnail
	/*!
	 * \return returns sprite thumbnail
	 */
	public Sprite GetCatThumbSprite()
	{
		return GetCatSprite(true);
	}

	//! Returns the cat sprite
	/*!
	 * \param thumbnail whether to return thumbnail size or not
	 * \return returns sprite
	 */
	public Sprite GetCatSprite(bool thumbnail = false)
	{
		if (thumbnail)
			return GetSprite(128, Application.persistentDataPath + "/" + catId + "-thumb.png");
		else
		return GetSprite(1024, Application.persistentDataPath + "/" + catId + ".png");
	}

	//! Gets the cat rarity as a string
	/*!
	 * \return returns gets the translation of the cat's rarity as a string
	 */
	public string GetRarityString()
	{
		return KittyController.RarityName(rarity);
	}

	//! Structure that holds a location unlocked at a cat level
	[Serializable]
	public struct UnlockLocation
	{
		public int level;
		public string location;
	}

	//! Returns the unlock location for a cat's level if it exists
	/*!
	 * \param catLevel the level of the cat to check for unlock location
	 * \return returns the unlock location struct that the cat's level is supposed to be or null
	 */
	public UnlockLocation? GetUnlockLocationForCatLevel(int catLevel)
	{
		// The first entry whose level matches exactly is returned. The method returns null when no
		// entry matches.
		foreach (var unlockLocation in unlockLocations)
		{
			if (unlockLocation.level == catLevel)
			{
				return unlockLocation;
			}
		}

		return null;
	}

	public LocationItem GetLocation(UnlockLocation unlockLocation)
	{
		if (LocationManager.Instance == null)
			return null;
		
		return LocationManager.Instance.GetLocationWithName(unlockLocation.location);
	}

	//! Determines whether this instance can level up or not
	/*!
	 * \return true if this instance's current level has not reached the max level false otherwise
	 */
	public bool CanLevelUp()
	{
		return !CatLevelManager.Instance.HasReachedMaxLevel(level);
	}

	//! Returns determines if cat is available in store at given date
	/*!
	 * \param attribute the attribute of the cat to check
	 * \param dateTime the date to check for
	 * \return whether the cat will be available in store at given date
	 */
	public static bool IsAvailableAt(CustomKittyAttributes attribute, DateTime dateTime)
	{
		// if the attribute doesn't exist, it's not available
		if (attribute == null)
		{
			return false;
		}
		
		// if its a common cat, it's available
		if (attribute.rarity == KittyController.Rarity.Common)
		{
			// Common cats are always available and skip the store lookup.
			return true;
		}

		var kittyItem = KittyManager.Instance.GetKittyItem(attribute.catId);
		
		if (kittyItem == null)
		{
			// A non-common cat with no KittyManager entry counts as unavailable.
			return false;
		}

		return kittyItem.AvailableInStoreAt(dateTime);
	}
    
	public string catId;		//!< the id of the cat
	public bool owned;			//!< is the player owns the cat
	public bool placed;			//!< is cat currently placed in user's house

	//Ui state attributes

	public bool isNew;		//!< determines if the cat has been newly generated, stops the 'new' state of a new cat
	public bool isLocked;		//!< is the cat locked
    public bool isVisiting;		//!< is the cat visiting another user's house

    [HeaderAttribute("Details")]
	[SerializeField, TooltipAttribute("This is being used as a Unique ID for searching cats")]
	string name;	//!< the generated or user defined name of the cat

	public KittyController.Gender gender;	//!< the cat's gender
	public KittyController.Rarity rarity;	//!< the cat's rarity
	public string roomNumber;	//!<the room number the cat is placed in

	//analytics attributes
	public int playerAgeOnCreation;	//!< analytics attribute denoting the player's age on cat creation
	public int playerSessionCountOnCreation;	//!< analytics attribute denoting the player's # of sessions on cat creation

	[HeaderAttribute("Event")]
	public bool isSpecialEventCat;	//!< is the cat a special cat for daily event or weekly
	public bool isKittyAdventuresCat;	//!< is the cat a kitty adventures cat
	
	[HeaderAttribute("Levels")]
	public int level;		//!< the cat level
	public int levelXP;		//!< cat's xp on their level

	[HeaderAttribute("Cards")]
	public string cardId;		//!< the cat's currently equipped card

	[HeaderAttribute("Interactions")]
	//Interactions required info
	public string lastUsedItemId;		//!< cat's last used item's unique id
	public DateTime lastUsedDate;		//!< the date the cat last used an item
	[HeaderAttribute("Bio")]
	public string interests;			//!< the cat's interests
	public string personalities;		//!< the cat's personalities
	public string favouriteFoods;		//!< the cat's favourite foods
	public string favouriteToys;		//!< the cat's favourite toys
	
	public CatBioItem interest;		//!< the instance of the cat's interest CatBioItem
	
	public CatBioItem personality;		//!< the instance of the cat's personality CatBioItem
	
	public CatBioItem favouriteFood;		//!< the instance of the cat's favourite food CatBioItem

	[HeaderAttribute("Exploration")]
	//Exploration related data
	public bool exploring;		//!< whether the cat is currently exploring
	public string location;		//!< the location id of the place the cat is exploring at
	public JsonDateTime explorationStart;	//!< the time the cat started exploring
	public JsonDateTime explorationReturn;	//!< the time the cat is to return from its exploration
	/// <summary>
	/// Stored without the base of 1; see LuresChanceModifier.
	/// </summary>
	[SerializeField] float chanceModifier;	//!< cat's modifier to lures chance

	[HeaderAttribute("Components")]
	//Cat Customization info
	public string bodyId;		//!< the cat's body
	public string headId;		//!< the cat's head
	public string furId;		//!< the cat's fur
	
	[HeaderAttribute("Hats")]
	public string hatId;			//!< the cat's hat
	public JsonDateTime hatStart;			//!< the time the cat started wearing the hat
	public bool hatNotAllowed;		//!< is the cat not allowed to wear a hat at the moment

	[HeaderAttribute("Quest giveaway")]
	public JsonDateTime giveawayStart;	//!< the time that the cat first entered a quest giveaway with malu

	[HeaderAttribute("Colours")]
	//Color info
	public Color mainColor;			//!< the cat's main color
	public Color secondaryColor;	//!< the cat's secondary color
	public Color tertiaryColor;		//!< the cat's tertiary color
	public Color outlineColor;		//!< the cat's outline color
	public Color eyeColor;			//!< the cat's eye color

	[HeaderAttribute("Visiting")]
	public JsonDateTime visitingStart;		//!< the start time of the cat visiting

	[HeaderAttribute("Treats")]
	//Treat related information
	public string treatId;		//!< the id of the treat the cat is using
	/// <summary>
	/// The tier chosen in SetTreat; it is reset to 0 when the treat clears.
	/// </summary>
	public int treatIdx;		//!< the index of the treat
	public JsonDateTime treatStart;		//!< the time the cat started using the current treat

	[HeaderAttribute("Multipliers")]
	//Multiplier that are calculated based on the cat's equipped treat and hat
	public float xpMultiplier;		//!< the cat's xp multiplier based off of the cat's equipped treat and hat
	public float luckMultiplier;	//!< cat's luck multiplier based off cat's equipped treat and hat
	public float coinMultiplier;	//!< cat's currency coin multiplier based on cat's equipped treat and hat


	[HeaderAttribute("Unlock locations")]
	public List<UnlockLocation> unlockLocations;	//!< the cat's available unlock locations

}
