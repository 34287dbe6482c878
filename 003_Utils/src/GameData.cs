using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gift box bar's saved state: the gift being filled and the bars filled towards it.
/// </summary>
[Serializable]
public struct GiftBoxData
{
	public GiftBoxProgressBar.Gift gift;
	public int progress;
}

/// <summary>
/// The saved record of the current Kitty Adventures event; dates are kept as strings.
/// </summary>
[Serializable]
public struct AdventureEventData
{
	public string eventId;
	public int minoLioEventInstanceId;
	public string startDate;
	public string endDate;
	public string challengeItem;
	public bool rewardClaimed;
	public bool eventEntered;
	public bool firstScoreSubmitted;
	public bool eventIntroduced;
}

/// <summary>
/// A reward tier reached by every leaderboard rank up to and including rank.
/// </summary>
[Serializable]
public struct RewardTierRange
{
	public KittyAdventuresManager.RewardGoal tier;
	public int rank;
	public List<KittyAdventuresGiftBox> giftBox;
}

[Serializable]
public struct CatLevel
{
	public int level;
	[Tooltip("Fraction added to XP and coins, e.g. 0.2 for 20%")]
	public float xpAndCoinBonus;
	public UnlockLevel unlockLevels;
}

/// <summary>
/// One item unlocked at a cat level; a set kitty limits it to that cat.
/// </summary>
[Serializable]
public struct UnlockTier
{
	public ScriptableObject unlockItem;
	public KittyItem kitty;
}

[Serializable]
public class Traits
{
	public KittyCardManager.KittyCardType type;
	public List<string> traits;
}

[Serializable]
public struct TutorialFurnitureItem
{
	public FurnitureItem furnitureItem;
	public Transform dragToPosition;
}

/// <summary>
/// A local notification scheduled DaysTrigger days from today.
/// </summary>
[Serializable]
public class Notification
{
	public int DaysTrigger;
	public string Text;
	public NotificationID ID;
}

public enum NotificationID
{
	KittyVisiting,
	KittyAdventureChallenge1_Starting,
	KittyAdventureChallenge1_Ending,
	KittyAdventureChallenge1_Ended,
	KittyAdventureChallenge2_Starting,
	KittyAdventureChallenge2_Ending,
	KittyAdventureChallenge2_Ended,
	KittyAdventureChallenge3_Starting,
	KittyAdventureChallenge3_Ending,
	KittyAdventureChallenge3_Ended
}

/// <summary>
/// The eight sticker tabs in tab order, then Any, which a photo quest uses to accept every type.
/// </summary>
public enum StickerType
{
	Hearts,
	Stars,
	Paws,
	Food,
	Toys,
	Hats,
	Words,
	Frames,
	Any
}
