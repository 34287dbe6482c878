/*
 * A small state machine keeps one current IState, calling Enter when it switches and Execute on
 * each Update. GameState, run by such a machine, builds a fresh FTU machine on entry. Each frame
 * it then checks giveaway cats, special events, kitty chests, the FTU machine, the lucky spin
 * panel and free spins.
 */
using System;
using UnityEngine;
using TorvaRa;

public class StateMachine 
{
	private IState currentState;

	public StateMachine() {}

	/// <summary>
	/// Switching to the same instance is ignored so Enter is not run twice; the old state gets no
	/// exit call here.
	/// </summary>
	public void ChangeState(IState newState)
	{
		if( newState == currentState )
			return;

		currentState = newState;
		currentState.Enter();
	}

	public void Update()
	{
		if( currentState != null )
			currentState.Execute();
	}

	public IState GetCurrentState()
	{
		return currentState;
	}


	/// <summary>
	/// Compares the exact runtime type, so a subclass of the given type does not match; a current
	/// state must already be set.
	/// </summary>
	public bool IsState(System.Type state)
	{
		return currentState.GetType() == state;
	} 
}

public class GameState : State
{
	float time = 0.0f;

	/// <summary>
	/// Each entry discards the old FTU machine and starts a new one in FTUWaitingState.
	/// </summary>
	public override void Enter()
	{
		time = 0.0f;
		house.FtuStateMachine = new StateMachine ();
		house.FtuStateMachine.ChangeState (new FTUWaitingState ());
	}

	bool CurrentStoryMomentGroupActive(bool anytimeMoment)
	{
		StoryMomentGroup group = StoryMomentManager.Instance.CurrentGroup (anytimeMoment);
		return group != null && group.GetCurrentMoment () != null;
	}

	bool hasUncompletedEvents = false;

	public override void Execute()
	{
		house.CheckCatsFromGiveawayQuests ();

		hasUncompletedEvents = BetterSingleton<SpecialEventManager>.Instance.GetUncompletedEvent () != null;

		// Events are checked when the manager is enabled, or when it is disabled but an
		// uncompleted event remains. When CheckEvents returns true the frame ends here, skipping
		// chests, the FTU machine, the lucky spin and the timer.
		if (!SpecialEventManager.IsSpecialEventManagerDisabled || hasUncompletedEvents)
		{
			if (BetterSingleton<SpecialEventManager>.Instance.CheckEvents ((specialEvent) => {

				Debug.Log ("Showing Event Introduction");
				if (specialEvent != null)
					StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup (specialEvent.AnyTimeMomentTrigger);

                return true;

            }, (specialEvent) => {

                Debug.Log ("Showing Event Ended Panel");
				return true;

			}))
            {
                return;
            }
        }
                
		if(Singleton<KittyChestsManager>.Instance.CanGatherChests())
		{
			Singleton<KittyChestsManager>.Instance.ResetChests ();
			Singleton<PanelManager>.Instance.GetPanel<MapPanel> ().UpdateChestCells ();
		}

		if (house.FtuStateMachine != null)
			house.FtuStateMachine.Update();

        CheckLuckySpinAvailability ();

		// time starts at 0 on entry and then has the frame delta added each frame, so the panel
		// delay is compared against the time spent in this state.
		time += Time.deltaTime;

		LuckySpinManager.Instance.CheckForFreeSpin ();
	}


    /// <summary>
    /// The panel shows only after the lucky spin story moment is done, while spins are below the
    /// maximum and the house is not busy. It also needs a full day since the last stored check, and
    /// time in this state must have reached PanelDelay. Storing now blocks it again for a day.
    /// </summary>
    void CheckLuckySpinAvailability()
    {
        if(StoryMomentManager.Instance.HasCompletedLuckySpin)
        {
			if ( (int) LuckySpinManager.Instance.SpinCount >= PlayerDataManager.Instance.LuckySpin.MaxSpinCount || house.IsProcessingAction )
                return;

            DateTime lastCheck = (DateTime) DataController.Instance.LuckySpinLastCheckDate;
            if( 1.0 > (DateTime.Now - lastCheck).TotalDays )
                return;

            if ( time >= PlayerDataManager.Instance.LuckySpin.PanelDelay )
            {
                PanelManager.Instance.ShowPanel (typeof(LuckySpinPanel), false);
                DataController.Instance.LuckySpinLastCheckDate.Value = DateTime.Now;
            }
        }
    }
}
