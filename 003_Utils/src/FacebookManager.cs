/*
 * Keeps one persistent Facebook session for the game. It initializes the SDK on start and from the
 * pause and focus callbacks, and refreshes the access token when the player has opted in and a
 * saved Facebook id exists. After a login or refresh, it fetches the first name, a 128-pixel
 * profile picture and the friend list through Graph API callbacks. The opt-in flag and Facebook id
 * persist in player prefs through observable wrappers, while login state, token and texture live
 * only in memory. A flag, true at start and re-armed by each successful login, lets Update attempt
 * once to link the Facebook account to the MinoLio user id; logging out clears the opt-in and
 * unlinks first.
 */
using UnityEngine;
using System.Collections.Generic;
using Facebook.Unity;
using TorvaRa;
using TorvaRa.Networking.UserIdentification;

public class FacebookManager : MonoBehaviour {

    const string playerFacebookIDPref = "Player_Facebook_ID";
    const string playerFacebookLoginOptInPref = "Player_Facebook_LoginOptIn";
    /// <summary>
    /// Public so other code can test it; AuthCallback grants the first-login coin bonus only while
    /// this key is absent, then writes it.
    /// </summary>
    public const string PlayerFacebookFirstLoginPrefsKey = "Player_Facebook_FirstLogin";

    // Public interface
    public static FacebookManager Instance { get; private set; }
    /// <summary>
    /// Persisted opt-in, set true by LogInToFacebook and false by LogOutOfFacebook; ActivateApp
    /// requires it, together with a saved id, before refreshing the token.
    /// </summary>
    public bool FacebookLoginOptIn {
        get {
            return facebookLoginOptIn.Value;
        }
    }
    /// <summary>
    /// The local flag from the last callback and the SDK's own state must both be true; the SDK is
    /// asked only once it is initialized.
    /// </summary>
    public bool IsLoggedIn {
        get {
            if (!FB.IsInitialized) {
                return false;
            }

            return isLoggedIn == true && FB.IsLoggedIn;
        }
    }
    /// <summary>
    /// Read from player prefs, so it survives restarts even while IsLoggedIn is false until the
    /// token refresh succeeds; it is written only on interactive login.
    /// </summary>
    public string FacebookId {
        get {
            return facebookId.Value;
        }
    }
    /// <summary>
    /// Held only in memory and filled by AuthCallback or TokenRefreshCallback; the MinoLio link and
    /// unlink need it together with FacebookId.
    /// </summary>
    public string FacebookAccessToken {
        get {
            return facebookAccessToken;
        }
    }
    string firstName = string.Empty;
    /// <summary>
    /// Returns empty whenever IsLoggedIn is false, though the field itself is not cleared on
    /// logout.
    /// </summary>
    public string FirstName {
        get {
            if (!IsLoggedIn) {
                return string.Empty;
            }

            return firstName;
        }
    }
    /// <summary>
    /// Static so callers can check before the singleton exists; false with no instance or no
    /// downloaded picture.
    /// </summary>
    public static bool HasProfilePictureTexture {
        get {
            if (Instance == null) {
                return false;
            }
            return Instance.profilePictureTexture != null;
        }
    }
    public Sprite ProfilePicture {
        get {
            // Builds a new Sprite on each read over a fixed 128x128 region, matching the size
            // requested in APICalls, with the pivot at the bottom-left corner (0,0).
            return Sprite.Create(profilePictureTexture, new Rect(0, 0, 128, 128), new Vector2());
        }
    }
    public ManagedSprite.ParameterWrapper ProfilePictureManagedSpriteWrapper {
        get {
            // With no downloaded picture, it falls back to the preloaded transparent sprite, so
            // callers always get a usable wrapper.
            if (HasProfilePictureTexture) {
                return new ManagedSprite.ParameterWrapper(this.ProfilePicture, ManagedSprite.LoadOrigins.Texture, SpriteManager.TransparentSprite);    
            } else {
                return new ManagedSprite.ParameterWrapper(SpriteManager.TransparentSprite, ManagedSprite.LoadOrigins.Preloaded);    
            }


        }
    }
    /// <summary>
    /// Created in Awake and refilled in place by GetFriends, so a reference taken from FriendsList
    /// sees later updates.
    /// </summary>
    List<Friend> friendsList;
    public List<Friend> FriendsList {
        get {
            return friendsList;
        }
    }
    public bool FacebookConnectedToMinoLio {
        get {
            return facebookConnectedToMinoLio;
        }
    }

