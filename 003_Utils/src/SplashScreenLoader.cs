/*
 * Boot-scene flow. After the splash delay, it waits for the MinoLio loader up to a timeout, then
 * asks for GDPR consent when no choice is stored. It then loads the next scene in the background
 * while showing a percentage. The scene is held back until Play is pressed, which runs the
 * persistent transition overlay and then lets the scene activate.
 */
using TorvaRa;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using KittyKingdom.Buttons;
using TorvaRa.Networking;

public class SplashScreenLoader : MonoBehaviour
{
    public float splashDuration;
    public int nextLevelToLoad;

    [SerializeField]
    private GDPRPanel GDPRPanel;
    [SerializeField]
    private Animator GDPRAnimator;

    [SerializeField]
    private GameObject StartPanel;

    [SerializeField]
    private Animator StartPanelAnimator;


    [SerializeField]
    private TextMeshProUGUI loadingProgress;

    [SerializeField]
    private KittyButton playButton;

    [SerializeField]
    private KittyButton connectButton;

    [SerializeField]
    private Transform connectReward;

    [SerializeField]
    private MinoLioLoader minoLioLoader;

    [SerializeField]
    private InfoPanel infoPanel;

    [SerializeField]
    private KittyButton supportButton;

    [SerializeField]
    private BugInfoPanel bugInfoPanel;

    /// <summary>
    /// Set in LoadSceneIE and later released by StartSceneTransition.
    /// </summary>
    private AsyncOperation levelAsync;
    private bool minolioReady = false;

    private const string gdprPrefsKey = "PlayerManager_GDPR";

    private System.DateTime minoLioProcessingStartTime;
    private System.DateTime minoLioProcessingUpdateTime;
    private bool minolioEarlyExit = true;
    private System.TimeSpan minoLioProcessinUpdateDelay = new System.TimeSpan(0, 0, 2);
    private System.TimeSpan minoLioEarlyExit = new System.TimeSpan(0, 0, 10);


    void Start()
    {
        StartCoroutine(LoadSequence());
    }

    /// <summary>
    /// Reads Android's Build.VERSION.SDK_INT through JNI, so it only works on an Android player.
    /// </summary>
    static int GetSDKInt()
    {
        using (var actClass = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return actClass.GetStatic<int>("SDK_INT");
        }
    }

    IEnumerator LoadSequence()
    {
        yield return new WaitForSeconds(splashDuration);

        // With no MinoLioSettings instance on API level 23, the bug panel is shown and the sequence
        // stops, so no scene is ever loaded.
        if (MinoLioSettings.Instance == null)
        {
            if (GetSDKInt() == 23)
            {
                if (bugInfoPanel != null)
                    bugInfoPanel.gameObject.SetActive(true);

                yield break;
            }
        }

        minoLioProcessingStartTime = System.DateTime.Now;
        minoLioProcessingUpdateTime = System.DateTime.Now;
        minoLioLoader.ProcessMinoLioLoading(MinoLioLoaded);
        // Polled once per frame, and MinoLioLoaded sets the flag. The elapsed time is only checked
        // every 2 s, so a stuck load gives up at the first check after 10 s, around 10 to 12 s in.
        // It then logs an error and continues.
        while (!minolioReady)
        {
            if (System.DateTime.Now - this.minoLioProcessingUpdateTime > minoLioProcessinUpdateDelay)
            {
                minoLioProcessingUpdateTime = System.DateTime.Now;
                System.TimeSpan minoLioNow = System.DateTime.Now - this.minoLioProcessingStartTime;
                if (minoLioNow > this.minoLioEarlyExit)
                {
                    Debug.LogError("minolio timeout: exiting before minoLioReady");
                    break;
                }
            }
            yield return null;
        }

        // A missing key means no consent choice is recorded, and the panel's Accept or Decline
        // then calls GDPRComplete; with the key present, loading starts at once.
        if (!MKPlayerPrefs.HasKey(gdprPrefsKey))
        {
            GDPRPanel.gameObject.SetActive(true);
            GDPRPanel.hideDelegate = GDPRComplete;
        }
        else
        {
            StartCoroutine(LoadSceneIE());
        }
    }

    void MinoLioLoaded()
    {
        this.minolioReady = true;
    }

    /// <summary>
    /// Hides the GDPR panel by animation; LoadSceneIE waits 0.5 s before deactivating it.
    /// </summary>
    void GDPRComplete()
    {
        GDPRAnimator.SetTrigger("Hide");
        StartCoroutine(LoadSceneIE(true));
    }

    IEnumerator LoadSceneIE(bool hidingGDRP = false)
    {
        if (hidingGDRP)
        {
            yield return new WaitForSeconds(0.5f);
            GDPRPanel.gameObject.SetActive(false);
        }
        levelAsync = SceneManager.LoadSceneAsync(nextLevelToLoad);
        // With activation off, Unity's progress stops at 0.9 until activation is allowed, which is
        // why the loop stops there.
        levelAsync.allowSceneActivation = false;

        while (levelAsync.progress < 0.9f)
        {
            // Example: a progress of 0.456 shows "46%"; inside the loop the text tops out at 90%.
            loadingProgress.text = string.Format("{0}%", Mathf.Clamp(levelAsync.progress * 100, 0, 100).ToString("0"));
            // Yielding a bool just waits one frame.
            yield return levelAsync.isDone;
        }

        loadingProgress.text = string.Format("100%");
        yield return new WaitForSeconds(0.2f);
        StartPanel.SetActive(true);

        // ShowFacebookConnectButton is always false, so the connect button and its reward stay
        // hidden.
        connectButton.gameObject.SetActive(this.ShowFacebookConnectButton);
        this.connectReward.gameObject.SetActive(this.CanShowFacebookConnectReward);
    }

    private bool ShowFacebookConnectButton { get { return false; } }
    private bool CanShowFacebookConnectReward { get { return ShowFacebookConnectButton && !MKPlayerPrefs.HasKey("Player_Facebook_FirstLogin"); } }

    public void PlayButtonPressed()
    {
        // Turned off so that a second press cannot start another transition.
        playButton.SetInteractableSilently(false);
        StartCoroutine(StartSceneTransition());
    }

    IEnumerator StartSceneTransition()
    {
        yield return new WaitForEndOfFrame();
        SceneTransitionCanvas.Instance.RunTransition();
        yield return new WaitForSeconds(1.2f);
        // Releases the scene held since LoadSceneIE; the overlay persists across the load and
        // hides itself once the scene has loaded.
        levelAsync.allowSceneActivation = true;
    }

    public void SupportButtonPressed()
    {
        if (infoPanel != null)
        {
            // Toggles the info panel; enabling it runs its OnEnable, which refreshes the user ID.
            infoPanel.gameObject.SetActive(!infoPanel.isActiveAndEnabled);
        }
    }

    void Update()
    {
    }

    public void ConnectToFacebookPressed()
    {
        if (FacebookManager.Instance != null)
        {
            FacebookManager.Instance.LogInToFacebook(false);
        }
    }
}
