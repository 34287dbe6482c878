using TorvaRa.Networking.LogIn;
using TorvaRa.Networking.Leaderboard;
using TorvaRa.Networking.UserData;
using TMPro;
using UnityEngine;
using Utils;

/// <summary>
/// Lets the player choose between local and remote user data when they conflict.
/// </summary>
public class ConflictResolverPanel : Panel
{
    [SerializeField]
    private DataSummaryDisplay dataDisplay;
    private DataSummaryDisplay remoteDisplay;

    private MKUserData.ConflictResolutionCallback resolveCallback;

    /// <summary>
    /// Handle a conflict in user data between what we have stored locally, and what the server has.
    /// </summary>
    /// <param name="localData">Local user data.</param>
    /// <param name="remoteData">Remote data (from another cloud source).</param>
    /// <param name="callback">The callback that will handle the conflict.</param>
    public void HandleConflict(MKUserDataCollection localData, MKUserDataCollection remoteData, MKUserData.ConflictResolutionCallback callback)
    {
        //// setup the data displays
        if (dataDisplay != null)
        {
            //// create the remote data display from the other one
            if (remoteDisplay == null)
            {
                // The remote panel is cloned from the local one on first use and reused on later
                // conflicts.
                remoteDisplay = Instantiate(dataDisplay, dataDisplay.transform.parent);
            }

            // Only set when dataDisplay exists; without it the panel never shows and the callback
            // is never invoked.
            resolveCallback = callback;

            //// setup the display
            dataDisplay.Display(true, localData, delegate()
            {
                HandleResolution(ConflictResolutionType.Local);
            });

            remoteDisplay.Display(false, remoteData, delegate()
            {
                HandleResolution(ConflictResolutionType.Remote);
            });

            Show();
            // Moved to the last sibling so it draws above the other panels.
            this.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Handles the players encision of which data to take.
    /// </summary>
    /// <param name="type">The resolution type.</param>
    private void HandleResolution(ConflictResolutionType type)
    {
        // Each choice asks for confirmation first; only the confirm delegate acts on it.
        MessagePanel message = MessagePanel.ShowMessage(MessagePanel.MessageType.AreYouSure, type == ConflictResolutionType.Local ? "MinoLio/UserData/ResolveLocal" : "MinoLio/UserData/ResolveRemote");

        message.SetMessageDelegate(delegate()
        {
            if (type == ConflictResolutionType.Local)
            {
                resolveCallback(ConflictResolutionType.Local);
                // Only the local choice hides the panel here; the remote path leaves it to
                // RemoteDataReplace.
                Hide();
            }
            else
            {
                RemoteDataReplace.ResolveWithRemoteData(resolveCallback);
            }
        });
    }
}
