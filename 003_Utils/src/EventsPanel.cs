/*
 * Drives the tile that presents a special event: its title, time remaining, themed background and
 * theme groups. ConfigureWithEvent stores the event and an optional callback, applies the theme
 * and fills in the text. OnSelect later calls that callback and fires the candy story moment.
 * ConfigureForMapPanel is called separately to decide the tile's visibility and whether its
 * KittyButton can be pressed.
 */
using TorvaRa;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventsPanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI eventTitle;
    [SerializeField] private TextMeshProUGUI eventTimeRemaining;
    [SerializeField] private Image panelBackground;

    [SerializeField] List<ThemeUIGroup> themesUIGroups;

    private SpecialEvent specialEvent;
    private SelectionDelegate selectionDelegate;
    private KittyButton button;

    /// <summary>
    /// Replaces a null serialized list with an empty one, so ThemeUIGroup.UpdateThemeUI always
    /// receives a list.
    /// </summary>
    private List<ThemeUIGroup> ThemesUIGroups
    {
        get
        {
            if (themesUIGroups == null)
            {
                themesUIGroups = new List<ThemeUIGroup>();
            }

            return themesUIGroups;
        }
    }

    /// <summary>
    /// The button is looked up on the same GameObject on first use and cached.
    /// </summary>
    private KittyButton Button
    {
        get
        {
            if (button == null)
            {
                button = GetComponent<KittyButton>();
            }

            return button;
        }
    }

    public delegate void SelectionDelegate();

    public void ConfigureWithEvent(SpecialEvent specialEvent, SelectionDelegate selectionDelegate = null)
    {
        // The event must not be null here, since its Title is read before anything else.
        MKLog.Log("Configuring with event: " + specialEvent.Title, "green");
        this.specialEvent = specialEvent;
        this.selectionDelegate = selectionDelegate;

        SpecialEventTheme.SetImageMaterial(panelBackground, this.specialEvent);

        UpdateThemeUI(this.specialEvent);

        // Updating UI text for other items
        UpdateUI();
    }

    private void UpdateThemeUI(SpecialEvent specialEvent)
    {
        ThemeUIGroup.UpdateThemeUI(ThemesUIGroups, specialEvent);
    }

    public void ConfigureForMapPanel(SpecialEvent specialEvent, bool canShow = true)
    {
        if (specialEvent == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // canShow only controls visibility; interactability is still set below even when the tile
        // is hidden.
        gameObject.SetActive(canShow);

        MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();

        // While the map panel's overlay is active, the tile stays pressable regardless of the
        // event's state.
        if (mapPanel != null && mapPanel.Overlay.gameObject.activeInHierarchy)
        {
            Button.Interactable = true;

            return;
        }

        Button.Interactable = IsSpecialEventPanelInteractable(specialEvent);

        return;
    }

    private void UpdateUI()
    {
        if (specialEvent != null)
        {
            eventTitle.text = specialEvent.Title;
            // The remaining time is written once per ConfigureWithEvent call and is not refreshed
            // by this class.
            eventTimeRemaining.text = Utils.Date.TimeFormat(specialEvent.TimeRemaining());
        }
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate();
        }

        StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.Candy);
    }

    private void OnDisable()
    {
    }

    private bool IsSpecialEventPanelInteractable(SpecialEvent specialEventToCheck)
    {
        if (specialEventToCheck == null) return false;
        // The tile is pressable only when the manager allows introducing an event and this event
        // has started.
        return BetterSingleton<SpecialEventManager>.Instance.CanIntroduceSpecialEvent() && specialEventToCheck.IsStarted();
    }
}
