/*
 * Shows the daily reward track for the stored day and hands out that day's reward when the player
 * collects it. OnShow stamps the check date, reads the current day from DataController and calls
 * GenerateRewards. GenerateRewards builds one cell for each reward except the last, puts the last
 * one in the day-seven area, then highlights and pulses the current position. OnCollect turns the
 * entry at that position into a reward object, registers it as pending, applies it with particles,
 * advances the stored day and hides the panel after one real-time second. OnHide destroys the
 * spawned cells and clears the preview sprites.
 */
using TorvaRa;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardsPanel : Panel
{
    [Header("Cell prefab")]
    [SerializeField]
    private DailyRewardsCell dailyRewardsCell;
    [SerializeField]
    private Transform collection;

    [Header("Highlights"), SerializeField]
    private Image highlightCell;
    [SerializeField]
    private Image highlightBanner;
    [SerializeField]
    private Transform[] highlightPositions;

    [Header("Items"), SerializeField]
    private KittyButton mainButton;
    [SerializeField]
    private ManagedImage catImage;
    [SerializeField]
    private ManagedImage rarityBadge;
    [SerializeField]
    private TMPro.TextMeshProUGUI catName;
    [SerializeField]
    private TMPro.TextMeshProUGUI catInfo;
    [SerializeField]
    private Image lightRays;

    private int currentDay;
    private DailyReward[] dailyRewards;

    /// <summary>
    /// Set by ForceAddToHouseForFurniture and copied into any FurnitureReward built by
    /// GetFurnitureReward; it stays set until OnHide clears it, so it can be set before or during a
    /// showing.
    /// </summary>
    private bool forceAddFurnitureToHouse = false;

    [SerializeField]
    private GameObject burstParticlePrefab;
    private GameObject burstParticle;
    [SerializeField]
    private string collectSound;

    [SerializeField]
    private TMPro.TextMeshProUGUI daySevenText;
    [SerializeField]
    private Image daySevenBackground;
    [SerializeField]
    private Sprite selectedSprite;
    [SerializeField]
    private Sprite deselectedSprite;

    private List<DailyRewardsCell> cells;

    /// <summary>
    /// Position of the current day within a seven-day cycle; for example currentDay 9 gives 2 and
    /// currentDay 13 gives 6, which is the day-seven slot rather than a cell.
    /// </summary>
    private int PiecePosition
    {
        get
        {
            return currentDay % 7;
        }
    }

    protected override void OnShow()
    {
        base.OnShow();
        
        // Stored on every showing, using local time from DateTime.Now.
        DataController.Instance.DailyRewardLastCheckDate.Value = DateTime.Now;
        // Turns the button back on after HideDelayed switched it off during the previous
        // collection.
        mainButton.Interactable = true;

        // Clears the burst effect left over from the previous collection, since OnCollect parents
        // it outside this panel.
        if (burstParticle != null)
        {
            Destroy(burstParticle);
        }

        HouseController.Instance.ShowDailyRewardsPanel = false;
        // Must be read before GenerateRewards, because PiecePosition and every method that depends
        // on it use this field; OnCollect only advances the stored value, not this copy.
        currentDay = DataController.Instance.DailyRewardCurrentDay;

        GenerateRewards();
    }

    protected override void OnHide()
    {
        base.OnHide();

        forceAddFurnitureToHouse = false;

        // Only children that carry a DailyRewardsCell are destroyed, so any other objects placed
        // under the collection survive between showings.
        foreach (Transform child in collection)
        {
            if (child != null)
            {
                if (child.GetComponent<DailyRewardsCell>() != null)
                {
                    Destroy(child.gameObject);
                }
            }
        }

        ClearSprites();
    }

    private void ClearSprites()
    {
        if (catImage != null)
        {
            catImage.SetSpriteAsTransparent();
        }

        if (rarityBadge != null)
        {
            rarityBadge.SetSpriteAsTransparent();
        }

    }

    /// <summary>
    /// Returns null for the day-seven slot because that reward has no cell; otherwise it finds the
    /// cell whose DayIndex matches PiecePosition.
    /// </summary>
    private Transform GetCurrentCellTransform()
    {
        if (PiecePosition == 6)
        {
            return null;
        }
        foreach (DailyRewardsCell cell in collection.GetComponentsInChildren<DailyRewardsCell>())
        {
            if (cell == null)
            {
                continue;
            }
            if (cell.DayIndex == PiecePosition)
            {
                return cell.transform;
            }
        }

        return null;
    }

    private Vector3 GetCurrentCellScreenSpace()
    {
        // The cast assumes the cell is a UI element; a null result from the day-seven case passes
        // the cast and produces Vector3.zero.
        RectTransform selectedCellRectTrans = (RectTransform)GetCurrentCellTransform();
        if (selectedCellRectTrans != null)
        {
            return MasterCamera.Instance.UiCam.WorldToScreenPoint(selectedCellRectTrans.position);
        }
        else
        {
            return Vector3.zero;
        }
    }

    private void ShowHighlight()
    {
        // On day seven the banner and light rays show and the cell highlight hides; on other days
        // the highlight moves to highlightPositions[PiecePosition], so that array needs an entry
        // for each position from 0 to 5.
        bool state = PiecePosition == 6;
        highlightBanner.gameObject.SetActive(state);
        highlightCell.gameObject.SetActive(!state);
        lightRays.gameObject.SetActive(state);

        if (!state)
        {
            highlightCell.transform.position = highlightPositions[PiecePosition].position;
            daySevenBackground.sprite = deselectedSprite;
        }
        else
        {
            daySevenBackground.sprite = selectedSprite;
        }
    }

    private void Update()
    {
        if (lightRays != null)
        {
            // Turns the rays at 50 degrees per second clockwise using unscaled time, so they keep
            // turning while the game's time scale is paused.
            lightRays.transform.Rotate(0.0f, 0.0f, -50.0f * Time.unscaledDeltaTime);
        }
    }

    private void GenerateRewards()
    {
        // If no rewards come back, nothing is built and the highlight and pulse are skipped.
        dailyRewards = PlayerDataManager.Instance.DailyRewards.GetRewardsForDay(currentDay);

        if (dailyRewards == null)
        {
            return;
        }

        cells = new List<DailyRewardsCell>();
        
        // The final entry is left out because it fills the day-seven area; with seven entries this
        // builds cells 0 to 5 and sends entry 6 to PopulateDay7Reward.
        for (int i = 0; i < dailyRewards.Length - 1; i++)
        {
            DailyRewardsCell cell = Instantiate(dailyRewardsCell, collection);
            if (cell != null)
            {
                // The last argument is true for days before the current position, for example
                // cells 0 and 1 when PiecePosition is 2.
                cell.Configure(i, dailyRewards[i], i < PiecePosition);
                cells.Add(cell);
            }
        }

        // Needs at least one entry in the array, since it reads the last index directly.
        PopulateDay7Reward(dailyRewards[dailyRewards.Length - 1]);

        ShowHighlight();

        PulseCell(PiecePosition);
    }

    /// <summary>
    /// Fires the "Pulse" trigger on the day-seven background or on the cell at index; the index is
    /// ignored on day seven and otherwise assumes cells line up with day numbers.
    /// </summary>
    private void PulseCell(int index)
    {
        Animator animator;

        if (PiecePosition == 6)
        {
            animator = daySevenBackground.gameObject.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Pulse");
            }
            return;
        }
        
        if (cells[index] != null)
        {
            animator = cells[index].gameObject.GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("Pulse");
            }
        }
    }

    /// <summary>
    /// Only Cat and Furniture rewards fill the day-seven area; other types, or a cat or furniture
    /// id that cannot be resolved, return without changing the text or images.
    /// </summary>
    private void PopulateDay7Reward(DailyReward dailyReward)
    {
        switch (dailyReward.reward)
        {
            case PlayerReward.Reward.Cat:
                // A random cat shows a silhouette with the Common rarity text and badge, whereas a
                // named cat shows its own name, its own rarity badge and the limited edition text.
                if (dailyReward.isRandom)
                {
                    daySevenText.text = string.Format("{0} {1}", Translation.Get("Time/Day"), 7);
                    catName.text = string.Empty;
                    catInfo.text = KittyController.RarityCatText(KittyController.Rarity.Common);

                    SetCatImage(PlayerKitties.GetUnknownSilhouetteSpriteParameterWrapper(SpriteManager.TransparentSprite));

                    rarityBadge.gameObject.SetActive(true);
                    rarityBadge.SetSprite(ManagedSprite.GetParameterWrapper(KittyController.Rarity.Common, null));
                }
                else
                {
                    KittyItem kitty = KittyManager.Instance.GetKittyItem(dailyReward.identifier);

                    if (kitty == null)
                    {
                        return;
                    }

                    daySevenText.text = string.Format("{0} {1}", Translation.Get("Time/Day"), 7);
                    catName.text = kitty.Attributes.Name;
                    catInfo.text = KittyController.RarityCatText(KittyController.Rarity.LimitedEdition);

                    SetCatImage(ManagedSprite.GetParameterWrapper(kitty, false, null));

                    rarityBadge.gameObject.SetActive(true);
                    rarityBadge.SetSprite(ManagedSprite.GetParameterWrapper(kitty.Attributes.rarity, null));
                }
                break;
            case PlayerReward.Reward.Furniture:
                ShopItem furniture = ItemManager.Instance.ShopItems.FirstOrDefault(shop => shop.ItemId == dailyReward.identifier);

                if (furniture == null)
                {
                    return;
                }

                daySevenText.text = string.Format("{0} {1}", Translation.Get("Time/Day"), 7);
                catName.text = furniture.ItemName;

                SetCatImage(ManagedSprite.GetParameterWrapper(furniture, false, null));
                // Furniture has no rarity, so the badge is hidden; catInfo keeps whatever text it
                // already had.
                rarityBadge.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Returns false when catImage is not assigned; the aspect ratio is kept so cat and furniture
    /// art are not stretched.
    /// </summary>
    private bool SetCatImage(ManagedSprite.ParameterWrapper spriteParameterWrapper)
    {
        bool spriteSet = false;
        if (catImage != null)
        {
            spriteSet = catImage.SetSprite(spriteParameterWrapper);
            catImage.preserveAspect = true;
        }
        return spriteSet;
    }

    /// <summary>
    /// A random reward creates a brand new kitty and marks the reward common, while a fixed one
    /// looks up the catalogue item by identifier.
    /// </summary>
    private CatReward GetKittyReward(string identifier, bool random = false)
    {
        CatReward kittyReward = new CatReward(new PlayerReward(PlayerReward.Reward.Cat, 1, "DailyReward"), PanelManager.Instance.ScalarParent);

        kittyReward.IsCommon = random;
        kittyReward.IsDailyReward = true;
        if (random)
        {
            kittyReward.Kitty = PlayerKitties.Instance.CreateKitty();
        } else
        {
            kittyReward.KittyItem = KittyManager.Instance.GetKittyItem(identifier);
        }

        return kittyReward;
    }
    
    /// <summary>
    /// Returns null for an empty identifier or one that matches no shop item, in which case
    /// OnCollect registers and applies nothing.
    /// </summary>
    private FurnitureReward GetFurnitureReward(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
        {
            return null;
        }

        ShopItem furniture = ItemManager.Instance.ShopItems.FirstOrDefault(shop => shop != null && shop.ItemId == identifier);

        if (furniture != null)
        {
            return new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 1, "DailyReward"), furniture, true)
            {
                Parent = PanelManager.Instance.ScalarParent,
                IsDailyReward = true,
                ForceAddFurnitureToHouse = forceAddFurnitureToHouse
            };
        }

        return null;
    }

    public void OnCollect()
    {
        // With seven entries, index 6 is the day-seven reward shown outside the cells.
        DailyReward reward = dailyRewards[PiecePosition];
        BaseReward baseReward = null;

        switch (reward.reward)
        {
            case PlayerReward.Reward.Cat:
                baseReward = GetKittyReward(reward.identifier, reward.isRandom);
                break;
            case PlayerReward.Reward.Furniture:
                baseReward = GetFurnitureReward(reward.identifier);
                break;
            case PlayerReward.Reward.Treat:
                Treat treat = PlayerTreats.Instance.GetTreat(reward.identifier);
                // The treat is looked up by identifier and the amount comes from the reward entry.
                baseReward = new TreatReward(new PlayerReward(PlayerReward.Reward.Treat, reward.amount, "DailyReward"), treat);
                break;
            case PlayerReward.Reward.Coins:
                baseReward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, reward.amount, "DailyReward"));
                break;
            case PlayerReward.Reward.Gems:
                baseReward = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, reward.amount, "DailyReward"));
                break;
        }

        if (baseReward != null)
        {
            // Registered as pending before the reward is applied.
            HouseController.Instance.PendingManager.AddPendingItem(
                baseReward.UniqueIdentifier,
                baseReward.RewardIdentifier,
                baseReward.RewardAmount,
                PendingManager.PendingType.DailyReward,
                baseReward.GetReward().type
            );
        }

        if (baseReward != null)
        {
            // Particles start at the current cell's screen position, or at Vector3.zero on day
            // seven where there is no cell.
            baseReward.ApplyWithParticles(GetCurrentCellScreenSpace());
        }

        if (GetCurrentCellTransform() != null && burstParticlePrefab != null)
        {
            // Parented under the shared scalar parent rather than this panel, and destroyed on the
            // next OnShow.
            burstParticle = Instantiate(burstParticlePrefab, GetCurrentCellTransform().position, Quaternion.identity, PanelManager.Instance.ScalarParent);
            burstParticle.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);
        }

        // The sound setting must look like "pool/event" with exactly one slash; for
        // "Rewards/Collect" the pool is "Rewards" and the event "Collect", and any other form
        // plays nothing.
        var collectSoundSplit = collectSound.Split('/');
        if(collectSoundSplit.Length==2)
        {
            var collectSoundPool = collectSoundSplit[0];
            var collectSoundEvent = collectSoundSplit[1];
            MKAudioManager.Play(collectSoundEvent, collectSoundPool, false, 1.0f, -1.0f);
        }

        // Only the stored day advances; this panel keeps using its own currentDay copy until the
        // next OnShow.
        DataController.Instance.DailyRewardCurrentDay.Value++;

        // Cat and furniture rewards do not exit the daily rewards state here; every other type
        // exits it when that state is current.
        if (reward.reward != PlayerReward.Reward.Cat &&
            reward.reward != PlayerReward.Reward.Furniture &&
            HouseController.Instance.StateMachine.IsState(typeof(DailyRewardsState)))
        {
            HouseController.Instance.StateMachine.GetCurrentState().Exit();
        }

        // Run on PanelManager so the delayed hide is not tied to this panel's own GameObject.
        PanelManager.Instance.StartCoroutine(HideDelayed());
    }

    private IEnumerator HideDelayed()
    {
        // Disabled first so the player cannot collect again during the one-second real-time wait.
        mainButton.Interactable = false;
        yield return new WaitForSecondsRealtime(1.0f);
        Hide();
    }

    public void ForceAddToHouseForFurniture()
    {
        forceAddFurnitureToHouse = true;
    }

    /// <summary>
    /// Left empty so the back button does nothing; the panel closes only through collection.
    /// </summary>
    public override void OnBackPressed()
    {
    }

}