    // Internal Code
    ObservablePrefBool facebookLoginOptIn = null;
    /// <summary>
    /// Set by the auth and token-refresh callbacks; starts false on every launch.
    /// </summary>
    bool isLoggedIn = false;
    ObservablePref<string> facebookId = null;
    string facebookAccessToken = null;
    Texture2D profilePictureTexture = null;
    /// <summary>
    /// True only after MinoLio confirms the link; cleared only by a successful unlink.
    /// </summary>
    bool facebookConnectedToMinoLio = false;

    /// <summary>
    /// A second instance leaves Instance alone and destroys its own object, so only the first
    /// object is live across scene loads.
    /// </summary>
    void Awake() {
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(this.gameObject);

        // Must exist before any friends callback, which clears and refills it.
        friendsList = new List<Friend>();

        // Instantiate observable properties (using player prefs)
        facebookId = new ObservablePrefString (playerFacebookIDPref, string.Empty);
        // Both prefs are created before FacebookAppActivation, because ActivateApp reads them at
        // once when the SDK is already initialized.
        facebookLoginOptIn = new ObservablePrefBool (playerFacebookLoginOptInPref);

        FacebookAppActivation ();
    }

    /// <summary>
    /// Called with true when the app goes to the background; FacebookAppActivation returns early on
    /// true, so only the unpause reactivates.
    /// </summary>
    void OnApplicationPause(bool pause) {
        FacebookAppActivation (pause);
    }

    /// <summary>
    /// Passes the focus flag as the paused argument, so losing focus (false) reactivates and
    /// gaining focus (true) returns early.
    /// </summary>
    void OnApplicationFocus(bool focus) {
        FacebookAppActivation (focus);
    }

    void FacebookAppActivation(bool paused = false) {
        if (paused) {
            return;
        }

        if (FB.IsInitialized) {
            ActivateApp ();
        } else {
            // InitCallback runs when init finishes; OnHideUnity is called when the SDK shows or
            // hides its own UI over the game.
            FB.Init (InitCallback, OnHideUnity);
        }
    }

    void InitCallback() {
        if (FB.IsInitialized) {
            ActivateApp ();
        } else {
            MKLog.Log (string.Format("Failed to Initialize the Facebook SDK"));
        }
    }

    void ActivateApp(bool refreshToken = true) {
        FB.ActivateApp ();

        // Without a saved id or with the opt-in cleared, no refresh is attempted, so a logged-out
        // player is not prompted.
        if (refreshToken && !string.IsNullOrEmpty(facebookId) && FacebookLoginOptIn) {
            RefreshFacebookLogin ();
        }
    }

