using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// This panel simply displays information about whatever KittyAdventure Information it is provided.
/// 
/// It also animates a blinking light in the background.
/// </summary>
public class KittyAdventuresInfoPanel : Panel
{
    [Header("UI Components")]
    [SerializeField]
    private Image lightRays;

    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private Transform[] challengeItems;

    private KittyAdventureEvent kittyAdventureEvent;

    /// <summary>
    /// Make sure the Relevant collectable item is visible to the player.
    /// </summary>
    /// <param name="challengeItem"></param>
    public void ConfigureWithChallengeItem(string challengeItem)
    {
        //// turn everything off
        foreach (Transform transform in challengeItems)
        {
            // Everything is turned off first, so an item that matches no prefix shows nothing
            // rather than a leftover icon.
            transform.gameObject.SetActive(false);
        }

        if (string.IsNullOrEmpty(challengeItem))
        {
            // With no challenge item the panel hides itself, even when it was just shown from
            // OnShow.
            Hide();
            return;
        }

        ConfigureDescription(challengeItem);

        // Matched by prefix and fixed index; challengeItems needs at least four entries in this
        // order, or it throws IndexOutOfRange.
        if (challengeItem.StartsWith("Sock"))
        {
            challengeItems[0].gameObject.SetActive(true);
        }

        if (challengeItem.StartsWith("Frisbee"))
        {
            challengeItems[1].gameObject.SetActive(true);
        }

        if (challengeItem.StartsWith("Toy"))
        {
            challengeItems[2].gameObject.SetActive(true);
        }

        if (challengeItem.StartsWith("Coffee"))
        {
            challengeItems[3].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Configure the panel with a description.
    /// </summary>
    /// <param name="challengeItem">The achievements name as a string like Item001</param>
    public void ConfigureDescription(string challengeItem)
    {
        // The challenge item id is used in the theme-id slot of the item-name term, so item ids
        // must match the translation keys.
        string basicDescription = Translation.Get("KittyAdventures/Challenge/{0}/ItemName/Plural", challengeItem);
        string description = Translation.Get("Panels/KittyAdventuresInfoPanel/Description");

        // Fills the [COLLECTABLE] token with the spaced plural name in the styled font; the font
        // and material names must exist as TMP assets.
        description = description.Replace("[COLLECTABLE]", string.Format("<font=\"TruenoBd SDF\" material=\"TruenoBd SDF Pink Gradient\"><color=\"white\"><b>{0}</b></color></font>", 
            StringHelpers.AddSpacesToSentence(basicDescription, true)));
        
        this.description.text = description;
    }

    public void ShowWithAdventureEvent(KittyAdventureEvent kittyAdventureEvent)
    {
        if (kittyAdventureEvent == null)
        {
            return;
        }

        // Stored before Show so that OnShow can configure from it.
        this.kittyAdventureEvent = kittyAdventureEvent;

        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();

        if (this.kittyAdventureEvent != null)
        {
            this.ConfigureWithChallengeItem(this.kittyAdventureEvent.ChallengeItem);
        }
    }

    protected override void OnHide()
    {
        base.OnHide();
    }

    /// <summary>
    /// Animates the light rays in the background of the panel.
    /// </summary>
    private void Update()
    {
        if (lightRays != null)
        {
            lightRays.transform.Rotate(0.0f, 0.0f, -50.0f * Time.unscaledDeltaTime);
        }
    }

    public override void OnBackPressed()
    {
        Hide();
    }
}
