/*
 * Drives the settings panel. OnShow refreshes every toggle and label from the current stored
 * state: sound, music, GDPR consent, notifications, Facebook profile, version and user ID. Each
 * toggle handler flips its stored setting and then calls the matching Update method, so the icons
 * always follow the saved value. A hidden tap counter, reset on every show, forces user ID
 * initialisation after ten presses.
 */
using TorvaRa;
using TorvaRa.Networking;
using TorvaRa.Networking.UserIdentification;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : Panel
{
    #region Fields

    [SerializeField, Header("Actions")]
    private Image soundOff;

    [SerializeField]
    private Image musicOff;

    [SerializeField]
    private Image notificationsOff;

    [SerializeField]
    private Image notificationsOn;

    [SerializeField]
    private Image gdprOff;

    [SerializeField]
    private Image gdprOn;

    [SerializeField]
    private Image soundIcon;

    [SerializeField]
    private Image musicIcon;

    [SerializeField]
    private ManagedImage facebookProfilePic;

    [SerializeField]
    private GameObject debugButton;

    [SerializeField]
    private GameObject restorePurchasesButton;

    [SerializeField]
    private GameObject facebookConnectButton;

    [SerializeField]
    private TextMeshProUGUI facebookFullName;

    [SerializeField]
    private KittyButton notificationsButton;

    [SerializeField, Header("Privacy Policy")]
    private string privacyPolicyUrl;

    [SerializeField, Header("Version")]
    private TextMeshProUGUI version;

    [SerializeField]
    private TextMeshProUGUI minolioId;

    /// <summary>
    /// Taps on the hidden ID trigger, counted only within one showing of the panel.
    /// </summary>
    private int forceGenerateIDTapCount;

    #endregion

    #region Properties

    /// <summary>
    /// Fixed to false, so OnShow always hides the Facebook connect button.
    /// </summary>
    public bool CanShowFacebookConnectButton => false;

    #endregion

    #region Methods

    protected override void Awake()
    {
        base.Awake();
	}

    protected override void OnShow()
    {
        base.OnShow();

        forceGenerateIDTapCount = 0;

        if (Application.platform == RuntimePlatform.Android)
        {
            // Only Android hides the button; on other platforms it keeps its prefab state.
            restorePurchasesButton.gameObject.SetActive(false);
        }

        facebookConnectButton.SetActive(CanShowFacebookConnectButton);

        // The debug entry is shown in debug builds, in the editor, or when the "MinoLio_Debug" user
        // flag is set, which lets a release build open it too.
        debugButton.SetActive(Debug.isDebugBuild || Application.isEditor || TorvaRa.Networking.UserData.MKUserData.GetBool("MinoLio_Debug", false));

        UpdateSound();
        UpdateMusic();
        UpdateGDPR();
        UpdateNotifications();

        // Profile picture and name are set only for a logged-in user; an empty first name leaves
        // the label's previous text.
        if (FacebookManager.Instance != null && FacebookManager.Instance.IsLoggedIn)
		{
            if (FacebookManager.HasProfilePictureTexture)
            {
                facebookProfilePic.SetSprite(FacebookManager.Instance.ProfilePictureManagedSpriteWrapper);
            }

            if (!string.IsNullOrEmpty(FacebookManager.Instance.FirstName))
			{
                facebookFullName.text = FacebookManager.Instance.FirstName;
			}
		}

        version.text = $"v{Application.version}";

        if (notificationsButton != null)
        {
            // The notifications toggle is usable only after the notifications introduction has
            // been seen.
            notificationsButton.Interactable = NotificationsPanel.HaveNotificationsBeenIntroduced;
        }

		// The ID line is hidden while no user is identified.
		if (MKUserID.CurrentUser == null)
		{
            minolioId.gameObject.SetActive(false);
        }
		else
		{
            minolioId.gameObject.SetActive(true);
            minolioId.text = $"ID: {MKUserID.CurrentUser.userId}";
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    public void OnSoundToggle()
    {
        MKAudioManager.SoundEffectsEnabled = !MKAudioManager.SoundEffectsEnabled;
        UpdateSound();
    }

    public void OnGDPRToggle()
	{
        // Saves the opposite of the stored consent; the icons are then re-read from storage.
        GDPR.Instance.SaveGDPR(!GDPR.Instance.LoadGDPR());
        UpdateGDPR();
	}

    private void UpdateSound()
    {
        soundOff.gameObject.SetActive(!MKAudioManager.SoundEffectsEnabled);
        var soundIconColor = soundIcon.color;
        // When off, the icon drops to half alpha and keeps its colour.
        soundIconColor.a = MKAudioManager.SoundEffectsEnabled ? 1f : 0.5f;
        soundIcon.color = soundIconColor;
    }

    private void UpdateGDPR()
	{
        gdprOff.gameObject.SetActive(!GDPR.Instance.LoadGDPR());
        gdprOn.gameObject.SetActive(GDPR.Instance.LoadGDPR());
    }

    public void OnMusicToggle()
    {
        MKAudioManager.MusicEnabled = !MKAudioManager.MusicEnabled;
        UpdateMusic();
    }

    private void UpdateMusic()
    {
        musicOff.gameObject.SetActive(!MKAudioManager.MusicEnabled);
        var musicIconColor = musicIcon.color;
        musicIconColor.a = MKAudioManager.MusicEnabled ? 1f : 0.5f;
        musicIcon.color = musicIconColor;
    }

    public void OnPrivacyPolicy()
    {
        Application.OpenURL(privacyPolicyUrl);
    }

    public void OnResetData()
    {
        // Only stored preferences are cleared; the panel's icons are not refreshed here.
        MKPlayerPrefs.ClearPrefs();
    }

    public void OnRestorePurchases()
	{
        MKIAPManager.RestorePurchases();
	}

    public void OnDebugPressed()
	{
        DebugMenu.Instance.Show();
        // The settings panel closes once the debug menu opens.
        Hide();
	}

	public void OnSupportPressed()
	{
        PanelManager.Instance.GetPanel<SupportPanel>().Show();
	}

    public void NotificationButtonPressed()
    {
        if (Notifications.Instance.Active)
        {
            Notifications.Instance.DeactivateNotifications();
        }
        else
        {
           Notifications.Instance.ActivateNotifications();
        }
        // The icons are refreshed from the Active value after the change.
        UpdateNotifications();
    }

    private void UpdateNotifications()
    {
        notificationsOff.gameObject.SetActive(!Notifications.Instance.Active);
        notificationsOn.gameObject.SetActive(Notifications.Instance.Active);
    }
    
    public void ForceGenerateUserIdPressed()
    {
        forceGenerateIDTapCount++;

        // Only the tenth tap triggers, because the check is for equality; later taps do nothing
        // until OnShow resets the count.
        if (forceGenerateIDTapCount == 10)
        {
            MinoLioInitializeState.InitOnDemand();
        }
    }
	#endregion
}
