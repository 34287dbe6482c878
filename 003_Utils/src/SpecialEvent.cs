/*
 * Asset that defines one special event: theme, identifier, category, dates, unlock level, story
 * trigger, special offer and reward givers. The date getters prefer dates pushed from the server
 * config. When none has arrived yet, they ask SpecialEventManager to fetch them and fall back to
 * the dates stored as strings on the asset. The reward list is built from the givers on enable and
 * on inspector validation. Activity, completion and time-remaining queries are delegated to
 * SpecialEventManager static helpers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TorvaRa.Networking;

[CreateAssetMenu(fileName = "New Special Event Category.asset", menuName = "KittyKeeper/SpecialEvents/SpecialEvent")]
public class SpecialEvent : ScriptableObject
{
    [SerializeField] private string themeName;
    [SerializeField] private string identifier;
    [SerializeField] private SpecialEventManager.EventCategory eventCategory;

    private bool EditorDateTesting { 
        get {
            return false;
        }
    }

    [SerializeField, Header("Dates")] private bool editorDateTesting = false;
    public bool EditorDate { get {
        return editorDateTesting;
    } set {
        editorDateTesting = value;
    } }

    /// <summary>
    /// The defaults capture the current time as a string when the asset is created. The getters
    /// read them back with Convert.ToDateTime, which parses using the current culture.
    /// </summary>
    [SerializeField] private string startDate = DateTime.Now.ToString();
    [SerializeField] private string endDate = DateTime.Now.ToString();
    private DateTime? serverStartDate;
    private DateTime? serverEndDate;

    public DateTime StartDate { 
        get {
            // The server branch is skipped only when EditorDateTesting is true and the game is
            // running in the editor. If the server value is still null after the request, for
            // instance because the reply has not arrived, the serialized string is used. Later
            // reads return the server date once UpdateWithServerDates has run.
            if(!EditorDateTesting || !Application.isEditor)
            {
                if(serverStartDate == null)
                    RequestServerDates();

                if(serverStartDate != null)
                    return (DateTime)serverStartDate;
            }

            return Convert.ToDateTime(startDate); 
        }
    }

    public DateTime EndDate { 
        get {
            if(!EditorDateTesting || !Application.isEditor)
            {
                if(serverEndDate == null)
                    RequestServerDates();

                if(serverEndDate != null)
                    return (DateTime)serverEndDate;
            }

            return Convert.ToDateTime(endDate); 
        }
    }

    [SerializeField, Header("Minimum level unlock")] private int minimumLevel;
    [SerializeField, Header("Story moment trigger")] private StoryMomentManager.AnytimeMomentTriggers anyTimeMomentTrigger;

    [SerializeField, Header("Special Offer")] private KittyItem specialOfferPackageCat;
    [SerializeField, Header("IAP Item")] private IAPItem specialOfferIAP;

    [SerializeField, Header("Rewards")] private List<SpecialEventRewardGiver> specialRewardGivers;
    private List<IReward<PlayerReward>> playerRewards;

    [SerializeField] private List<SpecialEventRewardGiver> forcedRewardsGivers;

    public string ThemeName{
        get{
            return themeName;
        }
    }

    public string Identifier{
        get{
            return identifier;
        }
    }

    public string Title{
        get{
            // The translation key is built with the asset's name, not with themeName or
            // identifier.
            return Translation.Get("SpecialEvents/{0}/Title", name);
        }
    }

    public SpecialEventManager.EventCategory EventCategory{
        get{
            return eventCategory;
        }
    }

    public int MinimumLevel{
        get{ 
            return minimumLevel;
        }
    }

    public StoryMomentManager.AnytimeMomentTriggers AnyTimeMomentTrigger{
        get{
            return anyTimeMomentTrigger;
        }
    }

    public KittyItem SpecialOfferPackageCat{
        get{
            return specialOfferPackageCat;
        }
    }

    public IAPItem SpecialOfferIAP{
        get{
            return specialOfferIAP;
        }
    }

    public List<SpecialEventRewardGiver> SpecialRewardGivers{
        get{
            return specialRewardGivers;
        }
    }

    public List<IReward<PlayerReward>> PlayerRewards{
        get{
            // The list is rebuilt from the givers only while it is null; OnEnable and OnValidate
            // normally fill it first.
            if(playerRewards == null) PopulatePlayerRewards();

            return playerRewards;
        }
    }

    private List<SpecialEventRewardGiver> ForcedRewardsGivers{
        get{
            if(forcedRewardsGivers == null) forcedRewardsGivers = new List<SpecialEventRewardGiver>();
            
            return forcedRewardsGivers;
        }
    }

    public List<IReward<PlayerReward>> GetForcedRewards(LocationItem location = null, bool onlyUnknowned = false)
    {
        var forcedRewards = new List<IReward<PlayerReward>>();

        // With no forced givers this returns a fresh empty list, never null.
        if(ForcedRewardsGivers.Count < 1) return forcedRewards;

        var forcedRewardsGivers = ForcedRewardsGivers;
        
        // With a location, only exploration givers for that location contribute; without one,
        // every forced giver does.
        if(location != null)
        {
            forcedRewards = SpecialEventManager.GetRewardsForGiver(forcedRewardsGivers, SpecialEventManager.RewardGiverType.Exploration, location);
        }
        else
        {
            forcedRewards = SpecialEventManager.GetPlayerRewardsFromRewardGivers(forcedRewardsGivers);
        }

        // Each reward is cast to SpecialEventReward before the ownership check, and rewards whose
        // item is already owned are dropped.
        if(onlyUnknowned) forcedRewards = forcedRewards.Where(x => !RewardItemIsOwned(x as SpecialEventReward)).ToList<IReward<PlayerReward>>();

        return forcedRewards;
    }

    /// <summary>
    /// Only Cat, Furniture and Hat rewards have an ownership check. Every other type logs and
    /// counts as not owned, so GetForcedRewards keeps it when filtering.
    /// </summary>
    public static bool RewardItemIsOwned(SpecialEventReward rewardItem)
    {
        switch(rewardItem.Type)
        {
            case PlayerReward.Reward.Cat:

            return KittyItem.IsOwned(rewardItem.RewardItem as KittyItem);

            case PlayerReward.Reward.Furniture:

            return ShopFurnitureItem.IsOwned(rewardItem.RewardItem as ShopItem);

            case PlayerReward.Reward.Hat:

            return ShopHatItem.IsHatOwned(rewardItem.RewardItem as ShopHatItem);
            
            default:

            Debug.Log("Not Yet Implemented");

            return false;
        }
    }

    ///<summary>Is the event active now?</summary>
    public bool IsActive()
    {
        return SpecialEventManager.EventIsActive(this);
    }
    
    /// <summary>Is the event active at the DateTime passed?</summary>
    public bool IsActiveAt(DateTime dateTime)
    {
        return SpecialEventManager.EventIsActive(this, dateTime);
    }

    public TimeSpan TimeRemaining()
    {
        return SpecialEventManager.SpecialEventTimeRemaining(this);
    }

    public TimeSpan TimeRemainingAt(DateTime dateTime)
    {
        return SpecialEventManager.SpecialEventTimeRemaining(this, dateTime);
    }

    private void OnEnable()
    {
        // Rewards are gathered before each giver configures its own reward.
        PopulatePlayerRewards();

        ConfigureGiversRewards();
    }

    private void ConfigureGiversRewards()
    {
        for(int i = 0; i < specialRewardGivers.Count; i++)
        {
            var giver = specialRewardGivers[i];

            giver.ConfigureReward();
        }
    }

    private void PopulatePlayerRewards()
    {
        playerRewards = SpecialEventManager.GetPlayerRewardsFromRewardGivers(specialRewardGivers);
    }

    private void OnValidate()
    {
        // Rebuilds the cached list after inspector edits, so PlayerRewards matches the current
        // givers.
        PopulatePlayerRewards();
    }

    public SpecialEventRewardGiver GetRewardGiver(SpecialEventReward specialEventReward)
    {
        // Returns only the first giver holding this reward, or null. GetRewardGivers returns all
        // of them, for a reward shared by several givers.
        return specialRewardGivers.FirstOrDefault(x => x.SpecialEventReward == specialEventReward);
    }

    public List<SpecialEventRewardGiver> GetRewardGivers(SpecialEventReward specialEventReward)
    {
        return specialRewardGivers.Where(x => x.SpecialEventReward == specialEventReward).ToList<SpecialEventRewardGiver>();
    }

    public List<IReward<PlayerReward>> GetRewardsOfType(PlayerReward.Reward type)
    {
        // A call that passes only a type binds to this overload, because C# prefers a candidate
        // that needs no omitted optional arguments. It filters the cached playerRewards, while the
        // overload below works from the givers.
        return SpecialEventManager.GetRewardsOfType(playerRewards, type);
    }

    public List<IReward<PlayerReward>> GetRewardsOfType(PlayerReward.Reward type, SpecialEventManager.RewardGiverType giverType = SpecialEventManager.RewardGiverType.None, ScriptableObject rewardGiver = null)
    {
        return SpecialEventManager.GetRewardsOfType(specialRewardGivers, type, giverType, rewardGiver);
    }

    public List<IReward<PlayerReward>> GetRewardsForGiver(SpecialEventManager.RewardGiverType giverType = SpecialEventManager.RewardGiverType.None, ScriptableObject rewardGiver = null)
    {
        return SpecialEventManager.GetRewardsForGiver(specialRewardGivers, giverType, rewardGiver);
    }

    public bool HasRewardGiver(SpecialEventRewardGiver specialEventRewardGiver)
    {
        foreach(var giver in specialRewardGivers)
        {
            // Compares with ==, which for these UnityEngine.Object assets is a match on the same
            // asset instance.
            if(giver == specialEventRewardGiver)
                return true;
        }

        return false;
    }

    public bool HasReward(SpecialEventReward specialEventReward)
    {
        return GetRewardGiver(specialEventReward) != null;
    }

    public bool IsComplete()
    {
        return SpecialEventManager.IsSpecialEventComplete(this);
    }

    public void Complete()
    {
        SpecialEventManager.CompleteSpecialEvent(this);
    }

    public bool IsStarted()
    {
        return SpecialEventManager.IsSpecialEventStarted(this);
    }

    private void RequestServerDates()
    {
        // Only asks the manager to fetch the dates and does not wait. The result arrives through
        // UpdateWithServerDates.
        BetterSingleton<SpecialEventManager>.Instance.RequestServerDates();
    }

    public void UpdateWithServerDates(MKConfig.ConfigData configData)
    {
        // The config keys use the asset name, so an asset named "Halloween" reads
        // "Halloween_EventStartDate" and "Halloween_EventEndDate". A missing key falls back to the
        // parsed serialized date, so after this call the server fields are set.
        serverStartDate = configData.TryGetValue<DateTime>(string.Format("{0}_EventStartDate", name), Convert.ToDateTime(startDate));
        serverEndDate = configData.TryGetValue<DateTime>(string.Format("{0}_EventEndDate", name), Convert.ToDateTime(endDate));
    }
}
