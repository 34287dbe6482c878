/*
 * Serializable tuning structs whose fields are edited in the Unity inspector and grouped there by
 * Header and Tooltip attributes. They cover house cat-adding costs and lure coin costs split into
 * player-level bands, a story cooldown, and small, medium and large reward drop-rate ranges. The
 * two level lookups map a level to its band in the same way. They test thresholds from the highest
 * band down and return the first band that matches.
 */
using System;
using UnityEngine;

[Serializable]
public struct PlayerDataHouse
{
	[Header("Adding cats")]
	public int CostOfAddingCatsLevels1To11;
	public int CostOfAddingCatsLevels12To21;
	public int CostOfAddingCatsLevels22To31;
	public int CostOfAddingCatsLevels32To41;
	public int CostOfAddingCatsLevels42To51;
	public int CostOfAddingCatsLevels52To61;
	public int CostOfAddingCatsLevels62To71;
	public int CostOfAddingCatsLevels72To80;
	[Header("Increase total cats per room")]
	public int AdditionalCatsAllowedPerRoom; // How many additional cats we get when we add cat
	[Header("Visiting cats")]
	[Tooltip("Visiting cat duration in minutes")]
	public int VisitingCatDuration;
	
	/// <summary>
	/// The first threshold passed wins. Level 12 passes "&gt; 11" and gets the 12–21 cost, while
	/// level 11 falls through to the 1–11 cost. Levels above 80 still return the 72–80 cost, and
	/// zero or negative levels return the 1–11 cost.
	/// </summary>
	public int GetCostOfAddingCatsForLevel(int level)
	{
		if(level > 71)
		{
			return CostOfAddingCatsLevels72To80;
		}
		else if(level > 61)
		{
			return CostOfAddingCatsLevels62To71;
		}
		else if(level > 51)
		{
			return CostOfAddingCatsLevels52To61;
		}
		else if(level > 41)
		{
			return CostOfAddingCatsLevels42To51;
		}
		else if(level > 31)
		{
			return CostOfAddingCatsLevels32To41;
		}
		else if(level > 21)
		{
			return CostOfAddingCatsLevels22To31;
		}
		else if(level > 11)
		{
			return CostOfAddingCatsLevels12To21;
		}
		return CostOfAddingCatsLevels1To11;
	}
}

[Serializable]
public struct PlayerDataLures
{
	public int BaseCost;
	public int MaxLimit;
	
	[Header("Base coin costs")]
	public int BaseCoinsLevels1To11;
	public int BaseCoinsLevels12To21;
	public int BaseCoinsLevels22To31;
	public int BaseCoinsLevels32To41;
	public int BaseCoinsLevels42To51;
	public int BaseCoinsLevels52To61;
	public int BaseCoinsLevels62To71;
	public int BaseCoinsLevels72To80;
	
	[Header("Minimum Lures For Special Reward")]
	public int MinimumLureCountForSpecialReward;
	public int MinimumLureCountForCandyReward;
	
	[Header("Base exploration cost")]
	public bool EnableBaseExplorationCost;
	
	/// <summary>
	/// Uses the same descending bands as the house cost lookup. Level 72 returns
	/// BaseCoinsLevels72To80, level 42 returns BaseCoinsLevels42To51, and anything at or below 11
	/// returns BaseCoinsLevels1To11.
	/// </summary>
	public int GetBaseCoinCostForLevel(int level)
	{
		if(level > 71)
		{
			return BaseCoinsLevels72To80;
		}
		else if(level > 61)
		{
			return BaseCoinsLevels62To71;
		}
		else if(level > 51)
		{
			return BaseCoinsLevels52To61;
		}
		else if(level > 41)
		{
			return BaseCoinsLevels42To51;
		}
		else if(level > 31)
		{
			return BaseCoinsLevels32To41;
		}
		else if(level > 21)
		{
			return BaseCoinsLevels22To31;
		}
		else  if(level > 11)
		{
			return BaseCoinsLevels12To21;
		}
		return BaseCoinsLevels1To11;
	}
}

[Serializable]
public struct PlayerDatStories
{
	/// <summary>
	/// The private serialized field keeps the value editable in the inspector, while code can only
	/// read it through StoryCooldownMinutes.
	/// </summary>
	[SerializeField, Tooltip("Cooldown time in minutes after a story chain is complete before the next chain can be triggered.")]
	private float storyCooldownMinutes;
	public float StoryCooldownMinutes => storyCooldownMinutes;
}

[Serializable]
public struct RewardRateMinMax
{
	public int MinSmallDropRate;
	public int MaxSmallDropRate;

	public int MinMediumDropRate;
	public int MaxMediumDropRate;

	public int MinLargeDropRate;
	public int MaxLargeDropRate;

	/// <summary>
	/// Each access builds a new pair from the two fields. Nothing checks that the minimum is not
	/// above the maximum.
	/// </summary>
	public MinMaxPair<int> SmallRewardRateRange => new(MinSmallDropRate, MaxSmallDropRate);
	public MinMaxPair<int> MediumRewardRateRange => new(MinMediumDropRate, MaxMediumDropRate);
	public MinMaxPair<int> LargeRewardRateRange => new(MinLargeDropRate, MaxLargeDropRate);
}
