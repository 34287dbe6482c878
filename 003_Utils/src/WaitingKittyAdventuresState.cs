using System;
using UnityEngine;

public class WaitingKittyAdventuresState : KittyAdventuresState
{

    #region Server Game Actions
    /// <summary>
    /// True only after the manager reports that server validation of the challenge finished.
    /// </summary>
    bool ChallengeValidated
    {
        get
        {
            if (BetterSingleton<KittyAdventuresManager>.Instance == null)
            {
                return false;
            }

            return BetterSingleton<KittyAdventuresManager>.Instance.ServerValidationOfChallengeCompleted;
        }
    } // Wether the current challenge was validated by the server

    DateTime lastChallengeStartCheck; // last check for challenge start
    #endregion

    #region Event Introduction Actions
    /// <summary>
    /// Calling this getter can start the introduction, so reading it has side effects; it returns
    /// false until the manager reports the challenge introduced.
    /// </summary>
    bool EventIntroduced
    {
        get
        {
            if (BetterSingleton<KittyAdventuresManager>.Instance == null)
            {
                return false;
            }

            // if event has been introduced and the introducing process has not been set to true, skip this step
            if (BetterSingleton<KittyAdventuresManager>.Instance.ChallengeHasBeenIntroduced)
            {
                eventIntroduced = true;
                introducingEvent = false;
            }

            // trigger teh introduction of event
            if (eventIntroduced == false && IntroducingEvent == false)
            {
                introducingEvent = true;
                IntroduceEvent();
                return false;
            }

            // return false if introduction is in process
            if (IntroducingEvent)
            {
                return false;
            }

            // check if introduction was complete
            return BetterSingleton<KittyAdventuresManager>.Instance.ChallengeHasBeenIntroduced;
        }
    }  // wether the adventure event has been introduced

    bool eventIntroduced; // the event has been introduced

    /// <summary>
    /// Stays true from the moment introduction is requested until the manager starts introducing,
    /// then follows the manager flag, so no gap lets a second introduction start.
    /// </summary>
    bool IntroducingEvent
    {
        get
        {
            if (BetterSingleton<KittyAdventuresManager>.Instance == null)
            {
                return false;
            }

            // flag event as introduced if event introductino is set to completed
            if (eventIntroduced)
            {
                introducingEvent = false;
            }

            // allow the event introduction process to complete with a delay, delay below is purely to avoid race condition before manager has processed the event introduction process
            if (introducingEvent)
            {
                if (BetterSingleton<KittyAdventuresManager>.Instance.IntroducingChallenge == false)
                {
                    return introducingEvent;
                }
                else
                {
                    introducingEvent = false;
                }
            }

            // return the introducing processing flag if introducing flag was set to false
            // return the introducing process flag if challenge hasn't been flagged as introducing event
            return introducingEvent || BetterSingleton<KittyAdventuresManager>.Instance.IntroducingChallenge;
        }
    } // whether the event introduction process is cutrrently running
    bool introducingEvent; // wether the current running action is that of introducing the event

    #endregion

    #region Event Check Username Actions
    /// <summary>
    /// Reading this can start a username check through the manager. With userNameChecked starting
    /// true, the check is skipped and this returns true at once.
    /// </summary>
    bool UserNameChecked
    {
        get
        {
            if (BetterSingleton<KittyAdventuresManager>.Instance == null)
            {
                return false;
            }

            // run the check username action if the username check hasn't been true and currently isn't in process of checking username validation
            if ((userNameChecked == false))
                if ((CheckingUserName == false))
                {
                    checkingUserName = BetterSingleton<KittyAdventuresManager>.Instance.RunUsernameCheck();
                    return false;
                }


            if (UserNameValid)
            {
                userNameChecked = true;
            }

            // if the username check process is running return false
            if (CheckingUserName)
            {
                return false;
            }

            // return wether username check has completed
            return userNameChecked;
        }
    }  // wether the username as currently or atleast was checked during the creation of this event

    bool UserNameValid
    {
        get
        {
            return true;
        }
    }
    bool userNameChecked = true; // wether the username is currently checked

    /// <summary>
    /// Stays true from the request until the name selection panel appears, then follows whether
    /// that panel is shown.
    /// </summary>
    bool CheckingUserName
    {
        get
        {
            if (BetterSingleton<KittyAdventuresManager>.Instance == null)
            {
                return false;
            }

            // if the username has been flagged as checked let the checking username flag
            if (userNameChecked)
            {
                checkingUserName = false;
            }

            // allow a delay between the checking username flag being set to false to avoid race condition after action was completed
            if (checkingUserName)
            {
                if (BetterSingleton<KittyAdventuresManager>.Instance.NameSelectionPanel.isActiveAndEnabled == false)
                {
                    return checkingUserName;
                }
                else
                {
                    checkingUserName = false;
                }
            }

            // if events checking username flag is false and the name selection panel is shown them username checking process has started
            return checkingUserName || BetterSingleton<KittyAdventuresManager>.Instance.NameSelectionPanel.isActiveAndEnabled;
        }
    } // wether the challenge is currently checking the users username
    bool checkingUserName; // wether the current running action is that of checking if username is available
    #endregion

    #region Local Variables
    bool setNotificationsForced; // flag set to true once a server call to set notification has been forced
    bool notificationsSet; // wether notification flag has been saved