    void OnHideUnity(bool isGameShown) {
        // Freezes game time while SDK dialogs cover the game; on return it sets the scale to 1
        // rather than to any earlier value.
        if (!isGameShown) {
            // Pause the game - we want to stop the game/time
            Time.timeScale = 0;
        } else {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    List<string> GetReadPermissions() {
        List<string> permissions = new List<string> ();
        permissions.Add ("public_profile");
        permissions.Add ("email");
        // user_friends backs the /me/friends request made in APICalls.
        permissions.Add ("user_friends");

        return permissions;        
    }

    bool shouldShowNameAndProfilePicturePanels = false;
    public void LogInToFacebook(bool shouldShowNameAndProfilePicturePanel = false) {
        // The panel flag is stored before the dialog opens so the name and picture callbacks can
        // decide whether to show the selection panels; the opt-in is saved even if the login is
        // then cancelled.
        shouldShowNameAndProfilePicturePanels = shouldShowNameAndProfilePicturePanel;
        facebookLoginOptIn.Value = true;
        FB.LogInWithReadPermissions (GetReadPermissions(), AuthCallback);
    }

    public void LogOutOfFacebook() {
        facebookLoginOptIn.Value = false;
        // The unlink is forced, so it is sent even when no link was confirmed. It runs before
        // FB.LogOut because it still needs FB.IsLoggedIn, the id and the token.
        DisconnectFacebookFromMinoLio (true);

        FB.LogOut ();
    }

    void RefreshFacebookLogin() {
        // Used on launch and resume for an opted-in player; the result arrives in
        // TokenRefreshCallback.
        FB.Mobile.RefreshCurrentAccessToken(TokenRefreshCallback);
    }

    // Callback from calls to FB.Mobile.RefreshCurrentAccessToken
    void TokenRefreshCallback(IAccessTokenRefreshResult result) {
        MKLog.Log ("Result: " + (result == null ? "null" : result.Error));
        // The SDK's login state decides the outcome, not the result's error. On success it takes
        // the refreshed token and reloads name, picture and friends, but it neither updates
        // FacebookId nor re-arms the MinoLio link flag.
        if (FB.IsLoggedIn) {
            MKLog.Log ("Refreshed Facebook Login");

            isLoggedIn = true;
            facebookAccessToken = AccessToken.CurrentAccessToken.TokenString;
            APICalls ();
        } else {
            isLoggedIn = false;
            MKLog.Log ("FB is not logged in. Log in.");
        }
    }

    private string LastAuthCallbackResponse {
        get { return this.lastAuthCallbackResponse; }
        set { this.lastAuthCallbackResponse = value; }
    }

    private string lastAuthCallbackResponse = string.Empty;

    protected string Status {
        set { this.status = value; }
        get { return this.status; }
    }

    private string status = string.Empty;

    /// <summary>
    /// Null, error or empty results return false. A cancel returns true here, so AuthCallback's
    /// FB.IsLoggedIn check is what tells a cancel apart. Status and LastAuthCallbackResponse only
    /// hold text for the log.
    /// </summary>
    bool AuthCallBackValidation(ILoginResult result) {
        bool reportAsSuccess = false;

        if (result == null) {
            LastAuthCallbackResponse = "Null Response\n";
            MKLog.Log (LastAuthCallbackResponse);
            return reportAsSuccess;
        } 

        if (!string.IsNullOrEmpty (result.Error)) {
            this.Status = "Error - Check log for details";
            this.LastAuthCallbackResponse = "Error Response:\n" + result.Error;
        } else if (result.Cancelled) {
            this.Status = "Cancelled - Check log for details";
            this.LastAuthCallbackResponse = "Cancelled Response:\n" + result.RawResult;
            reportAsSuccess = true;
        } else if (!string.IsNullOrEmpty(result.RawResult)) {
            this.Status = "Success - Check log for details";
            this.LastAuthCallbackResponse = "Success Response\n";
            reportAsSuccess = true;
        } else {
            this.LastAuthCallbackResponse = "Empty Response\n";
        }
        MKLog.Log (this.LastAuthCallbackResponse);

        return reportAsSuccess;
    }

    /// <summary>
    /// Returns false only when no token is given; otherwise logs each granted permission. It is
    /// called only in debug builds.
    /// </summary>
    bool LogPermissions(AccessToken accessToken) {
        if (accessToken == null) {
            return false;
        }

        foreach (string perm in accessToken.Permissions) {
            MKLog.Log (perm);
        }

        return true;
    }

    /// <summary>
    /// Validates the result, confirms it with the SDK, stores the id and token, fetches profile
    /// data, grants the first-login bonus once, then re-arms and attempts the MinoLio link.
    /// </summary>
    void AuthCallback (ILoginResult result) {
        bool loginConfirmed = AuthCallBackValidation(result);
        if (!loginConfirmed) {
            isLoggedIn = false;
            MKLog.Log ("Facebook Login Attempt Failed");
        } else {
            if (FB.IsLoggedIn) {
                isLoggedIn = true;

                AccessToken token = AccessToken.CurrentAccessToken;
                facebookId.Value = token.UserId;
                facebookAccessToken = token.TokenString;

                if (Debug.isDebugBuild) {
                    LogPermissions (token);    
                }

                APICalls ();

                // HasKey decides, not the stored value: once the key is written, the 7500 soft
                // coins are not granted again.
                if (!MKPlayerPrefs.HasKey(PlayerFacebookFirstLoginPrefsKey)) {
                    PlayerCurrency.Instance.AddCoins(7500, PlayerCurrency.CurrencyTypes.Soft, "fb_login", string.Empty);
                }

                MKPlayerPrefs.SetBool (PlayerFacebookFirstLoginPrefsKey, true);
            } else {
                isLoggedIn = false;
                MKLog.Log ("User cancelled login");
            }
        }

        if (isLoggedIn) {
            // The reset re-arms the flag that an earlier attempt or a logout cleared, so each
            // successful login tries the link again.
            ConnectFacebookToMinoLio (true);
        }
    }

    void APICalls() {
        // These three requests complete independently and in any order; both the name and picture
        // handlers run the panel check, so whichever arrives later sees the other's data.
        FB.API("/me?fields=first_name", HttpMethod.GET, SetFirstName);
        FB.API("/me/picture?type=square&height=128&width=128", HttpMethod.GET, SetProfilePic);
        FB.API("/me/friends", HttpMethod.GET, GetFriends);
    }

    /// <summary>
    /// Logs and returns false for a null result or a non-empty error; cancelled results pass, and
    /// each caller handles them.
    /// </summary>
    bool ValidateAPICallResult(IResult result, string caller) {
        if (result == null) {
            MKLog.Log(string.Format("{0}: NoResult", caller));
            return false;
        }

        if (!string.IsNullOrEmpty (result.Error)) {
            MKLog.Log(string.Format("{0}: {1}", caller, result.Error));
            return false;
        }

        return true;
    }

    void SetFirstName(IResult result) {
        const string callerName = "first_name";
        bool validation = ValidateAPICallResult (result, callerName);
        if (!validation) {
            return;
        }

        if (result.Cancelled) {
            MKLog.Log (string.Format("Request for '{0}' Cancelled", callerName));
            MKLog.Log(result.RawResult);
        } else {
            if (result.ResultDictionary == null) {

                firstName = string.Empty;
                MKLog.Log (string.Format("Request for '{0}' Successful", callerName));
                MKLog.Log (string.Format("ResultDictionary is null. Unable to get '{0}'", callerName));
            } else {
                // A non-string value yields null through the as cast.
                firstName = result.ResultDictionary["first_name"] as string;

                ShowUsernameAndProfileImageSelectionPanels ();
            }
        }
    }

    /// <summary>
    /// Returns true only when the panel manager exists and holds the panel, so the caller can keep
    /// its flag set and retry later.
    /// </summary>
    bool ShowNameSelectionPanel() {
        if (PanelManager.Instance == null) {
            return false;
        }

        NameSelectionPanel panel = PanelManager.Instance.GetPanel<NameSelectionPanel> ();
        if (panel == null) {
            return false;
        }

        panel.Show ();

        return true;
    }

    bool ShowProfilePicturePanel() {
        if (PanelManager.Instance == null) {
            return false;
        }

        ProfileImageSelectorPanel panel = PanelManager.Instance.GetPanel<ProfileImageSelectorPanel> ();
        if (panel == null) {
            return false;
        }

        panel.Show ();

        return true;
    }

    void SetProfilePic(IGraphResult result) {
        const string callerName = "profilePic";
        bool validation = ValidateAPICallResult (result, callerName);
        if (!validation) {
            return;
        }

        if (result.Cancelled) {
            MKLog.Log(string.Format("Request for '{0}' Cancelled", callerName));
            MKLog.Log(result.RawResult);
        } else {
            if (result.Texture == null) {
                if (profilePictureTexture != null) {
                    // The previous texture is destroyed before its reference is dropped, so its
                    // native memory is released.
                    Destroy(profilePictureTexture);
                }
                profilePictureTexture = null;
                MKLog.Log (string.Format("Texture is null. Unable to get '{0}'", callerName));
            } else {
                MKLog.Log (string.Format("Request for '{0}' Successful", callerName));
                profilePictureTexture = result.Texture;
            }

            // Runs after both outcomes, unlike SetFirstName, which checks the panels only when a
            // name dictionary came back.
            ShowUsernameAndProfileImageSelectionPanels ();
        }
    }

    void GetFriends(IResult result) {
        const string callerName = "friendsList";
        bool validation = ValidateAPICallResult(result, callerName);
        if (!validation) {
            return;
        }

        if (result.Cancelled) {
            MKLog.Log(string.Format("Request for '{0}' Cancelled", callerName));
            MKLog.Log(result.RawResult);
        } else {
            if (result.RawResult == null) {
                MKLog.Log (string.Format("Request for '{0}' Successful", callerName));
                MKLog.Log (string.Format("RawResult is null. Unable to get '{0}'", callerName));
            } else {
                // The list is refilled on each refresh or login. Only the first page under "data" is read.
                var dict = Facebook.MiniJSON.Json.Deserialize (result.RawResult) as Dictionary<string, object>;
                // Expects a data array of objects with name and id. Each entry becomes a Friend,
                // which starts its own picture request.
                List<object> friendsList = (List<object>) dict ["data"];
                this.friendsList.Clear();
                string friendName;
                string friendId;
                foreach (var friend in friendsList) {
                    friendName = (friend as Dictionary<string, object>)["name"] as string;
                    friendId = (friend as Dictionary<string, object>)["id"] as string;
                    this.friendsList.Add(new Friend(friendName, friendId));
                }
            }
        }
    }

    public void ShowFriendInvite() {
        // Only the message is given and the remaining arguments are null; the callback only logs
        // the raw result.
        FB.AppRequest(
            "Come play this great game!"
            , null
            , null
            , null
            , null
            , null
            , null
            , delegate(IAppRequestResult result) {
                MKLog.Log(result.RawResult);
                return;
            }
        );
    }

    static FacebookDelegate<IAppRequestResult> acc;

    bool tryConnectFacebookToMinoLio = true;
    /// <summary>
    /// Runs every frame from Update but does work only while tryConnectFacebookToMinoLio is true. The
    /// flag is cleared as the link is sent, so one request is in flight, and a failed link is not
    /// retried until the next login.
    /// </summary>
    void ConnectFacebookToMinoLio(bool reset = false, bool ignoreFacebookLogin = false) {
        // Only AuthCallback passes reset; Update calls with the defaults.
        if (reset) {
            tryConnectFacebookToMinoLio = true;
        }

        // With no user id yet, the flag stays set, so Update retries on later frames.
        if (Instance == null || MKUserID.CurrentUser == null) {
            return;
        }

        if (tryConnectFacebookToMinoLio == false) {
            return;
        }

        if (FB.IsLoggedIn || ignoreFacebookLogin) {
            // If either the id or the token is empty, the flag stays set and the next frame
            // retries.
            if (!string.IsNullOrEmpty (FacebookId) && !string.IsNullOrEmpty (FacebookAccessToken)) {
                tryConnectFacebookToMinoLio = false;
                MKUserID.ConnectFacebook (FacebookId, FacebookAccessToken, delegate(bool success) {
                    if (success) {
                        MKLog.Log ("[MinoLio] MinoLio FB connection succeeded.");
                    } else {
                        MKLog.Log ("[MinoLio] MinoLio FB connection failed.");
                    }

                    facebookConnectedToMinoLio = success;
                    tryConnectFacebookToMinoLio = false;
                });                
            }
        }
    }

    /// <summary>
    /// Clears the retry flag first so Update cannot relink during or after the unlink. Without
    /// force, it unlinks only a confirmed link. facebookConnectedToMinoLio stays true if the unlink
    /// fails.
    /// </summary>
    void DisconnectFacebookFromMinoLio(bool force = false, bool ignoreFacebookLogin = false) {
        tryConnectFacebookToMinoLio = false;

        if (Instance == null || MKUserID.CurrentUser == null) {
            MKLog.Log (string.Format("{0}\n{1}\n{2}"
                , "Unable to disconnect MinoLio from Facebook"
                , Instance != null ? string.Empty : string.Concat("FacebookManager ", Instance, " not ready.")
                , MKUserID.CurrentUser != null ? string.Empty : string.Concat("MKUserID.CurrentUser", MKUserID.CurrentUser, " not ready.")
                ));
            return;
        }

        if (FB.IsLoggedIn || ignoreFacebookLogin) {
            if (!string.IsNullOrEmpty (FacebookId) && !string.IsNullOrEmpty (FacebookAccessToken)) {
                if (facebookConnectedToMinoLio || force) {
                    MKUserID.DisconnectFacebook (FacebookId, FacebookAccessToken, delegate(bool success) {
                        if (success) {
                            facebookConnectedToMinoLio = false;
                        } else {
                            MKLog.Log ("Failed to Disconnect MinoLio and Facebook");
                        }
                    });
                }
            }
        }
    }

    void Update() {
        // Work happens only while the link flag is set; otherwise the call returns after its
        // checks.
        ConnectFacebookToMinoLio ();
    }

    void ShowUsernameAndProfileImageSelectionPanels() {
        // Set only by a login that asked for the panels.
        if (!shouldShowNameAndProfilePicturePanels) {
            return;
        }

        // Proceeds only when the name came back empty.
        if (!string.IsNullOrEmpty (FirstName) || ProfilePicture == null) {
            return;
        }

        bool shownPanel = ShowProfilePicturePanel ();

        // The name panel is tried only after the picture panel was shown. The flag clears once
        // both were shown, so later callbacks do nothing.
        if (shownPanel && ShowNameSelectionPanel()) {
            shouldShowNameAndProfilePicturePanels = false;
        }
    }

}
