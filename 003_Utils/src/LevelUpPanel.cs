/*
 * Runs the level-up results screen. On show it writes the new level and calls PopulateData, which
 * gathers coin, gem and shop-unlock rewards, unlocks the newly reached room and adds any new
 * location to the inventory. FillItems then lays out currency cells and delayed category cells,
 * plus room and location cells whose taps hide the panel and go there. On hide the stored rewards
 * are applied with particles, the cells are destroyed, and the camera, map, story, rate-us and
 * level flags are updated. The lock methods set a flag that the next FillItems consumes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using DG.Tweening;

public class LevelUpPanel : Panel
{
    [Header("UI")]
    [SerializeField]
    private TextMeshProUGUI playerLevel;

    /// <summary>
    /// Levels at which closing this panel asks RateUsPanel to show if it can.
    /// </summary>
    [SerializeField]
    private int[] rateLevels;

    [Header("Cells")]
    [SerializeField]
    private ResultCell currencyResultPrefab;
    [SerializeField]
    private ResultCell categoryResultPrefab;

    [Header("Sprites")]
    [SerializeField]
    private Sprite coin;
    [SerializeField]
    private Sprite gem;
    [SerializeField]
    private Sprite xp;

    [Header("Scroll-views")]
    [SerializeField]
    private Transform currencyTarget;
    [SerializeField]
    private ScrollRect currencyScrollRect;
    [SerializeField]
    private Transform categoryTarget;
    [SerializeField]
    private ScrollRect categoryScrollRect;

    [SerializeField]
    private KittyButton closeButton;

    private HUDPanel hud;

    public HUDPanel Hud { get
        {
            if (hud == null) { hud = PanelManager.Instance.GetPanel<HUDPanel>(); }
            return hud;
        } }

    /// <summary>
    /// Tracks only the furniture cells made by FillItems or StaggerCategoryItems, not currency,
    /// room or location cells. The tutorial hand and button locking act on this list.
    /// </summary>
    private List<ResultCell> currentCells;

    /// <summary>
    /// Accumulates the currency and shop rewards built in PopulateData. They are applied in OnHide
    /// and emptied in ClearItems.
    /// </summary>
    [SerializeField]
    [Header("Rewards")]
    private List<BaseReward> rewards;

    [SerializeField]
    [Tooltip("Delay between instantiating reward tiles.")]
    private float staggerDelay;

    private RoomManager room;
    private LocationItem location;

    [SerializeField]
    private Canvas canvas;

    #region Cells
    /// <summary>
    /// A null reward returns null before anything is instantiated. Otherwise the cell is configured
    /// by the reward's runtime type, and every created cell schedules a scroll reset on its scroll
    /// view. The default delay of -1 is passed straight through to the cell.
    /// </summary>
    private ResultCell CreateCell(ResultCell result, Transform parent, ScrollRect scrollRect, BaseReward reward, float delay = -1f)
    {
        if (reward == null) { return null; }

        ResultCell cell = Instantiate(result, parent);
        if (cell == null) { return null; }

        if (reward is RoomReward)
        {
            cell.ConfigureCellWithRoom((reward as RoomReward).Room, delay);
        }
        else if(reward is LocationReward)
        {
            cell.ConfigureCellWithLocation((reward as LocationReward).Location, delay);
        }
        else
        {
            cell.ConfigureCell(reward, delay);
        }

        if (scrollRect != null)
        {
            StartCoroutine(Reposition(scrollRect));
        }

        return cell;
    }

    /// <summary>
    /// Waiting for the end of the frame lets the layout include the new cell before the view is
    /// scrolled back to its start.
    /// </summary>
    private IEnumerator Reposition(ScrollRect scrollRect)
    {
        // Yield til end of frame to give things a minute to update.
        yield return new WaitForEndOfFrame();

        if (scrollRect != null)
        {
            scrollRect.horizontalNormalizedPosition = 0f;
        }
    }

    private TutorialHand tutorialHand;

    #region Delegates

    /// <summary>
    /// With no item there is no delegate, so the cell gets no tap action. Otherwise a tap hides
    /// this panel, opens the store on that item and clears the shop notification.
    /// </summary>
    private ResultCell.SelectDelegate CellSelection(ShopItem item = null)
    {
        if (item == null) { return null; }

        ResultCell.SelectDelegate sel = delegate {
            Hide();
            StorePanel store = PanelManager.Instance.GetPanel<StorePanel>();
            if (store != null) { store.ShowWithSelectedItem(item); }

            Hud.ToggleShopNotification(false);
        };

        return sel;
    }

    #endregion

    #endregion

    #region Items
    public void FillItems(List<BaseReward> currencyRewardItems, List<BaseReward> categoryRewardItems)
    {
        currentCells = new List<ResultCell>();

        #region Currency
        foreach (BaseReward reward in currencyRewardItems)
            CreateCell(currencyResultPrefab, currencyTarget, currencyScrollRect, reward);
        #endregion

        #region Categories
        // The delay grows by staggerDelay for every category reward, even when its cell failed.
        // For example, with a staggerDelay of 0.2 and three rewards, the cells get 0, 0.2 and 0.4,
        // and the room cell gets 0.6. The location cell also gets 0.6, because the delay is not
        // advanced after the room.
        float delay = 0f;
        foreach (BaseReward reward in categoryRewardItems)
        {
            ResultCell furnItem = CreateCell(categoryResultPrefab, categoryTarget, categoryScrollRect, reward, delay);
            if (furnItem != null)
            {
                // Every category reward is treated as a FurnitureReward. ShopUnlocks only produces
                // those, but any other type would make the cast yield null and the ShopItem access
                // fail.
                furnItem.SetSelectDelegate(CellSelection((reward as FurnitureReward).ShopItem));
                currentCells.Add(furnItem);
            }
            delay += staggerDelay;
        }

        if (room != null)
        {
            // This reward exists only to drive the room cell. Its amount is 0 and it is never
            // added to rewards, so nothing is applied for it on hide.
            RoomReward roomReward = new RoomReward(new PlayerReward(PlayerReward.Reward.Room, 0, string.Empty), room);

            if (roomReward != null)
            {
                ResultCell roomCell = CreateCell(categoryResultPrefab, categoryTarget, categoryScrollRect, roomReward, delay);
                if (roomCell != null)
                {
                    roomCell.SetSelectDelegate(delegate {
                        Hide();
                        MasterCamera.Instance.ReturnToPan(false);
                        MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);
                    });
                }
            }
        }

        if (location != null)
        {
            LocationReward locationReward = new LocationReward(new PlayerReward(PlayerReward.Reward.Location, 0, string.Empty), location);

            if (locationReward != null)
            {
                ResultCell locationCell = CreateCell(categoryResultPrefab, categoryTarget, categoryScrollRect, locationReward, delay);
                if (locationCell != null)
                {
                    locationCell.SetSelectDelegate(delegate {
                        Hide();
                        MapPanel map = PanelManager.Instance.GetPanel<MapPanel>();
                        if(map != null) {
                            map.Show();
                        }
                        });
                }
            }
        }
        #endregion


        // The lock request is consumed by exactly one fill. The actual locking happens a frame
        // later in LockAllButtonsIE.
        if (lockAllButtons)
        {
            StartCoroutine(LockAllButtonsIE());
            lockAllButtons = false;
        }
    }

    /// <summary>
    /// Consumes the caller's list from the front, so the list is empty afterwards. After each cell
    /// it scrolls to the end and waits staggerDelay in real time.
    /// </summary>
    private IEnumerator StaggerCategoryItems(List<BaseReward> categoryRewardItems)
    {
        while (categoryRewardItems.Count > 0)
        {
            BaseReward reward = categoryRewardItems[0];
            ResultCell furnItem = CreateCell(categoryResultPrefab, categoryTarget, categoryScrollRect, reward);
            if (furnItem != null)
            {
                furnItem.SetSelectDelegate(CellSelection((reward as FurnitureReward).ShopItem));
                currentCells.Add(furnItem);
            }
            categoryScrollRect.horizontalNormalizedPosition = 1f;
            categoryRewardItems.RemoveAt(0);
            yield return new WaitForSecondsRealtime(staggerDelay);
        }

        if (room != null)
        {
            ResultCell roomCell = CreateCell(categoryResultPrefab, categoryTarget, categoryScrollRect, null);
            if (roomCell != null)
            {
                roomCell.SetSelectDelegate(delegate {
                    Hide();
                    MasterCamera.Instance.ReturnToPan(false);
                    MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);
                });
            }
        }
    }

    private IEnumerator ForceFirstItemIE()
    {
        yield return new WaitForEndOfFrame();

        SetFirstCellFtuHand();
    }

    /// <summary>
    /// Only the first tracked cell pulses and stays clickable, and the tutorial hand is placed on
    /// it. All the other furniture cells are disabled.
    /// </summary>
    public void SetFirstCellFtuHand()
    {
        if (currentCells != null && currentCells.Count > 0)
        {
            for (int i = 0; i < currentCells.Count; i++)
            {
                currentCells[i].Button.Pulsing = (i == 0);
                currentCells[i].Button.Interactable = (i == 0);

                if (i == 0)
                {
                    RunHand(currentCells[i]);
                }
            }
        }
    }

    private void RunHand(ResultCell cell)
    {
        if (cell == null)
        {
            return;
        }

        // The hand is kept so that OnHide can clean it up.
        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)cell.transform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;
    }

/// <summary>
/// Waits until the end of the frame so the freshly created cells exist, then disables only the
/// furniture cells. Currency, room and location cells stay interactive.
/// </summary>
private IEnumerator LockAllButtonsIE()
    {
        yield return new WaitForEndOfFrame();

        if (currentCells == null || currentCells.Count == 0) { yield break; }

        for (int i = 0; i < currentCells.Count; i++)
        {
            currentCells[i].Button.Interactable = false;
        }
    }

    /// <summary>
    /// Destroys every child of both scroll targets, including the room and location cells, and
    /// empties rewards so the next show starts clean. currentCells is not cleared here; FillItems
    /// replaces it instead.
    /// </summary>
    private void ClearItems()
    {
        foreach (Transform child in currencyTarget)
            if (child != null) { Destroy(child.gameObject); }

        foreach (Transform child in categoryTarget)
            if (child != null) { Destroy(child.gameObject); }

        rewards.Clear();
    }
    #endregion

    #region Data
    /// <summary>
    /// The room is unlocked and the location is added to the inventory as soon as the panel shows,
    /// while the coin, gem and shop rewards are applied only on hide. Concat builds a new list each
    /// time. The shop notification turns on only when at least one item was unlocked.
    /// </summary>
    public void PopulateData()
    {
        if (rewards == null) { rewards = new List<BaseReward>(); }


        List<BaseReward> currencyItems = CurrencyRewards();
        rewards = rewards.Concat(currencyItems).ToList();

        List<BaseReward> unlockedItems = ShopUnlocks();
        rewards = rewards.Concat(unlockedItems).ToList();

        room = PlayerLevel.Instance.GetUnlockedRoomManager();
        if (room != null)
        {
            room.RoomUnlock.Unlock();
        }

        location = PlayerLevel.Instance.GetUnlockedLocation();
        if(location != null)
        {
            LocationInventory.Instance.AddItem(location.Id);
            PlayerInventory.Instance.UpdateItems();
        }

        FillItems(currencyItems, unlockedItems);

        if (unlockedItems.Count > 0)
        {
            Hud.ToggleShopNotification(true);
        }
    }

    private bool lockAllButtons;

    #endregion

    #region Actions
    /// <summary>
    /// The close button is disabled immediately, which also blocks OnBackPressed until OnHide turns
    /// the button back on.
    /// </summary>
    public void LockEverythingNextShow()
    {
        if (closeButton != null) { closeButton.Interactable = false; }
        lockAllButtons = true;
    }

    public override void OnBackPressed()
    {
        // Back closes the panel only while the close button is usable, which keeps it in step with
        // the lock methods.
        if (closeButton != null && closeButton.Interactable) { Hide(); }
    }

    public void LockButtonsNextShow()
    {
        lockAllButtons = true;
    }

    private void RoomUnlocked(RoomManager room)
    {
        MasterCamera.Instance.ReturnToPan(false);
        if (room != null)
        {
            MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);
        }
    }

    private void LocationUnlocked(LocationItem location)
    {
        Hud.MapRegionUnlocked(true);
    }
    #endregion

    #region Rewards
    /// <summary>
    /// Always produces two rewards, coins and then gems, with amounts taken from PlayerLevel and
    /// tagged "LevelUp".
    /// </summary>
    private List<BaseReward> CurrencyRewards()
    {
        List<BaseReward> beans = new List<BaseReward>();

        beans.Add(new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, PlayerLevel.Instance.CoinsReward, "LevelUp")));
        beans.Add(new GemReward(new PlayerReward(PlayerReward.Reward.Gems, PlayerLevel.Instance.GemsReward, "LevelUp")));

        return beans;
    }

    private List<BaseReward> ShopUnlocks()
    {
        List<BaseReward> beans = new List<BaseReward>();

        List<ShopItem> unlockedItems = new List<ShopItem>();
        foreach (ShopItem item in ItemManager.Instance.AllItemsForMinimumLevel(PlayerLevel.Instance.Level.Value, true))
        {
            var shopFurnitureItem = item as ShopFurnitureItem;
            // Findable furniture is left out of the level-up unlock list.
            if (shopFurnitureItem != null && shopFurnitureItem.IsFindable) { continue; }
            if (!item.PriorityUnlock)
            {
                unlockedItems.Add(item);
            }
            else
            {
                // Priority items are inserted at the front, so they come out in reverse order of
                // discovery, ahead of normal items. For example, N1, P1, N2, P2 becomes P2, P1,
                // N1, N2.
                unlockedItems.Insert(0, item);
            }
        }

        foreach (ShopItem item in unlockedItems)
        {
            // Every listed item is marked new before its reward is built.
            item.IsNew = true;

            beans.Add(new FurnitureReward(new PlayerReward(PlayerReward.Reward.Furniture, 0, "LevelUp"), item, false));
        }

        return beans;
    }
    #endregion

    protected override void OnShow()
    {
        base.OnShow();

        playerLevel.text = PlayerLevel.Instance.Level.Value.ToString();
        PopulateData();
    }

    protected override void OnHide()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }

        // Rewards must be applied before ClearItems, because ClearItems empties the list they come
        // from.
        ApplyLevelUpRewards();

        ClearItems();

        if (room != null)
        {
            RoomUnlocked(room);
        }
        // The room and location are cleared so that a later show does not repeat their unlock
        // handling.
        room = null;

        if (location != null)
        {
            LocationUnlocked(location);
            // Stores the local time the location was unlocked.
            PlayerInventory.Instance.ShowMapCharacterDate.Value = DateTime.Now;

        }
        location = null;

        closeButton.Interactable = true;

        if (currentCells != null && currentCells.Count > 0)
        {
            currentCells[0].Button.Pulsing = false;
        }

        if (PlayerLevel.Instance.Level == 6) { StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.Level6); }

        HouseController.Instance.ShowSpecialKolaDealPanel = true;
        // There is no break, so a level listed more than once in rateLevels calls ShowIfPossible
        // once per match.
        for (int i = 0; i < rateLevels.Length; i++)
        {
            if (rateLevels[i] == PlayerLevel.Instance.Level)
            {
                RateUsPanel panel = PanelManager.Instance.GetPanel<RateUsPanel>();
                if (panel != null)
                {
                    panel.ShowIfPossible();
                }
            }
        }

        PlayerLevel.Instance.LevelUpPanelShown = true;

        base.OnHide();
    }

    private void ApplyLevelUpRewards()
    {
        // Particles start from the screen centre. For example, on a 1080x1920 screen the target is
        // (540, 960, 0).
        Vector3 target = new Vector3(Screen.width, Screen.height, 0) * 0.5f;
        foreach (BaseReward r in rewards)
        {
            r.ApplyWithParticles(target);
        }
    }
}
