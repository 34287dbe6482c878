/*
 * A toggle that mirrors and drives the Facebook login state. A click runs the base click and then
 * logs in or out to match the checked state. OnEnable and every Update call ValidateState, which
 * resets the toggle to the real connection state whenever the two differ.
 */
using UnityEngine;

public class FacebookConnectButton : KittyToggleButton
{
    FacebookManager facebookManager;

    FacebookManager FacebookManager
    {
        get
        {
            if (facebookManager == null)
            {
                // The global:: prefix is needed because this class's FacebookManager property
                // hides the type of the same name.
                facebookManager = global::FacebookManager.Instance;
            }
            return facebookManager;
        }
    }

    public bool IsConnected
    {
        get
        {
            if (FacebookManager == null)
            {
                return false;
            }
            return FacebookManager.IsLoggedIn;
        }
    }

    protected override void OnClick()
    {
        base.OnClick();
        ToggleLogin();
    }

    public void ToggleLogin()
    {
        // Checked and disconnected logs in, and unchecked and connected logs out. Matching states
        // do nothing.
        if (IsChecked)
        {           
            if (!IsConnected)
            {
                LogInToFacebook();
            }
        }
        else
        {
            if (IsConnected)
            {
                LogOutOfFacebook();
            }
        }
    }

    void LogInToFacebook()
    {
        if (FacebookManager != null)
        {
            FacebookManager.LogInToFacebook(true);
        }
    }

    void LogOutOfFacebook()
    {
        if (FacebookManager != null)
        {
            FacebookManager.LogOutOfFacebook();
        }
    }

    protected override void OnEnable()
    {
        // Forcing the state before base.OnEnable shows the real connection state the moment the
        // button appears.
        ValidateState(true);
        base.OnEnable();
    }

    void ValidateState(bool forceCheck = false)
    {
        if (IsConnected != IsChecked || forceCheck)
        {
            SetState(IsConnected);
        }
    }

    void Update()
    {
        ValidateState();
    }
}
