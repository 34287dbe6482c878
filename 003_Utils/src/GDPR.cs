/*
 * Singleton that keeps the player's GDPR consent flag in MKPlayerPrefs. It reloads the flag on
 * Awake and survives scene loads.
 */
using TorvaRa;
using UnityEngine;

public class GDPR : Singleton<GDPR>
{
    private const string gdprPrefsKey = "PlayerManager_GDPR";

    public bool AcceptedGdpr
    {
        get;
        set;
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        LoadGDPR();
    }

    public bool LoadGDPR()
    {
        // Falls back to false when the key has never been saved.
        AcceptedGdpr = MKPlayerPrefs.GetBool(gdprPrefsKey, false);
        return AcceptedGdpr;
    }

    public void SaveGDPR(bool accept)
    {
        AcceptedGdpr = accept;
        // The in-memory flag and the stored value are updated together and then saved.
        MKPlayerPrefs.SetBool(gdprPrefsKey, accept);
        MKPlayerPrefs.Save(true);
    }
}
