/*
 * Shows an inventory shop panel styled for the current special event. On show it applies the
 * event's theme. For a Christmas event that meets the level requirements, it hides the map panel's
 * gift box progress bar and can show its own. On hide it decides whether the map's bar comes back.
 * ShowWithSelectedItem queues a one-shot callback that selects an item's cell once the panel has
 * shown, and Update refreshes the remaining-time text and candy bar visibility every half second.
 */
using System.Collections.Generic;
using UnityEngine;

public class CandyStorePanel : InventoryShopBasePanel
{
    /// <summary>
    /// Item to select after the next show; set by ShowWithSelectedItem and cleared by
    /// ShownWithItem.
    /// </summary>
    private ShopItem showWithItemItem;

    [SerializeField]
    private TMPro.TextMeshProUGUI timeRemaining;

    [UnityEngine.SerializeField]
    public GameObject miniGiftBoxes;

    [Header("Special Event")]
    [SerializeField]
    private UnityEngine.UI.Image panelBackground;

    [SerializeField]
    private List<ThemeUIGroup> themesUIGroups;

    [SerializeField]
    private GiftBoxProgressBar giftBoxProgressBar;

    [SerializeField]
    private CandyBar candyBar;

    /// <summary>
    /// Seconds of unscaled time since the last Update refresh; reset to zero once it reaches half a
    /// second.
    /// </summary>
    private float candyPanelUpdateTimer;

    public bool CanHideMapPanel { get; set; }

    /// <summary>
    /// Creates an empty list when the serialized list is null, so ThemeUIGroup.UpdateThemeUI never
    /// receives null from this getter.
    /// </summary>
    private List<ThemeUIGroup> ThemesUIGroups
    {
        get
        {
            if(themesUIGroups == null)
            {
                themesUIGroups = new List<ThemeUIGroup>();
            }
            return themesUIGroups;
        }
    }

    public GiftBoxProgressBar GiftBoxProgressBar
    {
        get { return giftBoxProgressBar; }
    }

    private SpecialEvent specialEvent;

    public void ShowWithSelectedItem(ShopItem item)
    {
        showWithItemItem = item;
        // The handler removes itself after one run, so each call selects an item only on the show
        // it triggers.
        onShowDelegate += ShownWithItem;
        Show();
    }

    protected override void OnShow()
    {
        base.OnShow();
        specialEvent = SpecialEventManager.CurrentSpecialEvent;
        UpdateThemeUI(specialEvent);

        if( SpecialEventManager.SpecialEventHasReachedMinimumLevelRequirements( specialEvent ) && specialEvent.EventCategory == SpecialEventManager.EventCategory.Christmas )
        {
            MapPanel mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            mapPanel.GiftBoxProgressBar.gameObject.SetActive( false );
            if( SpecialEventManager.CanShowGiftBoxProgressBar )
            {
                giftBoxProgressBar.gameObject.SetActive( true );
                // The shifts place the particles at a quarter of the screen width and half its
                // height, e.g. 1920x1080 gives (480, 540).
                giftBoxProgressBar.ParticlePos = new Vector3( Screen.width >> 2, Screen.height >> 1 );
                giftBoxProgressBar.Configure();
            }
        }

        titleText.text = currentInventoryCategoryContainer.ContainerTitle;
    }

    private void ShownWithItem()
    {
        // Exact type comparison, so subclasses of ShopFurnitureItem are not selected; the stored
        // item is cleared either way.
        if( showWithItemItem.GetType() == typeof( ShopFurnitureItem ) )
        {
            var inventoryShopPanelCell = ( (CandyStoreItemsContainer)CurrentInventoryCategoryContainer ).GetCellForItem( showWithItemItem );
            if( inventoryShopPanelCell != null )
            {
                inventoryShopPanelCell.Interactable = true;
                inventoryShopPanelCell.OnCellSelected();
            }
        }
        showWithItemItem = null;
        onShowDelegate -= ShownWithItem;
    }

    protected override void OnHide()
    {
        // One-shot: the flag is cleared after hiding the map panel, so it must be set again before
        // each hide that should close the map.
        if( CanHideMapPanel )
        {
            Singleton<PanelManager>.Instance.HidePanel( typeof( MapPanel ) );
            CanHideMapPanel = false;
        }
        if( SpecialEventManager.CanShowGiftBoxProgressBar )
        {
            var mapPanel = Singleton<PanelManager>.Instance.GetPanel<MapPanel>();
            // The map's bar stays hidden while the island map is active or a location is set, and
            // is shown otherwise.
            if( mapPanel.IslandMap.gameObject.activeInHierarchy || mapPanel.Location != null )
            {
                mapPanel.GiftBoxProgressBar.gameObject.SetActive( false );
            }
            else
            {
                mapPanel.GiftBoxProgressBar.gameObject.SetActive( true );
            }
        }
        base.OnHide();
    }

    void Update()
    {
        // Refreshes at most every half second; unscaled time keeps the countdown moving even when
        // Time.timeScale is zero.
        if( candyPanelUpdateTimer >= 0.5f )
        {
            specialEvent = SpecialEventManager.CurrentSpecialEvent;
            if( specialEvent != null )
            {
                timeRemaining.text = string.Format( "{0} {1}", Translation.Get( "Panels/Common/Term/TimeRemainingText" ), Utils.Date.TimeFormat( specialEvent.TimeRemaining() ) );
                candyBar.gameObject.SetActive( specialEvent.IsStarted() );
            }
            candyPanelUpdateTimer = 0;
        }
        else
        {
            candyPanelUpdateTimer += Time.unscaledDeltaTime;
        }
    }

    private void UpdateThemeUI(SpecialEvent specialEvent)
    {
        SpecialEventTheme.SetImageMaterial( panelBackground, specialEvent );
        ThemeUIGroup.UpdateThemeUI( ThemesUIGroups, specialEvent );
    }
}
