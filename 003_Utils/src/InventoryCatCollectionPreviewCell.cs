/*
 * Shows or clears the cat collection's preview details for one kitty: an info button, an XP badge,
 * a bonus view of hats and treats, and a quest panel for kitties away on visiting quests.
 * ConfigurePreviewCellForCatCollection stores the attributes that IsPurchasable and OnInfoSelected
 * later read, so it must run before the info button does anything. ClearPreviewCell hides all of
 * these, including the owning panel's level progress bar.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class InventoryCatCollectionPreviewCell : InventoryShopPanelPreviewCell
{
    [Header("Cat Collection Preview")]
    [SerializeField]
    private Image xpImage;

    [SerializeField]
    private TextMeshProUGUI xpPercentText;

    [SerializeField]
    private KittyButton infoButton; // This button views the kitty in the Cat Profile

    [Header("Cat Collection Buff Preview")]
    [SerializeField]
    private InventoryCatCollectionBonusView buffView;

    [SerializeField]
    private QuestInfo questInfo;

    /// <summary>
    /// Kitty last passed to ConfigurePreviewCellForCatCollection. It is null if that call got null,
    /// and then OnInfoSelected does nothing and IsPurchasable returns false.
    /// </summary>
    private CustomKittyAttributes attributes;

    /// <summary>
    /// Clears the event preview cell of all objects.
    /// </summary>
    public void ClearPreviewCell()
    {
        // infoButton, mainButton and previewTitle are used without null checks, unlike the
        // optional views below, so they must be assigned.
        this.infoButton.gameObject.SetActive(false);
        this.mainButton.gameObject.SetActive(false);
        SetItemImageEnabled(false);
        this.previewTitle.gameObject.SetActive(false);
        if (this.infoText != null)
        {
            this.infoText.gameObject.SetActive(false);
        }

        if (this.buffView != null)
        {
            this.buffView.gameObject.SetActive(false);
        }

        if (this.xpImage != null)
        {
            this.xpImage.gameObject.SetActive(false);
        }

        if (this.xpPercentText != null)
        {
            this.xpPercentText.gameObject.SetActive(false);
        }

        this.ShowGiveawayTimer(false);

        // The level progress bar belongs to the panel, not this cell, so it is reached through
        // PanelManager and skipped if the panel or the bar is missing.
        var ip = Singleton<PanelManager>.Instance.GetPanel<InventoryCatCollectionPanel>();
        if (ip != null)
        {
            if (ip.LevelProgress != null)
            {
                ip.LevelProgress.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns false without attributes, for Common cats, or when KittyManager has no item for the
    /// id; otherwise the item's Purchasable flag decides.
    /// </summary>
    private bool IsPurchasable()
    {
        if (this.attributes == null)
        {
            return false;
        }

        if(this.attributes.rarity == KittyController.Rarity.Common)
        {
            return false;
        }

        var ki = KittyManager.Instance.GetKittyItem(this.attributes.catId);
        if (ki == null)
        {
            return false;
        }

        return ki.Purchasable;
    }

    /// <summary>
    /// Configures the event preview cell for a cat collection.
    /// </summary>
    /// <param name="attributes"></param>
    /// <param name="show"></param>
    public void ConfigurePreviewCellForCatCollection(CustomKittyAttributes attributes, bool show = false)
    {
        this.attributes = attributes;

        // A null kitty only resets the stored attributes and leaves every view in its current
        // state.
        if (attributes == null)
            return;

        var catOwned = PlayerKitties.Instance.ContainsKittyId(attributes.catId);

        bool purchasable = IsPurchasable();
                
        // A purchasable cat the player does not own still gets the info button.
        bool owned = catOwned || purchasable;

        infoButton.gameObject.SetActive(owned);

        // show gates both the XP badge and the bonus view; the container passes true only in
        // Collection mode.
        ShowXPBonus(attributes, show);
        ShowBonusEffects(attributes, show);

        // Show kitty is on an adventure with timing
        if (PlayerKitties.Instance.KittiesOnVisitingQuests.Contains(attributes))
        {
            if (this.questInfo != null)
            {
                this.questInfo.Configure(attributes, "On Quest");
            }

            this.ShowGiveawayTimer(true);
        }
        else
        {
            this.ShowGiveawayTimer(false);
        }
    }

    private void ShowGiveawayTimer(bool show = true)
    {
        if (this.questInfo != null)
        {
            this.questInfo.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// The badge appears only when show is set and the base XP is above 100: a value of 100 hides
    /// it, and 125 shows "125%".
    /// </summary>
    private void ShowXPBonus(CustomKittyAttributes attributes, bool show = false)
    {
        if (!show || attributes == null)
        {
            this.xpImage.gameObject.SetActive(false);
            return;
        }

        var xp = PlayerKitties.Instance.CalculateBaseXP(attributes);
        if(xp <= 100)
        {
            this.xpImage.gameObject.SetActive(false);
            return;
        }

        this.xpImage.gameObject.SetActive(true);
        this.xpPercentText.text = string.Format("{0}%", xp);
    }

    private void ShowBonusEffects(CustomKittyAttributes attributes, bool show = false)
    {
        if(this.buffView == null)
        {
            return;
        }
        if (attributes == null)
        {
            this.buffView.gameObject.SetActive(false);
            return;
        }

        // Show the stat effects like hats and treats when placed in buildings or consuming a favorite snack
        if (!show || !HasBonus(attributes))
        {
            this.buffView.gameObject.SetActive(false);
            return;
        }

        this.buffView.LoadBonuses(attributes);
        this.buffView.gameObject.SetActive(true);
    }

    /// <summary>
    /// A hat can be equipped only after the hats first-time flow is done, the kitty is placed and
    /// has no hat, and HatManager allows it.
    /// </summary>
    private bool CanEquipHat(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return false;
        }

        if (!StoryMomentManager.Instance.HasCompletedHatsFtu)
        {
            return false;
        }

        return kitty.placed && !kitty.HasHat && HatManager.CanWearHat(kitty);
    }

    private bool HasBonus(CustomKittyAttributes attributes)
    {
        if(attributes == null)
        {
            return false;
        }
        // A kitty that could take a hat counts as having a bonus, so the bonus view also appears
        // for a hat that is not yet worn.
        return attributes.HasHat || attributes.HasTreat || CanEquipHat(attributes);
    }

    /// <summary>
    /// Hands the stored kitty to the profile panel's ConfigureKitty, and does nothing before a
    /// kitty has been configured.
    /// </summary>
    public void OnInfoSelected()
    {
        if(this.attributes == null)
        {
            return;
        }

        ProfilePanel profilePanel = Singleton<PanelManager>.Instance.GetPanel<ProfilePanel>();
        if (profilePanel != null)
        {
            profilePanel.ConfigureKitty(this.attributes);
        }
    }
}
