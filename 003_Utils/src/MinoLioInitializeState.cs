/*
 * Game state that signs the player in to the server user system before moving the house state
 * machine to PassiveRewardsState. Enter only raises a flag. Execute acts on that flag once
 * StoryMomentManager exists and installs the conflict resolver. It then either moves on at once
 * for an existing user, or initializes a user and waits for the server load. InitOnDemand is a
 * separate static path that creates or recovers a user outside this state and reports through
 * onInitialUserCreation.
 */
using TorvaRa.Networking;
using TorvaRa.Networking.UserData;
using TorvaRa.Networking.UserIdentification;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MinoLioInitializeState : State
{
    public static System.Action onInitialUserCreation;

    bool runInit = false;
    bool momentManagerReady = false;

    static SuccessFailDelegate initializeCallback, loadCallback;

    /// <summary>
    /// True once the player reaches level 3, or after the stored flag has been set. For example, a
    /// level 2 player with no flag gets false, so Execute initializes with RecoverOnly.
    /// </summary>
    public static bool CanCreateNewUser
    {
        get
        {
            if (PlayerLevel.Instance != null)
            {
                if (PlayerLevel.Instance.Level.Value >= 3) return true;
            }

            return PlayerPrefs.GetInt("CanCreateNewMinoLioUser", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("CanCreateNewMinoLioUser", 1);
            PlayerPrefs.Save();
        }
    }

    public override void Execute()
    {
        base.Execute();

        if (runInit && StoryMomentManager.Instance != null)
        {
            // Clearing the flag makes this block run only once per Enter.
            runInit = false;
            // Server loads and saves of user data need a resolver; the player picks one copy on a conflict.
            MKUserData.conflictResolver = Singleton<PanelManager>.Instance.GetPanel<ConflictResolverPanel>().HandleConflict;

            if (MKUserID.CurrentUser != null)
            {
                Debug.Log("[MinoLioInitializeState] User already exists, moving to PassiveRewardState.");
                house.StateMachine.ChangeState(new PassiveRewardsState());
            }
            else
            {
                // Removing before adding keeps a single subscription if this branch runs again.
                MKUserData.onServerLoadComplete -= OnServerLoadComplete;
                MKUserData.onServerLoadComplete += OnServerLoadComplete;
                Debug.Log($"[MinoLioInitializeState] Initializing MinoLio, can create new user? {CanCreateNewUser}");
                // Both this callback and the onServerLoadComplete event can reach
                // OnServerLoadComplete. The second call finds the state already changed and does
                // nothing.
                MKUserID.Initialize(CanCreateNewUser ? MKUserID.InitMode.RecoverOrCreateNew : MKUserID.InitMode.RecoverOnly, (bool success) => {
                    Debug.Log($"[MinoLioInitializeState] Initialize callback success? {success}");
                    OnServerLoadComplete(success);
                });
            }
        }
    }

    public override void Enter()
    {
        runInit = true;
    }

    private void OnServerLoadComplete(bool success)
    {
        Debug.Log($"[MinoLioInitializeState] OnServerLoadComplete success? {success}");
        MKUserData.onServerLoadComplete -= OnServerLoadComplete;

        // The move to PassiveRewardsState happens only in the Home scene, and only while this
        // state is still current.
        if (SceneManager.GetActiveScene().name == Utils.Scenes.Home)
        {
            if (house.StateMachine.IsState(typeof(MinoLioInitializeState)))
                house.StateMachine.ChangeState(new PassiveRewardsState());
        }
    }

    public static void InitOnDemand()
    {
        Debug.Log("[MinoLioInitializeState] InitOnDemand called.");

        if (MKUserID.CurrentUser == null)
        {
            Debug.Log("[MinoLioInitializeState] User is null, initializing MinoLio with RecoverOrCreateNew");
            MKUserData.onServerLoadComplete += OnUserCreateLoadComplete;
            // Sets the stored flag so later launches may also create a user. The completion
            // arrives through the event, not the null callback.
            CanCreateNewUser = true;
            TorvaRa.Networking.UserIdentification.MKUserID.Initialize(TorvaRa.Networking.UserIdentification.MKUserID.InitMode.RecoverOrCreateNew, null);
        }
    }

    static void OnUserCreateLoadComplete(bool success)
    {
        Debug.Log($"[MinoLioInitializeState] OnUserCreateLoadComplete success? {success}");
        MKUserData.onServerLoadComplete -= OnUserCreateLoadComplete;
        onInitialUserCreation?.Invoke();
    }
}
