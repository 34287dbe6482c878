using TorvaRa.Networking.Leaderboard;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

/// <summary>
/// Handles all of the information for a single event instance for the player.
/// </summary>
public class KittyAdventureEvent
{
    #region Properties
    //// event data
    private AdventureEventData? adventureEventData;
    /// <summary>
    /// Only filled in when server data exists; without it the StartDate and EndDate properties
    /// return fixed sentinels instead of these fields.
    /// </summary>
    private DateTime startDate;
    private DateTime endDate;

    //// player data
    private bool rewardClaimed;
    private bool eventEntered;
    private bool firstScoreSubmitted;
    private bool eventIntroduced;

    /// <summary>
    /// The type of this adventure event.
    /// </summary>
    public AdventureEventType eventType;
    #endregion Properties

    #region Enums

    /// <summary>
    /// The type of Adventure event.
    /// </summary>
    public enum AdventureEventType
    {
        Leaderboard,
    }

    #endregion Enums

    /// <summary>
    /// Constructs Kitty's default adventure event. We use this to represent Kitty if there is no adventure.
    /// </summary>
    public KittyAdventureEvent()
    {
        // With no data, the date getters give StartDate = MaxValue and EndDate = MinValue, so
        // ChallengeStarted and ChallengeEnded report never started but already ended.
        adventureEventData = null;
        rewardClaimed = false;
        eventEntered = false;
        firstScoreSubmitted = false;
        eventIntroduced = false;
    }

    /// <summary>
    /// Constructs a new adventure event instance
    /// </summary>
    /// <param name="adventureEventData">The reference data on the server if it exists.</param>
    public KittyAdventureEvent(AdventureEventData? adventureEventData)
    {
        this.adventureEventData = adventureEventData;

        //// this will be set by our event logic later.
        rewardClaimed = false;
        eventEntered = false;
        eventIntroduced = false;

        // Leaves startDate and endDate at default(DateTime) when there is no data; the getters
        // hide this behind the sentinels.
        if (!adventureEventData.HasValue)
        {
            return;
        }

        // Convert.ToDateTime parses with the current culture and throws FormatException if the
        // server string does not parse, so a bad date fails the whole constructor.
        startDate = Convert.ToDateTime(adventureEventData.Value.startDate);
        endDate = Convert.ToDateTime(adventureEventData.Value.endDate);
        
    }

    #region Server Information

    /// <summary>
    /// The start date
    /// </summary>
    public DateTime StartDate
    {
        get
        {
            if (!adventureEventData.HasValue)
            {
                // MaxValue means "never starts"; EventDuration then goes negative (MinValue minus
                // MaxValue) rather than throwing.
                return DateTime.MaxValue;
            }

            return startDate;
        }
    }

    /// <summary>
    /// The end date
    /// </summary>
    public DateTime EndDate 
    {
        get
        {
            if (!adventureEventData.HasValue)
            {
                return DateTime.MinValue;
            }

            return endDate;
        }
    }

    /// <summary>
    /// The length of the event.
    /// </summary>
    public TimeSpan EventDuration 
    { 
        get
        {
            // Derived from the getters, not the fields, so the default event gives a large
            // negative span; a one-week event from the 1st to the 8th gives 7 days.
            return EndDate - StartDate;
        }
    }

    /// <summary>
    /// Time remaining until the event ends.
    /// 
    /// Calculated using the Server Date as our current time. 
    /// </summary>
    public TimeSpan TimeRemainingUntilEnd 
    {
        get
        {
            return KittyAdventuresManager.CalculateTimeUntilEventEnds(this, Date.GetServerTime());
        }
    }

    /// <summary>
    /// Time remaining until the event starts.
    /// 
    /// Calculated using Server Date as our current time.
    /// </summary>
    public TimeSpan TimeRemainingUntilStart 
    {
        get
        {
            return KittyAdventuresManager.CalculateTimeUntilEventStarts(this, Date.GetServerTime());
        }
    }

    /// <summary>
    /// The unqiue ID of this event.
    /// </summary>
    public string EventID 
    { 
        get
        {
            if (!adventureEventData.HasValue)
            {
                return string.Empty;
            }

            return adventureEventData.Value.eventId;
        }
    }

    /// <summary>
    /// The display title of the current challenge theme.
    /// </summary>
    public string EventTitle
    {
        get
        {
            if (!adventureEventData.HasValue)
            {
                return string.Empty;
            }

            // Comes from the manager's current theme, not from this event's data, so a stale theme
            // shows the wrong title.
            return KittyAdventuresManager.Instance.CurrentChallengeTheme.ChallengeTitle;
        }
    }

    /// <summary>
    /// The leaderboard ID. This is the eventInstanceId of the corresponding event in the server.
    /// </summary>
    public int LeaderboardId 
    { 
        get
        {
            if (!adventureEventData.HasValue)
            {
                Debug.Log("no event data, using default leaderboard value of 0");
                return 0;
            }

            // Returns the same value as MinoLioEventInstanceId; both give 0 when there is no data.
            return adventureEventData.Value.minoLioEventInstanceId;
        }
    }

    /// <summary>
    /// The Item Id for this Adventure.
    /// </summary>
    public string ChallengeItem
    {
        get
        {
            if (!adventureEventData.HasValue)
            {
                return string.Empty;
            }

            return adventureEventData.Value.challengeItem;
        }
    }

