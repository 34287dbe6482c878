/*
 * A single player object that persists across scene loads and needs the five player component
 * types beside it. Its first Awake sets up the prefs store and DOTween, records the first play
 * time, and registers a debug reset. It also saves and loads the profile picture as JSON in prefs.
 */
using System;
using UnityEngine;
using TorvaRa;
using DG.Tweening;

[RequireComponent(typeof(PlayerLures))]
[RequireComponent(typeof(PlayerKitties))]
[RequireComponent(typeof(PlayerTreats))]
[RequireComponent(typeof(PlayerCurrency))]
[RequireComponent(typeof(PlayerLevel))]
public class PlayerManager : MonoBehaviour
{
    #region Vars
    public static PlayerManager Instance { get; private set; }

    private const string playerFirstPlayTimePrefs = "PlayerManager_FirstPlayTime";
    private ObservablePref<DateTime> firstPlayTime;

    private const string profilePicturePrefsKey = "PlayerManager_ProfilePicture";
    #endregion

    #region Properties
    public ProfilePicture ProfilePicture { get; set; }
    #endregion

    #region Monobehaviour Functions

    void Awake()
    {
        if (Instance != null)
        {
            // A later copy is destroyed, so the first PlayerManager is kept across scene loads.
            Destroy(gameObject);
            return;
        }

        // Prefs are set up before anything below reads or writes them.
        MKPlayerPrefs.Init();

        Instance = this;
        DontDestroyOnLoad(gameObject);
        DOTween.Init();

        firstPlayTime = new ObservablePrefDateTime(playerFirstPlayTimePrefs, DateTime.Now);
        // Saved at once, so the first play time entry is written on the first Awake.
        firstPlayTime.Save();

        DebugMenu.Instance.SetFunction("Reset", "Reset Data", RemoteDataReplace.ResetAndClearData);
    }

    // Start is called before the first frame update
    void Start()
    {
    }


    #endregion

    #region Public Functions
    public void LoadProfileKitty()
    {
        // With no saved entry, ProfilePicture keeps its current value.
        if (!MKPlayerPrefs.HasKey(profilePicturePrefsKey))
            return;

        string json = MKPlayerPrefs.GetString(profilePicturePrefsKey, string.Empty);
        // JsonHelper works with arrays, so the value is saved as a one-element array and element 0
        // is read back.
        ProfilePicture = JsonHelper.FromJson<ProfilePicture>(json)[0];
    }

    public void SaveProfileKitty()
    {
        string json = JsonHelper.ToJson<ProfilePicture>(new[] { ProfilePicture });
        MKPlayerPrefs.SetString(profilePicturePrefsKey, json);
        MKPlayerPrefs.Save(true);
    }

    #endregion
}
