using System;
using UnityEngine;

/// <summary>
/// Defines the Idle challenge state. Kitty is idle, she will query the server periodically.
/// </summary>
public class IdleKittyAdventuresState : KittyAdventuresState
{
    private DateTime lastServerCheck;

    /// <summary>
    /// Called when the state machine enters this state.
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        //// check to see if we need to clean up previous event information in case we didn't close the game before.
        this.CleanUpCompletedEvents();

        //// check to if there's an event to be had. this works the same way as the waiting challenge though.
        this.CheckForEvent();
    }

    /// <summary>
    /// Called every frame Kitty is in this state.
    /// </summary>
    public override void Execute()
    {
        base.Execute();
        
        // Once a challenge exists, the idle state hands over to the waiting state.
        if (KittyAdventuresManager.CurrentChallenge != null)
        {
            Exit();
            return;
        }

        //// once the check delay has passed, query the server for events.
        if (this.lastServerCheck < DateTime.Now - KittyAdventuresManager.Instance.DelayBetweenCheckingForNewEventsInHours)
        {
            this.CheckForEvent();
        }
    }
    
    /// <summary>
    /// Called as the state machine exits this state.
    /// </summary>
    public override void Exit()
    {
        if (KittyAdventuresManager.Instance != null)
        {
            // Exit queues the next state itself; the state machine must not also call Exit, or the
            // change happens twice.
            KittyAdventuresManager.Instance.ChangeChallengeState(new WaitingKittyAdventuresState());
        }

        base.Exit();
    }

    private bool CheckForEvent()
    {
        if (KittyAdventuresManager.Instance != null && KittyAdventuresManager.CurrentChallenge == null)
        {
            // lastServerCheck moves forward only on a successful query, so a failed query is
            // retried on the next frame.
            if (KittyAdventuresManager.Instance.ServerQuery(KittyAdventuresManager.ServerQueryCalls.RequestEventList))
            {
                this.lastServerCheck = DateTime.Now;
                KittyAdventuresManager.DebugLog("==KA== ChallengeServer: Queried Server for Events");
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clean up the player data.
    /// </summary>
    private void CleanUpCompletedEvents()
    {
        // The reward flag is read through Instance without a null check; the event is cleared only
        // after its reward was collected.
        if (KittyAdventuresManager.CurrentChallenge != null && KittyAdventuresManager.Instance.ChallengeRewardCollected)
        {
            KittyAdventuresManager.Instance.ClearAdventureEvent(false);
        }
    }
}
