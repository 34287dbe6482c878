/*
 * Tracks a persisted row of chest slots (type plus found state), the index of the next slot to
 * fill, and a cooldown date before chests can be gathered. FoundChests loads lazily from prefs and
 * falls back to a default row. UpdateChest fills the next slot and advances the index, while
 * ResetChests reopens the slots, re-locks two islands from the bonus-slot purchases and restarts
 * the cooldown. Start creates gatherDate, which LoadKittyChests and ResetChests write, so those
 * paths need Start to have run first. The class also draws random cards for a chest and maps chest
 * types and states to sprites.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using TorvaRa;
using DG.Tweening;
using EZCameraShake;

public class KittyChestsManager : Singleton<KittyChestsManager>
{
	/// <summary>
	/// Five slots: indices 0 to 2 are searchable, and 3 and 4 start locked until a bonus slot is
	/// bought. When no save exists, LoadKittyChests assigns this same list instance, so later slot
	/// writes change it too. Its Count of 5 is also the bound UpdateChest checks the index against.
	/// </summary>
	public readonly List<KittyChestItem> DefaultChestFoundStates = new List<KittyChestItem>
	{
		new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locate },
		new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locate },
		new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locate },
        new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locked },
		new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locked }
	};

	public enum ChestFoundStates{ Locate, Found, Locked };

	[System.Serializable]
	public struct KittyChestItem
	{
		public KittyChestType chestType;
		public ChestFoundStates foundState;
	}

	/// <summary>
	/// Sizes map to 3, 4 and 5 cards in AmountOfCardsForChestType.
	/// </summary>
	public enum KittyChestType { Small, Medium, Large };
		
	#region KittyChestPlaytime
	const string prefsKey = "KittyChestsManager_GatherDate";
	ObservablePrefDateTime gatherDate;

	public ObservablePrefDateTime GatherDate
	{
		get { return gatherDate; }
	}

	const string indexPrefsKey = "KittyChestsManager_FoundIndex";
	/// <summary>
	/// Index of the slot UpdateChest writes next, from 0 to 5. The property creates it on first use
	/// so it works even before Start.
	/// </summary>
	public ObservablePrefInt foundIndex;

	public ObservablePrefInt FoundIndex
	{
		get
		{
			if (foundIndex == null)
			{
				foundIndex = new ObservablePrefInt(indexPrefsKey, 0);
			}

			return foundIndex;
		}
	}

	const string foundChestsPrefsKey = "KittyChestsManager_FoundChests";
	List<KittyChestItem> foundChests;

	public List<KittyChestItem> FoundChests
	{
		get
		{
			// Reloads from prefs whenever the cached list is null or empty.
			if (foundChests == null || foundChests.Count < 1)
			{
				LoadKittyChests();
			}
	
			return foundChests;
		}
			
		private set { foundChests = value; }
	}
		
	void Start()
	{
		// Besides the key, the date object is given now plus the cooldown duration in hours. The
		// locked-chest count is given 2, matching the two locked default slots.
		gatherDate = new ObservablePrefDateTime(prefsKey, DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration));
		LockedChestsCount = new ObservablePrefInt(lockedChestsCountPrefKey, 2);
        LoadKittyChests();
	}

	public ObservablePrefInt LockedChestsCount { get; set; }

	const string lockedChestsCountPrefKey = "KittyChestsManager_LockedChestsCount";

	public bool CanGatherChests()
	{		
		// True once the cooldown end is now or past. For example, a date ten seconds ago gives -10
		// seconds, so the result is true.
		return (gatherDate - DateTime.Now).TotalSeconds <= 0;
	}
		
	public string GatherDateTimeFormat()
	{
		return Utils.Date.TimeFormat(gatherDate - DateTime.Now);
	}
	#endregion

	public bool CanFindChestCells()
	{
		// Chest cells can only be found after the mystery island story moment.
		if (!StoryMomentManager.Instance.HasCompletedMysteryIsland)
		{
			return false;
		}

		int lockedChests = 0;
		int foundChests = 0;

		foreach (KittyChestItem kci in FoundChests)
		{
			if (kci.foundState == ChestFoundStates.Locked)
			{
				lockedChests++;
			}

			if (kci.foundState == ChestFoundStates.Found)
			{
				foundChests++;
			}
		}

		// Every unlocked slot is already found, so there is nothing left to search for.
		if (foundChests == FoundChests.Count - lockedChests)
		{
			return false;
		}

		int mapCells = 0;

		foreach (LocationItem location in LocationManager.Instance.IslandLocations)
		{
			MapLocation mapLocation = MapManager.Instance.GetMapLocationFromLocationItem(location);

			// A location counts as a cell only when its map location has exactly one kitty.
			if (mapLocation != null && mapLocation.KittiesAtLocation != null && mapLocation.KittiesAtLocation.Count == 1)
			{
				mapCells++;
			}
		}

		// Example: 5 slots with 2 locked and 1 found leave 2 to search. If exactly 2 cells
		// qualify, the result is false, and any other count gives true.
		if (mapCells == FoundChests.Count - lockedChests - foundChests)
		{
			return false;
		}

		return true;
	}

	int GetActiveChestCount()
	{
		// Three base slots plus one for each purchased bonus slot.
		int chestCount = 3;

		if (HasPurchasedBonusChestSlot1)
		{
			chestCount++;
		}

		if (HasPurchasedBonusChestSlot2)
		{
			chestCount++;
		}

		return chestCount;
	}

	public bool HasPurchasedBonusChestSlot1
	{
		get { return MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.chestSlot1.friendlyID); }
	}

	public bool HasPurchasedBonusChestSlot2
	{
		get { return MKIAPManager.HasPurchasedItem(PurchaseManager.Instance.chestSlot2.friendlyID); }
	}
		
	public void LoadKittyChests()
	{
		foundChests = new List<KittyChestItem>();

		// With a save, the slots come from the stored JSON. Without one, the default row is used,
		// the index goes back to 0 and a fresh cooldown starts.
		if (MKPlayerPrefs.HasKey(foundChestsPrefsKey))
		{
			string json = MKPlayerPrefs.GetString(foundChestsPrefsKey, string.Empty);
			foundChests = JsonHelper.FromJson<KittyChestItem>(json).ToList();

			if (foundChests == null)
			{
				foundChests = new List<KittyChestItem>();
				ResetChests();
				FoundIndex.Value = 0;
				gatherDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration);
			}
		}
		else
		{
			foundChests = DefaultChestFoundStates;
			FoundIndex.Value = 0;
			gatherDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration);
		}
	}

	/// <summary>
	/// Writes slots by position, so it expects the list to already hold all five slots. Bonus slots
	/// 3 and 4 are reopened only if purchased and otherwise keep their current state.
	/// </summary>
	public void ResetChests()
	{
		if (foundChests == null)
		{
			foundChests = new List<KittyChestItem>();
		}

		foundChests[0] = new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locate };
		foundChests[1] = new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locate };
		foundChests[2] = new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locate };

		if (HasPurchasedBonusChestSlot1)
		{
			foundChests[3] = new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locate };
		}

		if (HasPurchasedBonusChestSlot2)
		{
			foundChests[4] = new KittyChestItem { chestType = KittyChestType.Small, foundState = ChestFoundStates.Locate };
		}

		SaveKittyChests();

		// Clears the locked locations, locks each bonus island unless its slot was bought, then
		// saves the location locks.
		LocationManager.Instance.LockedLocations.Clear();
        LocationManager.Instance.SetIslandLockState("Treasure Trail", !HasPurchasedBonusChestSlot1);
        LocationManager.Instance.SetIslandLockState("Mount Meow", !HasPurchasedBonusChestSlot2);
        LocationManager.Instance.SaveLockedLocations();

        FoundIndex.Value = 0;
		gatherDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration);
	}

	public void SaveKittyChests()
	{
		string json = JsonHelper.ToJson(FoundChests.ToArray());
		MKPlayerPrefs.SetString(foundChestsPrefsKey, json);
		MKPlayerPrefs.Save();
	}
		
	public void UpdateChest(KittyChestItem kittyChestItem)
	{
		// Stops once all five slots have been passed, or when the current slot is locked. A locked
		// slot is not skipped, so the index stays on it.
		if (FoundIndex.Value >= DefaultChestFoundStates.Count)
		{
			return;
		}

		if (FoundChests[FoundIndex.Value].foundState == ChestFoundStates.Locked)
		{
			return;
		}

		FoundChests[(int)FoundIndex] = kittyChestItem;

		// Only the first fill restarts the cooldown, and only when no cooldown date has been
		// stored yet.
		if ((int)FoundIndex == 0 && !MKPlayerPrefs.HasKey(prefsKey))
		{
			gatherDate.Value = DateTime.Now.AddHours(PlayerDataManager.Instance.KittyChests.CooldownDuration);
		}

		// Example: at index 2, a searchable slot 2 is written and the index becomes 3. If slot 3
		// is still locked, later calls return early.
		FoundIndex.Value++;

		SaveKittyChests();
	}

	public void UnlockChest(int index)
	{
		// Only locked slots can be bought.
		if (FoundChests[index].foundState != ChestFoundStates.Locked)
		{
			return;
		}
		
		// Slot 4 needs the first bonus slot bought first. Otherwise a translated dialogue is shown
		// and no purchase starts.
		if (index == 4 && !HasPurchasedBonusChestSlot1)
		{
			DialoguePanel dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
			dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude,
				new DialogueComponent
				{
					expression = DialoguePanel.Expressions.Neutral,
					text = Translation.Get("IAP/KittyChestsManager/PurchasePreviousSlotFirst")
				},
				null);
			
			return;
		}
		
		PurchaseChestSlot(index);
	}
	
	void PlayCoinSound(string item)
	{
		// The purchase callback's string argument is not used. It only plays the coin sound.
		MKAudioManager.Play("buy with coin", Utils.SoundLibraries.Sounds);
	}

	public void PurchaseChestSlot(int index)
	{
		// Index 3 buys the first bonus slot and index 4 the second. Any other index does nothing.
		switch (index)
		{
		case 3:
			MKIAPManager.PurchaseItem(PurchaseManager.Instance.chestSlot1.friendlyID, PlayCoinSound);
			break;
		case 4:
			MKIAPManager.PurchaseItem(PurchaseManager.Instance.chestSlot2.friendlyID, PlayCoinSound);
			break;
		}
	}

	public int AmountOfCardsForChestType(KittyChestType chestType)
	{
		switch (chestType)
		{
		case KittyChestType.Small:
			return 3;
		case KittyChestType.Medium:
			return 4;
		case KittyChestType.Large:
			return 5;
		}

		// Any other value gives no cards.
		return 0;
	}

	public List<KittyCard> GetCardsThatMatchJude(KittyChestType chestType)
	{
		List<KittyCard> matches = Singleton<KittyCardManager>.Instance.GetCardsThatMatch(PlayerKitties.Instance.Jude);

		// With no matching cards, an empty list is returned rather than drawing from nothing.
		if (matches.Count == 0)
		{
			return new List<KittyCard>();
		}

		List<KittyCard> cards = new List<KittyCard>();

		// Draws with replacement, so the same card can appear more than once.
		for (int i = 0; i < AmountOfCardsForChestType(chestType); i++)
		{
			KittyCard card = matches.RandomItem();
			cards.Add(card);
		}

		return cards;
	}
	
	public List<KittyCard> GetCardsForGivenChestType(KittyChestType chestType)
	{
		List<KittyCard> cards = new List<KittyCard>();
		int amount = AmountOfCardsForChestType(chestType);
			
		for (int i = 0; i < amount; i++)
		{
			KittyCard card;
		
			int matches;
			int tries = 0;
			// Redraws up to ten times looking for a card that at least one owned cat satisfies.
			do
			{
				card = Singleton<KittyCardManager>.Instance.KittyCards.RandomItem();
				matches = NumberOfCatsMatchingCardConditions(card);
				tries++;
				
			} while (matches == 0 && tries < 10);

			// When the tenth draw is reached, the card is replaced by a random pick with no match
			// check.
			if (tries == 10)
			{
				card = Singleton<KittyCardManager>.Instance.KittyCards.RandomItem();
			}
			cards.Add(card);
		}
		
		return cards;
	}
		
	public int NumberOfCatsMatchingCardConditions(KittyCard card)
	{
		// Counts the cats in the player's collection that pass the card's filter.
		return Singleton<KittyCardManager>.Instance.FilteredList(card, PlayerKitties.Instance.CatCollection).Count;
	}

	public Sprite GetSpriteForChestType(KittyChestType kittyChestType, string prefix = "KittyChests/Chest_")
	{
		switch (kittyChestType)
		{
		case KittyChestType.Small:
			return SpriteManager.GetResourceSprite(prefix + "Small");
		case KittyChestType.Medium:
			return SpriteManager.GetResourceSprite(prefix + "Medium");
		case KittyChestType.Large:
			// Large uses the "Big" sprite name. Any unlisted value falls back to Small.
			return SpriteManager.GetResourceSprite(prefix + "Big");
		}

		return SpriteManager.GetResourceSprite(prefix + "Small");
	}

	public Sprite GetOpenSpriteForChestType(KittyChestType kittyChestType, string prefix = "KittyChests/Chest_")
	{
		switch (kittyChestType)
		{
		case KittyChestType.Small:
			return SpriteManager.GetResourceSprite(prefix + "Small_Box");
		case KittyChestType.Medium:
			return SpriteManager.GetResourceSprite(prefix + "Medium_Box");
		case KittyChestType.Large:
			// The open sprites add a "_Box" suffix to the same size names.
			return SpriteManager.GetResourceSprite(prefix + "Big_Box");
		}

		return SpriteManager.GetResourceSprite(prefix + "Small_Box");
	}

	public Sprite GetStateIcon(ChestFoundStates chestFoundStates, string prefix = "ChestCell/Icon_")
	{		
		switch (chestFoundStates)
		{
		case ChestFoundStates.Locate:
			return SpriteManager.GetResourceSprite(prefix + "Search");
		case ChestFoundStates.Found:
			return SpriteManager.GetResourceSprite(prefix + "Tick");
		case ChestFoundStates.Locked:
			return SpriteManager.GetResourceSprite(prefix + "Lock");
		}

		// An unlisted state gives no icon.
		return null;
	}
}
