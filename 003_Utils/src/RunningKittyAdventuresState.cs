using System;
using UnityEngine;

public class RunningKittyAdventuresState : KittyAdventuresState
{

    #region Server Game Actions
    bool SubmitFirstLeaderboardScore()
    {
        if (KittyAdventuresManager.CurrentChallenge == null)
        {
            return false;
        }

        // Once one submission has been sent, later calls return true without another query.
        if (submittedFirstLeaderboardScore)
        {
            return true;
        }

        if(BetterSingleton<KittyAdventuresManager>.Instance.ServerQuery(KittyAdventuresManager.ServerQueryCalls.SubmitLeaderboardScore))
        {
            KittyAdventuresManager.DebugLog("Queried Server for SubmitLeaderboardScore");

            submittedFirstLeaderboardScore = true;
            return true;
        }

        return false;
    }
    bool submittedFirstLeaderboardScore = false;

    DateTime lastChallengeEndCheck;
    DateTime lastLeaderboardUpdate;
    #endregion

    public RunningKittyAdventuresState(): base()
    {
    }

    #region State Override
    public override void Enter()
    {
        base.Enter();

        // Check server if leaderboard score has been updated
        if (CheckForLeaderboardUpdates()) { }

        // Check server if event has ended to determine if challenge has ended
        if (CheckForEventEnded()) { }

    }
    public override void Execute()
    {
        base.Execute();

        // exit if challange is not available or challenge has ended
        if (KittyAdventuresManager.CurrentChallenge == null || (BetterSingleton<KittyAdventuresManager>.Instance.IsChallengeReady == true && BetterSingleton<KittyAdventuresManager>.Instance.CurrentChallengeEnded == true))
        {
            Exit();
            return;
        }

        if (BetterSingleton<KittyAdventuresManager>.Instance.HasPendingServerRequest)
        {
            return;
        }

        // check for challenge end on the server every x seconds
        if (lastChallengeEndCheck < DateTime.Now - BetterSingleton<KittyAdventuresManager>.Instance.DelayBetweenCheckingForEventEnd && CheckForEventEnded()) { }

        // Checked again because the end query just above may have started a request.
        if (BetterSingleton<KittyAdventuresManager>.Instance.HasPendingServerRequest)
        {
            return;
        }

        // check for leaderboard updates on the server every x hours
        if (lastLeaderboardUpdate < DateTime.Now - BetterSingleton<KittyAdventuresManager>.Instance.DelayBetweenCheckingForLeaderboardUpdatesInHours && CheckForLeaderboardUpdates()) { }
    }

    public override void Exit()
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance != null)
        {
            BetterSingleton<KittyAdventuresManager>.Instance.ChangeChallengeState(new CompletedKittyAdventuresState());
        }
        base.Exit();
    }
    #endregion


    // Helper Function to check for event end, event flags challenge completed 
    bool CheckForEventEnded()
    {
        if (KittyAdventuresManager.CurrentChallenge != null)
            if (BetterSingleton<KittyAdventuresManager>.Instance.ServerQuery(KittyAdventuresManager.ServerQueryCalls.CheckChallengeEnded))
            {
                // assuredly network call is running 
                lastChallengeEndCheck = DateTime.Now;

                KittyAdventuresManager.DebugLog("Queried Server for Event End");
                return true;
            }

        return false;
    }


    // Helper Function to check for leadrboard updates
    bool CheckForLeaderboardUpdates()
    {
        if (KittyAdventuresManager.CurrentChallenge != null)
            if (BetterSingleton<KittyAdventuresManager>.Instance.ServerQuery(KittyAdventuresManager.ServerQueryCalls.LeaderboardUpdate))
            {
                // assuredly network call is running 
                lastLeaderboardUpdate = DateTime.Now;

                KittyAdventuresManager.DebugLog("Queried Server for LeaderboardUpdate");
                return true;
            }

        return false;
    }
}
