/*
 * Shows one collectible card, filling its title, art, overlay, background colour and a count badge
 * from a KittyCard. Configure stores the card, index and selection callback and hides the badge,
 * then calls UpdateCardUI. UpdateCardUI paints the base look and then runs InventoryView and
 * RevealView in that order, and each of them can overwrite what came before. The owned and found
 * flags set along the way decide whether Update spins the light rays and whether the unowned mask
 * shows. OnSelect and OnInspect pass the stored index to callbacks, and OnDestroy clears those
 * callbacks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KittyCardCell : MonoBehaviour
{

    [SerializeField]
    private KittyCardManager.KittyCardType cardType;
    [SerializeField]
    private Image background;
    [SerializeField]
    private Image lightRays;
    [SerializeField]
    private ManagedImage cardImage;
    [SerializeField]
    private ManagedImage overlay;
    [SerializeField]
    private TextMeshProUGUI cardTitle;
    [SerializeField]
    private Transform banner;
    [SerializeField]
    private Transform notification;
    [SerializeField]
    private TextMeshProUGUI notificationCount;

    /// <summary>
    /// While this is null, OnSelect does nothing; ConfigureBlank and Configure both replace it,
    /// with null by default.
    /// </summary>
    private SelectionDelegate selectionDelegate;
    public delegate void SelectionDelegate(int index, KittyCard card);
    private InspectionDelegate inspectionDelegate;
    public delegate void InspectionDelegate(int index);
    private KittyCard kittyCard;
    private int index;
    [SerializeField]
    private Image unownedMask;
    [SerializeField]
    private bool owned;
    [SerializeField]
    private bool found;

    private KittyButton kittyButton;

    private bool spinningLightRays = true;

    public KittyCardManager.KittyCardType CardType { get { return cardType; } }
    public bool IsRare { get; private set; }

    /// <summary>
    /// The badge is hidden first because UpdateCardUI only turns it on, so a reused cell drops a
    /// stale count. The default cardCountOverride of -1 makes RevealView do nothing.
    /// </summary>
    public void Configure(KittyCard kittyCard, int index, bool small, SelectionDelegate selectionDelegate = null, bool shownInInventory = false, int cardCountOverride = -1, bool noCardsLeft = false)
    {
        this.kittyCard = kittyCard;
        this.index = index;
        this.selectionDelegate = selectionDelegate;

        if (notification != null)
        {
            notification.gameObject.SetActive(false);
        }
        if (notificationCount != null)
        {
            notificationCount.gameObject.SetActive(false);
        }

        UpdateCardUI(kittyCard, small, shownInInventory, cardCountOverride, noCardsLeft);
    }

    /// <summary>
    /// Leaves kittyCard and index as they were, so OnSelect passes whatever was stored before; on a
    /// fresh cell that is null and 0.
    /// </summary>
    public void ConfigureBlank(SelectionDelegate selectionDelegate = null)
    {
        this.selectionDelegate = selectionDelegate;
        if (cardTitle != null)
        {
            cardTitle.text = Translation.Get("Panels/Common/Term/None");
        }
        if (overlay != null)
        {
            overlay.SetSprite("KittyCards/Card_GreenBack", null);
            overlay.preserveAspect = true;
        }
        if (notification != null)
        {
            notification.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// InventoryView and RevealView read the stored kittyCard field, not this parameter, so a
    /// direct call with a different card mixes the two.
    /// </summary>
    public void UpdateCardUI(KittyCard kittyCard, bool small, bool shownInInventory = false, int cardCountOverride = -1, bool noCardsLeft = false)
    {
        if (cardTitle != null)
        {
            cardTitle.text = kittyCard.DisplayName;
        }
        if (cardImage != null)
        {
            cardImage.SetSprite(ManagedSprite.GetParameterWrapper(kittyCard, false, false, false, false, null));
            cardImage.preserveAspect = true;
        }
        if (overlay != null)
        {
            overlay.SetSprite(ManagedSprite.GetParameterWrapper(kittyCard, true, small, false, false, null));
            overlay.type = Image.Type.Sliced;
        }
        if (background != null)
        {
            background.color = KittyCardManager.Instance.GetColourForCardType(kittyCard);
        }
        // The badge turns on only for duplicates: a count of 3 shows "3", while 0 or 1 leaves it
        // hidden as Configure set it.
        int count = KittyCard.OwnedCount(kittyCard);
        if (count > 1)
        {
            if (notification != null)
            {
                notification.gameObject.SetActive(true);
            }
            if (notificationCount != null)
            {
                notificationCount.text = string.Format("{0}", count);
                notificationCount.gameObject.SetActive(true);
            }
        }

        // These flags feed InventoryView and the light-ray spin.
        owned = KittyCard.Owned(kittyCard);

        found = KittyCard.HasBeenFound(kittyCard);

        InventoryView(small, shownInInventory);

        RevealView(small, cardCountOverride);
    }

    /// <summary>
    /// Runs only for inventory display. Unlike UpdateCardUI it uses cardTitle, cardImage, overlay
    /// and background without null checks, so inventory cells must have them assigned.
    /// </summary>
    private void InventoryView(bool small, bool shownInInventory = false)
    {
        if (!shownInInventory)
        {
            return;
        }

        // An unfound card gets a generic translated title and the UnknownCard's colour, so its
        // identity stays hidden.
        cardTitle.text = found ? kittyCard.DisplayName : Translation.Get("Cats/UnknownCard");
        spinningLightRays = owned;
        if (unownedMask != null)
        {
            // The mask shows only for a card that is found but not owned.
            unownedMask.gameObject.SetActive(found && !owned);
        }
        // Found and unfound cards tint the card image with different hex strings.
        string fallbackColour = found ? "FFFFFFFFF" : "000000FF";
        cardImage.color = Utils.Colours.NormaliseColour(Utils.Colours.HexToColour(fallbackColour));
        overlay.SetSprite(ManagedSprite.GetParameterWrapper(kittyCard, true, small, true, found, null));
        overlay.type = Image.Type.Sliced;
        background.color = KittyCardManager.Instance.GetColourForCardType(found ? kittyCard : KittyCardManager.Instance.UnknownCard);
        int count = KittyCard.OwnedCount(kittyCard);
        // Here the badge follows found rather than count > 1, so a found card shows even a count
        // of 0 or 1.
        if (notification != null)
        {
            notification.gameObject.SetActive(found);
        }
        if (notificationCount != null)
        {
            notificationCount.text = string.Format("{0}", count);
            notificationCount.gameObject.SetActive(found);
        }

        if (kittyButton == null)
        {
            kittyButton = GetComponent<KittyButton>();
        }
        if (kittyButton != null)
        {
            // Only owned cards can be pressed in the inventory.
            kittyButton.Interactable = KittyCard.Owned(kittyCard);
        }
    }

    /// <summary>
    /// A positive cardCount forces owned and found to true and repaints the cell as an owned card
    /// showing that number instead of OwnedCount; for example, an override of 2 shows "2". 0 or the
    /// default -1 leaves everything as it is.
    /// </summary>
    private void RevealView(bool small, int cardCount = -1)
    {
        if (cardCount > 0)
        {
            owned = true;
            found = true;

            cardTitle.text = found ? kittyCard.DisplayName : Translation.Get("Cats/UnknownCard");
            spinningLightRays = owned;
            if (unownedMask != null)
            {
                unownedMask.gameObject.SetActive(found && !owned);
            }
            string fallbackColour = found ? "FFFFFFFFF" : "000000FF";
            cardImage.color = Utils.Colours.NormaliseColour(Utils.Colours.HexToColour(fallbackColour));
            overlay.SetSprite(ManagedSprite.GetParameterWrapper(kittyCard, true, small, true, found, null));
            overlay.type = Image.Type.Sliced;
            background.color = KittyCardManager.Instance.GetColourForCardType(found ? kittyCard : KittyCardManager.Instance.UnknownCard);

            int count = cardCount;
            if (notification != null)
            {
                notification.gameObject.SetActive(found);
            }
            if (notificationCount != null)
            {
                notificationCount.text = string.Format("{0}", count);
                notificationCount.gameObject.SetActive(found);
            }
        }
    }

    public void ShowBanner(bool show = true)
    {
        if (banner != null)
        {
            banner.gameObject.SetActive(show);
        }
    }

    public void SetInspectionDelegate(InspectionDelegate inspectionDelegate = null)
    {
        this.inspectionDelegate = inspectionDelegate;
    }

    /// <summary>
    /// Turns the rays 50 degrees per second, clockwise, on unscaled time, so they keep turning
    /// while Time.timeScale is 0.
    /// </summary>
    private void Update()
    {
        if (lightRays != null & spinningLightRays)
        {
            lightRays.transform.Rotate(0f, 0f, -50f * Time.unscaledDeltaTime);
        }
    }

    public void OnSelect()
    {
        if (selectionDelegate != null)
        {
            selectionDelegate.Invoke(index, kittyCard);
        }
    }

    public void OnInspect()
    {
        if (inspectionDelegate != null)
        {
            inspectionDelegate.Invoke(index);
        }
    }

    /// <summary>
    /// Drops the callbacks so the destroyed cell keeps no references to its listeners.
    /// </summary>
    private void OnDestroy()
    {
        selectionDelegate = null;
        inspectionDelegate = null;
    }
}
