/*
 * Waits for the Kitty Adventures story moments to finish, then hands back to FTUWaitingState.
 * While they are unfinished, each Execute checks that the feature is enabled and can be
 * introduced. It then triggers the KittyAdventures group and its KA1 moment once a level-up panel
 * has shown and both the house and the story manager are idle.
 */
using UnityEngine;

public class FTUKittyAdventuresState : State
{
    #region State
    public FTUKittyAdventuresState()
    {

    }
    #endregion

    #region Properties
    /// <summary>
    /// True only when the feature is not disabled, the manager allows an introduction, and its
    /// story moments are not yet complete.
    /// </summary>
    bool CanIntroduceKittyAdventures
    {
        get
        {
            return !KittyAdventuresManager.IsKittyAdventuresDisabled &&
                KittyAdventuresManager.Instance.CanKittyAdventuresBeIntroduced &&
                !StoryMomentManager.Instance.HasCompletedKittyAdventures;
        }
    }
    #endregion
    #region Introduce Kitty Adventures
    void TryIntroducingKittyAdventures()
    {
        // introduce early if multiple levels gained.
        if (PlayerLevel.Instance.LevelUpPanelShown &&
            !this.house.IsProcessing(true) &&
            !StoryMomentManager.Instance.ContinueCurrentGroup(true))
        {
            StoryMomentManager.Instance.TriggerGroup(StoryMomentManager.MomentGroupTriggers.KittyAdventures, true);
            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KA1_Introduction, true);
        }
    }
    #endregion
    public override void Execute()
    {
        if (StoryMomentManager.Instance.HasCompletedKittyAdventures)
        {
            Exit();
            return;
        }
        if(CanIntroduceKittyAdventures)
        {
            TryIntroducingKittyAdventures();
        }
    }

    public override void Exit()
    {
        house.FtuStateMachine.ChangeState(new FTUWaitingState());
    }
}
