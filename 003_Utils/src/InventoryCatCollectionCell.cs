/*
 * Shows one kitty in the inventory collection: name, level, multipliers, house, explore and lock
 * badges, and a countdown while the kitty is on a giveaway quest. Configure sets the data and
 * leaves the picture transparent. CheckSprite then loads the kitty sprite only while the cell is
 * on screen and releases it when it leaves. Update re-checks the giveaway state every frame so the
 * countdown stays current.
 */
using TorvaRa.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryCatCollectionCell : InventoryShopPanelCell
{
    #region Fields
    public delegate void OnCellIndexSelectedDelegate(int index);

    [SerializeField]
    private TextMeshProUGUI titleText;

    [SerializeField]
    private Image houseImage;

    [SerializeField]
    private Image exploreImage;

    [SerializeField]
    private Image levelImage;

	[SerializeField]
	private TextMeshProUGUI level;

    [SerializeField]
    private Image lockImage;

    [SerializeField]
    private MultipliersCell multipliers;

    [SerializeField]
    private Transform giveawayContainer;

    [SerializeField]
    private TextMeshProUGUI giveawayTimeRemaining;

    [SerializeField]
    private TextMeshProUGUI giveawayOnQuest;
	[SerializeField]
	private Image xpImage;

	[SerializeField]
	private TextMeshProUGUI xpMultiplier;

    private int index;
    private OnCellIndexSelectedDelegate cellIndexSelectedDelegate;
    private CustomKittyAttributes kitty;

    /// <summary>
    /// Tracks whether a kitty sprite is held, so CheckSprite and Configure load or release it once
    /// per change.
    /// </summary>
    private bool spriteLoaded = false;

	#endregion

	#region Methods

	public override void OnCellSelected()
    {
        if (cellSelectedDelegate != null)
        {
            cellSelectedDelegate();
        }

        if (cellIndexSelectedDelegate != null)
        {
            // Sends the position given to Configure, not the kitty itself.
            cellIndexSelectedDelegate(index);
        }
    }

    /// <summary>
    /// A kitty counts as unavailable, and its image is tinted, only when it is not owned, not
    /// purchasable and not away on a visiting quest.
    /// </summary>
    private bool IsCatUnavailable(CustomKittyAttributes kitty, bool purchasable)
	{
		return !PlayerKitties.Instance.ContainsKittyId(kitty.catId) && !purchasable && !PlayerKitties.Instance.KittiesOnVisitingQuests.Contains(kitty);
    }

    public void Configure(CustomKittyAttributes kitty, int index, OnCellIndexSelectedDelegate cellSelected = null)
    {
        this.index = index;
        cellIndexSelectedDelegate = cellSelected;
        this.kitty = kitty;
        itemImage.preserveAspect = true;

        var kittyItem = KittyManager.Instance.GetKittyItem(kitty.catId);
        var purchasable = kittyItem != null && kittyItem.Purchasable;

        SetItemImageColour(IsCatUnavailable(kitty, purchasable));
        // Releases any sprite from an earlier configuration before switching to the transparent
        // placeholder.
        if (spriteLoaded == true)
        {
            SpriteCleanUp();
            spriteLoaded = false;
        }
        SetItemImageAsTransparent();
        titleText.text = kitty.personalities;
        houseImage.gameObject.SetActive(kitty.owned && kitty.placed);
        exploreImage.gameObject.SetActive(kitty.exploring);
        lockImage.gameObject.SetActive(!PlayerKitties.Instance.ContainsKittyId(kitty.catId));
        levelImage.gameObject.SetActive(PlayerKitties.Instance.ContainsKittyId(kitty.catId));
        level.text = kitty.level.ToString();
        multipliers.ConfigureMultipliers(kitty.luckMultiplier, kitty.coinMultiplier, kitty.xpMultiplier, false);

		if (PlayerKitties.Instance.KittiesOnVisitingQuests.Contains(kitty))
		{
			ShowGiveawayTimer(true);
            GetGiveawayRemainingTime();
		}
		else
		{
			ShowGiveawayTimer(false);
		}
		
		GetMultipliers();
	}

	#region ManageVisibleSprite
	/// <summary>
	/// Runs every frame so the remaining-time text ticks down and hides once the kitty leaves the
	/// visiting quest list.
	/// </summary>
	void Update()
	{
		if (PlayerKitties.Instance.KittiesOnVisitingQuests.Contains(kitty))
		{
			ShowGiveawayTimer(true);
			GetGiveawayRemainingTime();
		}
		else
		{
			ShowGiveawayTimer(false);
		}
	}

	void GetMultipliers()
	{
		int expPercent = PlayerKitties.Instance.CalculateBaseXP(kitty);

        // The XP badge shows only above 100; for example, 150 shows "150%", while 100 or less
        // hides it.
        if(expPercent <= 100)
		{
			xpImage.gameObject.SetActive(false);
			return;
		}

        xpImage.gameObject.SetActive(true);
        xpMultiplier.text = $"{expPercent}%";
	}

	/// <summary>
	/// Configure leaves the image transparent, so the kitty sprite appears only after this runs
	/// while the cell is visible from the UI camera. The background is toggled alongside the
	/// sprite.
	/// </summary>
	public void CheckSprite()
    {
        RectTransform rt = (RectTransform)this.transform;
        if (kitty != null && rt.IsVisibleFrom(MasterCamera.Instance.UiCam))
        {
            backgroundImage.gameObject.SetActive(true);
            if (spriteLoaded == false)
            {
                SetItemImage(ManagedSprite.GetParameterWrapper(kitty, true, SpriteManager.TransparentSprite));
                spriteLoaded = true;
            }
        }
        else
        {
            backgroundImage.gameObject.SetActive(false);
            if (spriteLoaded == true)
            {
                SpriteCleanUp();
                spriteLoaded = false;
            }
        }
    }

    protected override void SpriteCleanUp()
    {
        MKLog.Log("CLEANING SPRITE FOR CAT: " + kitty.catId, "yellow");

        base.SpriteCleanUp();
    }

    #endregion

    #region Giveaways

    void ShowGiveawayTimer(bool show = true)
	{
        // Both elements are optional, so a prefab without them still works.
        if (giveawayContainer != null)
		{
            giveawayContainer.gameObject.SetActive(show);
		}

		if (giveawayOnQuest != null)
		{
            giveawayOnQuest.gameObject.SetActive(show);
        }
    }

    void GetGiveawayRemainingTime()
	{
        // A start equal to DateTime.MaxValue leaves the text unchanged. For example, a start at
        // 10:00 with a 24-hour duration ends at 10:00 next day, so at 16:00 local time 18 hours
        // remain.
        if(kitty.giveawayStart < System.DateTime.MaxValue)
		{
            System.DateTime giveawayEnd = ((System.DateTime)kitty.giveawayStart).AddHours(PlayerDataManager.Instance.Quests.GiveawayQuestDuration);
            System.TimeSpan remainingTime = giveawayEnd - System.DateTime.Now;

            this.giveawayTimeRemaining.text = Utils.Date.TimeFormat(remainingTime);
        }
    }
	#endregion
	#endregion
}
