/*
 * Renders one entry of a cat collection list. Configure stores the cat's attributes and list index
 * and hides the lock, unlock-level, badge and multiplier widgets. It then sets the cat sprite and
 * turns the home, exploring, multiplier and rewards-badge widgets back on from the attributes and
 * the cat's KittyManager item. OnSelection later hands the stored attributes and index to the
 * delegate registered through SetSelectionDelegate and plays a sound, so Configure must run before
 * a tap for the callback to receive real data.
 */
using Newtonsoft.Json.Linq;
using SGS.Entities;
using SGS.Models;
using SGS.Models.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using UnityEngine.UI;
using static CustomKittyAttributes;

/// <summary>
/// A cell within our CollectionPanel List.
/// </summary>
public class CollectionCell : MonoBehaviour
{
    [SerializeField]
    private ManagedImage catImage;

    [SerializeField]
    private TMPro.TextMeshProUGUI newCat;

    [SerializeField]
    private Image lockImage;

    [SerializeField]
    private TMPro.TextMeshProUGUI unlockLevel;

    [SerializeField]
    private Image homeImage;

    [SerializeField]
    private Image exploringImage;

    [SerializeField]
    private Image multiplierImage;

    [SerializeField]
    private TMPro.TextMeshProUGUI multiplier;

    [SerializeField]
    private RewardsBadge rewardsBadge;

    [SerializeField]
    private TMPro.TextMeshProUGUI catLevel;

    [SerializeField]
    private CustomKittyAttributes attributes;

    /// <summary>
    /// The callback receives the attributes and index stored by the most recent Configure call.
    /// </summary>
    public delegate void OnSelectionDelegate(CustomKittyAttributes attributes, int index);
    public OnSelectionDelegate selectionDelegate;


    // Define the getter to access the private field
    public CustomKittyAttributes Attributes
    {
        get { return attributes; }
    }

    /// <summary>
    /// The cell's position in its list, set by Configure and passed back unchanged on selection.
    /// </summary>
    public int Index
    {
        get; set;
    }

    /// <summary>
    /// Sets the delegate to execute when we press the cell.
    /// </summary>
    /// <param name="selectionDelegate"></param>
    public void SetSelectionDelegate(OnSelectionDelegate selectionDelegate)
    {
        this.selectionDelegate = selectionDelegate;
    }

    public void Configure(CustomKittyAttributes attributes, int index)
    {
        this.attributes = attributes;
        this.Index = index;
        // Hidden up front so each Configure starts from the same state; the badge is turned back
        // on below only for purchasable cats.
        lockImage.gameObject.SetActive(false);
        unlockLevel.gameObject.SetActive(false);
        rewardsBadge.gameObject.SetActive(false);

        catImage.SetSprite(ManagedSprite.GetParameterWrapper(attributes, true, SpriteManager.TransparentSprite));

        // The home icon needs the cat to be both owned and placed, while the exploring icon
        // follows the exploring flag alone.
        homeImage.gameObject.SetActive(attributes.owned && attributes.placed);
        exploringImage.gameObject.SetActive(attributes.exploring);

        multiplierImage.gameObject.SetActive(false);
        multiplier.gameObject.SetActive(false);

        // The multiplier appears only for non-Common cats that have a KittyManager item and are in
        // the player's collection, and ShowMultiplierUI still hides it when the value is zero or
        // less.
        if (attributes.rarity != KittyController.Rarity.Common)
        {
            KittyItem item = KittyManager.Instance.GetKittyItem(attributes.catId);
            if (item != null && PlayerKitties.Instance.CatCollection.Contains(attributes))
            {
                ShowMultiplierUI(item);
            }
        }

        // Setup RewardsBadge
        KittyItem kittyToCheck = KittyManager.Instance.GetKittyItem(attributes.catId);
        // The item is looked up again, independently of the rarity check, so a Common cat can
        // still get the badge when it is purchasable; the badge value is fixed at 2.
        if (kittyToCheck != null && kittyToCheck.Purchasable)
        {
            rewardsBadge.gameObject.SetActive(true);
            rewardsBadge.SetMultiplier(2);
        }

    }

    private void ShowMultiplierUI(KittyItem kitty)
    {
        // Example: a Multiplier of 15 shows "+15%", while 0 hides both widgets and leaves the
        // hidden text as "0%".
        bool show = kitty.Multiplier > 0;
        multiplierImage.gameObject.SetActive(show);
        multiplier.gameObject.SetActive(show);
        multiplier.text = show ? string.Format("+{0}%", kitty.Multiplier) : "0%";
    }

    /// <summary>
    /// Selecting our entry. Calls the selectionDelegate and executes the delegate set by the Panel.
    /// </summary>
    public void OnSelection()
    {
        // Null-conditional invoke: with no delegate registered, nothing is called but the sound
        // still plays.
        selectionDelegate?.Invoke(attributes, Index);
        TorvaRa.MKAudioManager.Play("Meow", Utils.SoundLibraries.Sounds);
        return;
    }
}