    public Sprite ChallengeItemSprite
    {
        get
        {
            return KittyAdventuresManager.GetChallengeItemSprite(this);
        }
    }

    /// <summary>
    /// The unique instance id of this event on the server.
    /// </summary>
    public int MinoLioEventInstanceId
    {
        get
        {
            if (!adventureEventData.HasValue)
            {
                return 0;
            }

            return adventureEventData.Value.minoLioEventInstanceId;
        }
    }
    #endregion Server Information

    #region Player Information

    /// <summary>
    /// Has the player opened the end of the adventure generous reward chest?
    /// </summary>
    public bool RewardClaimed
    {
        get
        {
            // Local flags only ever flip from false to true; a server value of true is copied in
            // once and a later false from the server never clears it.
            if (adventureEventData.HasValue)
            {
                if (adventureEventData.Value.rewardClaimed && !rewardClaimed)
                {
                    rewardClaimed = true;
                }
            }
            
            return rewardClaimed;
        }
    }

    /// <summary>
    /// Has the player paid the entrance fee for this adventure?
    /// </summary>
    public bool EventEntered
    {
        get
        {
            if (adventureEventData.HasValue)
            {
                if (adventureEventData.Value.eventEntered && !eventEntered)
                {
                    eventEntered = true;
                }
            }

            return eventEntered;
        }
    }

    /// <summary>
    /// Has the player submitted at least one score for this challenge?
    /// </summary>
    public bool FirstScoreSubmitted
    {
        get
        {
            if (adventureEventData.HasValue) 
            {
                if (adventureEventData.Value.firstScoreSubmitted && !firstScoreSubmitted)
                {
                    firstScoreSubmitted = true;
                }
            }

            return firstScoreSubmitted;
        }
    }

    /// <summary>
    /// Has the player seen the Introductory Adventure Info Panel?
    /// </summary>
    public bool EventIntroduced
    {
        get
        {
            if (adventureEventData.HasValue) 
            {
                if (adventureEventData.Value.eventIntroduced && !eventIntroduced)
                {
                    eventIntroduced = true;
                }
            }

            return eventIntroduced;
        }
    }
    #endregion Player Information

    #region Player Actions

    /// <summary>
    /// Mark that the player has claimed the reward for the end of the challenge.
    /// </summary>
    public void MarkRewardAsClaimed()
    {
        if (adventureEventData.HasValue)
        {
            // Checks the server copy, not the local flag, so calling again before the server copy
            // updates sets the flag again and saves again.
            if (!adventureEventData.Value.rewardClaimed)
            {
                rewardClaimed = true;
                BetterSingleton<KittyAdventuresManager>.Instance.SaveCurrentEventData();
            }
        }
    }

    /// <summary>
    /// Mark that the player has it paying the entry fee.
    /// </summary>
    public void MarkAsEventEntered()
    {
        if (adventureEventData.HasValue)
        {
            if (!adventureEventData.Value.eventEntered)
            {
                eventEntered = true;
                BetterSingleton<KittyAdventuresManager>.Instance.SaveCurrentEventData();
            }
        }
    }

    /// <summary>
    /// Mark that the player has completed their first score submission.
    /// </summary>
    public void MarkAsFirstScoreSubmitted()
    {
        if (adventureEventData.HasValue)
        {
            if (!adventureEventData.Value.firstScoreSubmitted)
            {
                firstScoreSubmitted = true;
                BetterSingleton<KittyAdventuresManager>.Instance.SaveCurrentEventData();
            }
        }
    }

    /// <summary>
    /// Mark that the player has been introduced to the event.
    /// </summary>
    public void MarkAsEventIntroduced()
    {
        if (adventureEventData.HasValue)
        {
            if (!adventureEventData.Value.eventIntroduced)
            {
                eventIntroduced = true;
                BetterSingleton<KittyAdventuresManager>.Instance.SaveCurrentEventData();
            }
        }
    }
    #endregion Player Actions

    #region Event Information

    /// <summary>
    /// Returns the existing cached leaderboard, or queries the server for a new one.
    /// </summary>
    /// <param name="queryServer"></param>
    /// <returns></returns>
    public List<MKLeaderboardRow> CurrentLeaderboard(bool queryServer = false)
    {
        return KittyAdventuresManager.Instance.GetCachedLeaderboard(queryServer);
    }

    /// <summary>
    /// Check if the challenge has started using the Current Server Date.
    /// </summary>
    public bool ChallengeStarted
    {
        get
        {
            return ChallengeStartedAt(Utils.Date.GetServerTime());
        }
    }

    /// <summary>
    /// Check if the challenge has started using the provided DateTime.
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public bool ChallengeStartedAt(DateTime dateTime)
    {
        // Strict comparison, so at exactly StartDate the challenge has not started yet.
        return dateTime > StartDate;
    }

    /// <summary>
    /// Check if the challenge has ended using the Current Server Date.
    /// </summary>
    public bool ChallengeEnded
    {
        get
        {
            return ChallengeEndedAt(Utils.Date.GetServerTime());
        }
    }


    /// <summary>
    /// Check if the challenge has ended using the provided DateTime.
    /// </summary>
    /// <param name="dateTime"></param>
    /// <returns></returns>
    public bool ChallengeEndedAt(DateTime dateTime)
    {
        // Strict comparison, so at exactly EndDate the challenge has not ended yet.
        return dateTime > EndDate;
    }
    #endregion Event Information
}
