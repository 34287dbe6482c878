/*
 * Panel whose login action starts a Facebook login and closes itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookConnectPanel : Panel
{
    public void LoginPressed()
    {
        FacebookManager.Instance.LogInToFacebook(false);

        Hide();
    }
}
