using UnityEngine;

/// <summary>
/// Asks for a store rating once the player reaches minLevel, until they agree to rate.
/// </summary>
public class RateUsPanel : Panel
{
    [SerializeField]
    private int minLevel = 7;

    private const string RATE_PREF = "RateApp_Complete";

    public bool ShowIfPossible()
    {
        //Must be on/above the minimum level
        if (PlayerLevel.Instance.Level.Value >= minLevel)
        {
            var rate = TorvaRa.MKPlayerPrefs.GetBool(RATE_PREF, false);

            //Must not have clicked rate before.
            if (!rate)
            {
                Show();
                return true;
            }
        }

        return false;
    }

    public void OnLaterPressed()
    {
        Hide();
    }

    public void OnSurePressed()
    {
        string url = "market://details?id=com.torvara.kk";
        Application.OpenURL(url);

        //Set clicked to never show again
        TorvaRa.MKPlayerPrefs.SetBool(RATE_PREF, true);

        Hide();
    }

    public override void OnBackPressed()
    {
        //Don't allow back to hide.
    }
}
