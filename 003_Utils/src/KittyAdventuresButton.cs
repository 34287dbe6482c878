using TMPro;
using UnityEngine;

/// <summary>
/// KittyAdventuresButton
///
/// To be attached to the main Adventures Button on the left side panel.
/// The button periodically updates its text value to show how long is left in the challenge.
/// </summary>
public class KittyAdventuresButton : KittyButton
{
    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private TextMeshProUGUI remainingTime;

    #region Text Update Logic
    /// <summary>
    /// Counts unscaled seconds so the text keeps ticking while the game is paused through
    /// timeScale.
    /// </summary>
    private float updateTimer = 0.0f;
    private bool IsChallengeQueued
    {
        get
        {
            // The manager may not exist yet, or may already be destroyed; treat that as no queued
            // challenge.
            if (KittyAdventuresManager.Instance == null)
            {
                return false;
            }

            return KittyAdventuresManager.Instance.IsChallengeQueued;
        }
    }

    private string OfflineText
    {
        get
        {
            return Translation.Get("MinoLio/Network/Status/Offline");
        }
    }

    /// <summary>
    /// Shows or hides the description text value on this button.
    /// </summary>
    /// <param name="show">True, show, false hide.</param>
    public void ShowDescription(bool show = true)
    {
        if (this.description == null)
        {
            return;
        }

        this.description.gameObject.SetActive(show);
    }

    /// <summary>
    /// Updates the remaining time text on the left-side panel for KittyAdventures.
    /// </summary>
    private void Update()
    {
        // Refreshes about once per second; the frame that fires does not add its delta, so each
        // interval runs slightly longer than a second.
        if (updateTimer >= 1.0f)
        {
            UpdateTimerText();
            updateTimer = 0.0f;
        }
        else
        {
            updateTimer += Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Updates the current timer text.
    /// </summary>
    private void UpdateTimerText()
    {
        // Like IsChallengeQueued, a missing manager is treated as unavailable.
        if (KittyAdventuresManager.Instance == null || !KittyAdventuresManager.Instance.IsMinoLioAvailable)
        {
            SetRemainingTimeText(OfflineText);
        }
        else if (IsChallengeQueued)
        {
            if (KittyAdventuresManager.Instance.CurrentChallengeStarted)
            {
                SetRemainingTimeText(Utils.Date.TimeFormat(KittyAdventuresManager.Instance.AdventureTimeRemaining));
            }
            else
            {
                SetRemainingTimeText(Utils.Date.TimeFormat(KittyAdventuresManager.Instance.TimeRemainingUntilAdventureStarts));
            }
        }
        else
        {
            // No queued challenge shows the same offline text as having no network.
            SetRemainingTimeText(OfflineText);
        }
    }

    /// <summary>
    /// Update the timer text.
    /// </summary>
    /// <param name="text">The new text.</param>
    private void SetRemainingTimeText(string text)
    {
        // Skips the assignment when the text is unchanged, so TMP does not rebuild its mesh every
        // second for the same string.
        if (string.Compare(remainingTime.text, text) == 0)
        {
            return;
        }

        remainingTime.text = text;
    }

    #endregion Text Update Logic
}
