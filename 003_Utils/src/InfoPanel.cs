/*
 * Support info panel. On every enable it reads the stored user ID from PlayerPrefs and shows it,
 * or a translated unregistered text. The email button builds a mailto URL carrying the app
 * version, the user ID and a translated request, and opens it with Application.OpenURL.
 */
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanel : MonoBehaviour
{
    private const string supportEmail = "support@studio.example";
    private const string supportSubject = "KK Technical Support Issue";

    [SerializeField]
    private GameObject userIDObject;
    [SerializeField]
    private TextMeshProUGUI userIDText;

    /// <summary>
    /// Filled as a side effect of GetUserID during OnEnable; the email body reads this field rather
    /// than reading PlayerPrefs again.
    /// </summary>
    private string userID = string.Empty;

    void OnEnable()
    {
        DisplayInformation();
    }

    void DisplayInformation()
    {
        bool hasUserID = this.CanShowUserID();

        if (hasUserID)
        {
            this.userIDText.text = userID;
        }
        else
        {
            this.userIDText.text = Translation.Get("Panels/InfoPanel/Unregistered");
        }
    }

    public void EmailSupportPressed()
    {
        ConstructSupportEmail();
    }

    public void ClosePressed()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns empty when no recipient is given; subject and body are escaped before they are
    /// inserted.
    /// </summary>
    private string ConstructMailToURL(string mailto, string subject = "", string body = "")
    {
        if (string.IsNullOrEmpty(mailto))
            return string.Empty;

        string mailURL = string.Format("mailto:{0}?subject={1}&body={2}", mailto, MyEscapeURL(subject), MyEscapeURL(body));
        Debug.Log(mailURL);

        return mailURL;
    }

    void ConstructSupportEmail()
    {
        string subject = supportSubject;

        string body = string.Empty;

        body += string.Format("Application Version: {0}\n", Application.version);

        if(!string.IsNullOrEmpty(userID))
        {
            body += string.Format("User ID: {0}\n", userID);
        }
        else
        {
            body += string.Format("User ID: UNREGISTERED\n", userID);
        }

        body += string.Format("{0}\n", Translation.Get("Panels/InfoPanel/TechnicalIssueInformationRequest"));

        body += string.Format("Issue Description: \n");

        Application.OpenURL(ConstructMailToURL(supportEmail, subject, body));
    }

    bool CanShowUserID()
    {
        userID = GetUserID();

        return !string.IsNullOrEmpty(userID);
    }

    /// <summary>
    /// Writes the field only when the key exists and otherwise returns empty; CanShowUserID then
    /// stores the returned value, which clears the field when the key is missing.
    /// </summary>
    string GetUserID()
    {
        if (PlayerPrefs.HasKey("MinoLio_UserID"))
        {
            userID = PlayerPrefs.GetString("MinoLio_UserID", string.Empty);

            return userID;
        }
        return string.Empty;
    }

    private string MyEscapeURL(string url)
    {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
