/*
 * Runs after an adventure challenge ends. Each Execute tick waits while the house is processing,
 * then claims the challenge reward once if one is available, and waits until the manager reports
 * that sequenced player rewards are claimed. After that it clears the stored adventure event
 * without saving it. Exit, which runs when there is no current challenge or no reward to claim,
 * sets the manager's state to a new IdleKittyAdventuresState.
 */
using System;
using UnityEngine;

public class CompletedKittyAdventuresState : KittyAdventuresState
{

    #region Reward Checks
    /// <summary>
    /// Reads false when the manager singleton is missing, so a missing manager counts as the reward
    /// not yet collected.
    /// </summary>
    bool RewardClaimed
    {
        get
        {
            if (BetterSingleton<KittyAdventuresManager>.Instance == null)
            {
                return false;
            }

            return BetterSingleton<KittyAdventuresManager>.Instance.ChallengeRewardCollected;
        }
    }
    bool rewardPresented;
    #endregion

    public CompletedKittyAdventuresState(): base()
    {
    }

    #region State Override
    public override void Enter()
    {
        base.Enter();
    }

    void PresentReward()
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance != null)
        {
            if (BetterSingleton<KittyAdventuresManager>.Instance.ChallengeRewardAvailableForCollection)
            {
                // Stores the claim result, so if ClaimAdventureReward returns false, a later tick
                // tries the claim again while the reward is still available.
                rewardPresented = BetterSingleton<KittyAdventuresManager>.Instance.ClaimAdventureReward();
            }
        }
    }

    public override void Execute()
    {
        base.Execute();

        if (KittyAdventuresManager.CurrentChallenge == null)
        {
            Exit();
            return;
        }

        /*
		 * Block Block Claim While
		 *      - House Is Processing is true (Prevent Object Collision)
		 */
        if (HouseController.Instance.IsProcessing(false) == true)
        {
            // Skips this tick only; the claim is tried again on a later tick once the house stops
            // processing.
            return;
        }

        // Present the reward
        if (rewardPresented == false)
        {
            if (RewardClaimed == false)
            {
                if (BetterSingleton<KittyAdventuresManager>.Instance != null && BetterSingleton<KittyAdventuresManager>.Instance.ChallengeRewardAvailableForCollection)
                {
                    PresentReward();
                    return;
                }
                // The reward is neither claimed nor available, so there is nothing to present and
                // the state goes to idle.
                Exit();
                return;
            }
        }

        // wait for reward to show before proceeding
        if (rewardPresented == true && BetterSingleton<KittyAdventuresManager>.Instance.SequencedPlayerRewardsClaimed == false)
        {
            // Holds here on each tick until the manager flags the sequenced rewards as claimed;
            // only then is the event cleared.
            return;
        }

        // Clear the Adventure Event If Reward Was Collected
        if (RewardClaimed)
        {
            // remove internally stored event but without saving it
            BetterSingleton<KittyAdventuresManager>.Instance.ClearAdventureEvent(false);
        }
    }


    public override void Exit()
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance != null)
        {
            // The new state is requested before base.Exit runs.
            BetterSingleton<KittyAdventuresManager>.Instance.ChangeChallengeState(new IdleKittyAdventuresState());
        }
        base.Exit();
    }
    #endregion
}
