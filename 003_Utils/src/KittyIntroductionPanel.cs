/*
 * Shows a one-time introduction for a kitty, with its name, its picture and the location tied to
 * it as a rare cat. IntroduceKitty stops early if the kitty has no id, was already introduced, or
 * its location is not unlocked at the player's level. Otherwise it fills the texts and images and
 * shows the panel. Hiding stores a per-kitty prefs flag so the same kitty is not introduced again.
 * Accepting opens the map panel and zooms to the location.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TorvaRa;

public class KittyIntroductionPanel : Panel
{
    [Header("Components")]
    [SerializeField]
    private Image lightRays;

    [SerializeField]
    private KittyButton closeButton;

    [SerializeField]
    private TextMeshProUGUI titleBack;

    [SerializeField]
    private TextMeshProUGUI titleFront;

    [SerializeField]
    private ManagedImage catImage;

    [SerializeField]
    private TextMeshProUGUI description;

    [SerializeField]
    private ManagedImage locationImage;

    /// <summary>
    /// Joined with the cat id to form the per-kitty flag key, e.g. id "abc" gives
    /// "KittyIntroduction_abc".
    /// </summary>
    private const string PrefsKey = "KittyIntroduction_";
    private CustomKittyAttributes   kitty;
    private LocationItem            location;

    public void IntroduceKitty(CustomKittyAttributes kitty)
    {
        // Stored before the checks because CanIntroduceKitty and OnHide both read it.
        this.kitty = kitty;

        if (kitty == null)
            return;

        if (!CanIntroduceKitty())
            return;

        UpdateLocationDetails();

        // A kitty with no rare-cat location skips the level gate and is shown without location
        // details.
        if (location != null)
        {
            // A null unlock level blocks the introduction, the same as a level that is too high.
            int? unlockAtLevel = LocationManager.Instance.GetUnlockedLevel(location);

            if (unlockAtLevel != null)
            {
                // For example, a location that unlocks at level 10 blocks the panel for a level 9
                // player.
                if (PlayerLevel.Instance.Level < (int)unlockAtLevel)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }

        UpdateCatDetails();

        Show();
    }

    private bool CanIntroduceKitty()
    {
        if (string.IsNullOrEmpty(kitty.catId))
            return false;

        // The flag is written only in OnHide, so a kitty counts as introduced once the panel has
        // been shown and then closed.
        return !MKPlayerPrefs.HasKey(PrefsKey + kitty.catId);
    }

    private void UpdateLocationDetails()
    {
        location = LocationManager.Instance.FindLocationForRareCat(kitty);

        if (location == null)
            return;

        if (description != null)
            description.text = string.Format(Translation.Get("Panels/KittyIntroductionPanel/Description"), location.NameText);

        if (locationImage != null)
            locationImage.SetSprite(location.MapIconSpriteResourcePath(), SpriteManager.TransparentSprite);
    }

    private void UpdateCatDetails()
    {
        if (titleBack != null)
            titleBack.text = kitty.GeneratedOrUserDefinedName;

        if (titleFront != null)
            titleFront.text = kitty.GeneratedOrUserDefinedName;

        if (catImage != null)
            catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, false, SpriteManager.TransparentSprite));
    }

    private void Clear()
    {
        if (catImage != null)
            catImage.SetSpriteAsTransparent();

        if (locationImage != null)
            locationImage.SetSpriteAsTransparent();
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    protected override void OnHide()
    {
        // Marks the shown kitty as introduced, so CanIntroduceKitty rejects it next time.
        MKPlayerPrefs.SetBool(PrefsKey + kitty.catId, true);
        MKPlayerPrefs.Save(true);

        base.OnHide();
    }

    public override void OnBackPressed()
    {
        //Don't allow if buttons are not active.
        if (closeButton.Interactable)
            Hide();
    }

    private void Update()
    {
        // Spins the rays clockwise at 50 degrees per second using unscaled time, so they keep
        // turning when the time scale is slowed or paused.
        if (lightRays != null)
            lightRays.transform.Rotate(0, 0, -50.0f * Time.unscaledDeltaTime);
    }

    public void OnAccept()
    {
        // Without a location there is nothing to point at on the map, so accepting just closes the
        // panel.
        if (location == null)
        {
            Hide();
            return;
        }

        //Switch to map view and focus on this kitty locale.
        var answersPanel = PanelManager.Instance.GetPanel<MapPanel>();
        if (answersPanel != null)
        {
            answersPanel.ShowWithLocation(location);
        }

        // The zoom target is the map location that matches the location item.
        MapManager.Instance.ZoomToLocation(MapManager.Instance.GetMapLocationFromLocationItem(location), false);

        //Hide panel.
        Hide();
    }
}