    /// <summary>
    /// Keeps the "unavailable" log to once per outage instead of every frame.
    /// </summary>
    bool waitingForIsMinoLioAvailable; // prevents spam to avoid network error
    #endregion

    public WaitingKittyAdventuresState(): base()
    {
    }

    #region State Override
    public override void Enter()
    {
        base.Enter();

        // Each step of Execute waits for the one before: validation, forced notification
        // scheduling, introduction, username check, then the start or ready checks.
        ValidateChallenge();

        // Check server if challenge countdown has completed to begin challenge
        if (CheckForEventStart())
        {
            
        }

        // Intorduce the adventure challenge if it wasn't already being introduced or has been introduced
        if (EventIntroduced == false)
        {
            IntroduceEvent();
            return;
        }
    }
    public override void Execute()
    {
        base.Execute();

        if (ChallengeValidated == false)
        {
            ValidateChallenge();
            return;
        }

        // Ensure to force schedule notifications (in case a new event with a previous event having been completed)
        if (SetNotifications(!setNotificationsForced))
        {
            setNotificationsForced = true;
        }

        // wait for notifications to be flagged as set, waiting for server call to complete
        if (setNotificationsForced == false)
        {
            return;
        }

        // Until the event is flagged introduced, its introduction is tried again each tick: the
        // manager introduces it only once the Kitty Adventures introduction group is done.
        if (EventIntroduced == false)
        {
            IntroduceEvent();
            return;
        }

        // wait for the username to be checked
        if (UserNameChecked == false)
        {
            return;
        }

        // if there is no challenge or challenge has ended exit
        if (KittyAdventuresManager.CurrentChallenge == null || BetterSingleton<KittyAdventuresManager>.Instance.IsChallengeReady)
        {
            Exit();
            return;
        }

        // check for challenge start on the server every x seconds
        if (BetterSingleton<KittyAdventuresManager>.Instance.IsChallengeQueued && BetterSingleton<KittyAdventuresManager>.Instance.CurrentChallengeStarted == false)
        {

        }

        // Polls the server for the start no more often than DelayBetweenCheckingForEventStart; the
        // timestamp changes only when a query is sent.
        if (lastChallengeStartCheck < DateTime.Now - BetterSingleton<KittyAdventuresManager>.Instance.DelayBetweenCheckingForEventStart && CheckForEventStart())
        {

        }
    }

    public override void Exit()
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance != null)
        {
            // Exit does the state change, so calling it moves the challenge on to the next state.
            BetterSingleton<KittyAdventuresManager>.Instance.ChangeChallengeState(new RunningKittyAdventuresState());
        }
        base.Exit();
    }
    #endregion


    bool SetNotifications(bool force = false)
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance == null)
        {
            return false;
        }

        // No request is made while another server request is pending; the caller retries on a
        // later frame.
        if (BetterSingleton<KittyAdventuresManager>.Instance.HasPendingServerRequest)
        {
            return false;
        }

        bool minolioRequestCalled = false;

        if (force)
        {
            BetterSingleton<KittyAdventuresManager>.Instance.MarkNotificationsAsUnscheduled();
        }

        notificationsSet = BetterSingleton<KittyAdventuresManager>.Instance.NotificationsScheduled;


        // Call server to set notification flag if local notification flag is false
        if (Notifications.Instance != null && notificationsSet == false)
        {
            // Sent only when notifications are not yet scheduled, so after a forced unschedule
            // this always sends a request if Notifications exists.
            minolioRequestCalled = BetterSingleton<KittyAdventuresManager>.Instance.ScheduleChallengeNotificationsServerRequest(true);
        }

        return minolioRequestCalled;
    }


    bool CheckForEventStart()
    {
        if (KittyAdventuresManager.CurrentChallenge != null)
            if (BetterSingleton<KittyAdventuresManager>.Instance.ServerQuery(KittyAdventuresManager.ServerQueryCalls.CheckChallengeStarted))
            {
                lastChallengeStartCheck = DateTime.Now;

                KittyAdventuresManager.DebugLog("Queried Server for Event Start");
                return true;
            }

        return false;
    }
    // Introduces the event
    void IntroduceEvent()
    {
        // set manager variables to prepare for the adventure (change ids and ready timer)
        if (BetterSingleton<KittyAdventuresManager>.Instance != null)
        {
            BetterSingleton<KittyAdventuresManager>.Instance.IntroduceEvent(false);
        }
    }


    void ValidateChallenge()
    {
        if (BetterSingleton<KittyAdventuresManager>.Instance == null)
        {
            return;
        }

        if (!BetterSingleton<KittyAdventuresManager>.Instance.IsMinoLioAvailable)
        {
            if (!waitingForIsMinoLioAvailable)
                KittyAdventuresManager.DebugLog("ChallengeServerValidation: Unable to validate challenge until MinoLio is Available");

            waitingForIsMinoLioAvailable = true;
            return;
        }

        waitingForIsMinoLioAvailable = false;
        if (!BetterSingleton<KittyAdventuresManager>.Instance.ServerValidationOfChallengeCompleted)
        {
            if (BetterSingleton<KittyAdventuresManager>.Instance.RunChallengeServerValidation())
            {
                KittyAdventuresManager.DebugLog("ChallengeServerValidation: COMPLETE");
            }
            else
            {
                KittyAdventuresManager.DebugLog("ChallengeServerValidation: FAILED");
            }
        }
    }
}
