/*
 * Plain serializable structs that group game tuning values by feature, so each group can be edited
 * as one block in the Unity inspector or loaded as serialized data. Tooltip, Header and Range
 * attributes only change how fields look and what the inspector's editor allows. They do not
 * affect values set from code or data. The only logic is PlayerDataLuckySpin.GetGemCost, which
 * maps a spin count onto its GemCosts table.
 */
using System;
using UnityEngine;

[Serializable]
public struct PlayerDataCurrency
{
	/// <summary>
	/// A Tooltip shows only on the field right after it, so Gems gets no hover hint in the
	/// inspector even though the text mentions gems.
	/// </summary>
	[Tooltip("Coins and gems given by the FTU gift box")]
	public int Coins;
	public int Gems;
}

[Serializable]
public struct PlayerDataKittySpawner
{
	/// <summary>
	/// WaitTimeMin and WaitTimeMax get no hover hint, because the Tooltip attaches only to
	/// WaitTimeShort.
	/// </summary>
	[Tooltip("Wait times in minutes")]
	public float WaitTimeShort;
	public float WaitTimeMin;
	public float WaitTimeMax;
}

[Serializable]
public struct PlayerDataPassiveRewards
{
	public int MinPassiveXP;
	public int MaxPassiveXP;
	public int MinPassiveCoins;
	public int MaxPassiveCoins;
	public int MinPassiveGems;
	public int MaxPassiveGems;
	[Tooltip("Wait time in hours")]
	public float WaitTime;
}

[Serializable]
public struct PlayerDataFurniture
{
	[Tooltip("Durations in seconds")]
	public float DescriptionDuration;
	public float CooldownDuration;
	public int BaseXP;
	public int BaseCoins;
	[Tooltip("Minutes after which the XP decay starts again")]
	public int ResetXPDuration;
	[Tooltip("XP factor for each interaction in a row")]
	public float[] DecayXP;
}

[Serializable]
public struct PlayerDataKitties
{
	public float CatMenuPopupHeight;
	public float TreatsButtonHeight;
	public float CoinsAndXPPopupHeight;
	public float VisitingCatsAlertHeight;
}

[Serializable]
public struct PlayerDataMap
{
	public float MinZoomScale;
	public float MaxZoomScale;
}

[Serializable]
public struct PlayerDataYardRewards
{
	public int TotalYardRewards;
	/// <summary>
	/// Range turns the field into a 0–100 slider in the inspector, but values written by code or
	/// deserialized data are not clamped.
	/// </summary>
	[Range(0, 100)]
	public int ShowRewardChance;
	public float YardHardwareChance;
	public float YardCoinChance;
	public int YardCoinMinRange;
	public int YardCoinMaxRange;
	public int YardGemMinRange;
	public int YardGemMaxRange;
	[Tooltip("Cooldown in hours")]
	public float YardRewardCooldown;
}

[Serializable]
public struct PlayerDataShop { }

[Serializable]
public struct PlayerDataHardware
{
	[Tooltip("Gems per missing hardware item")]
	public int GemsCost;
}

[Serializable]
public struct PlayerDataQuests
{
	[Tooltip("Giveaway quest duration in hours")]
	public float GiveawayQuestDuration;
}

[Serializable]
public struct PlayerDataLuckySpin
{
	public int MaxSpinCount;
	[Range(0, 100)]
	public int ChanceSpecial;
	public float PanelDelay;
	[Tooltip("Gem cost of each spin of the day; the last one also holds for later spins")]
	public int[] GemCosts;

	/// <summary>
	/// Example with GemCosts {0, 5, 10}: spinCount 1 gives 5, spinCount 7 is clamped to index 2 and
	/// gives 10, and spinCount -1 is clamped to index 0 and gives 0.
	/// </summary>
	public int GetGemCost(int spinCount)
	{
		// A null or empty table returns 0 instead of indexing. Without this check,
		// Clamp(spinCount, 0, -1) would produce an index that is out of range.
		if (GemCosts == null || GemCosts.Length == 0)
		{
			return 0;
		}
		// Clamping keeps any spin count inside the table, so spins past its end reuse the last
		// cost.
		return GemCosts[Mathf.Clamp(spinCount, 0, GemCosts.Length - 1)];
	}
}

[Serializable]
public struct PlayerDataChooseCats
{
	public KittyItem FirstAdoptedKitty;
	public KittyItem[] Kitties;
}

[Serializable]
public struct PlayerDataIAP
{
	/// <summary>
	/// Each Header draws a section label above the field that follows it, dividing this struct into
	/// coin packs, gem packs and offers.
	/// </summary>
	[Header("Coin packs")]
	public int PileOfCoins;
	public int StackOfCoins;
	public int BagOfCoins;
	public int BasketOfCoins;
	public int BoxOfCoins;
	public int TrunkOfCoins;
	[Header("Gem packs")]
	public int PileOfGems;
	public int StackOfGems;
	public int BagOfGems;
	public int BasketOfGems;
	public int BoxOfGems;
	public int TrunkOfGems;
	[Header("Offers")]
	public int XPDoublerLevelUnlock;
	public int XPDoublerPopupOfferLevel;
	public int SpecialKolaOfferMinLevel;
	public int SpecialKolaOfferMaxLevel;
	public int SpecialEventMinLevel;
	[Tooltip("Offer durations in hours")]
	public float SpecialTippleOfferDuration;
	public float SpecialKolaOfferDuration;
}

[Serializable]
public struct PlayerDataNameManager
{
	public int CharacterLimit;
	[Range(0, 100)]
	public int MiddleNameChance;
}

[Serializable]
public struct PlayerDataAdditionalCats
{
	public int FirstCatCost;
	public int SecondCatCost;
	public int ThirdCatCost;
}

[Serializable]
public struct PlayerDataAds
{
	public int TreatRewardAmount;
	/// <summary>
	/// SlidingDrawerAdWatchCooldown gets no hover hint, because the Tooltip attaches only to
	/// TreatPanelAdWatchCooldown.
	/// </summary>
	[Tooltip("Ad watch cooldowns in hours")]
	public int TreatPanelAdWatchCooldown;
	public int SlidingDrawerAdWatchCooldown;
	/// <summary>
	/// CoinsChance is limited to 0–100 only in the inspector's slider.
	/// </summary>
	[Range(0, 100)]
	public int CoinsChance;
	public int CoinsReward;
	public int GemsReward;
}

[Serializable]
public struct PlayerKittyChests
{
	[Tooltip("Cooldown in hours")]
	public float CooldownDuration;
}

[Serializable]
public struct PlayerDataMysteryIsland { }

[Serializable]
public struct PlayerDataFTU
{
	public int LevelToShowMysteryIslandStoryMoment;
}

[Serializable]
public struct PlayerDataInventory
{
	public int BasePhotoCount;
}

[Serializable]
public struct PlayerDataCandy
{
	public int IntroductionAmount;
	public int CoinConversionRate;
}

[Serializable]
public struct PlayerDataRibbon
{
	public int IntroductionAmount;
}

[Serializable]
public struct PlayerDataKittyAdventures
{
	public int kittyAdventuresIntroductionLevel;
}

[Serializable]
public struct PlayerDataLeaderboardRanges
{
	public MinMaxPair<int> PromotionRange;
	public MinMaxPair<int> DemotionRange;
}

[Serializable]
public struct KittyAdventuresRewardRateMinMax
{
	public RewardRateMinMax ChallengeItems;
	public float RibbonChance;
}

[Serializable]
public struct PlayerDataFacebook { }

[Serializable]
public struct MkServerDetails
{
	public string defaultMinoLioUserName;
}
