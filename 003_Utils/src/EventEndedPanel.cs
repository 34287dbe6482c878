/*
 * Shows the summary of a finished special event and walks the player through collecting its
 * rewards. Configure stores the event and sets the themed title, candy-conversion sprite and
 * description, so it has to run before the panel is shown. OnShow applies the theme, hides the
 * candy store, leaves the pan camera and builds one cell per cat, furniture and hat reward. The
 * first Go press reveals the collected cells one at a time. The next press plays the candy
 * conversion, may open a hats dialogue that leads to the store, and then hides the panel. OnHide
 * destroys the cells and completes the event.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class EventEndedPanel : Panel
{
    #region Inspector variables

    [Header("Event Ended Panel")]
    [SerializeField]
    private KittyButton goButton;
    private Animator animator;
    [SerializeField]
    private GameObject framePanel;
    [SerializeField]
    private Transform contentParent;
    [SerializeField]
    private EventEndedItemsCell itemsCellPrefab;
    [SerializeField]
    private Transform candyConversion;

    [Header("Special Event Theme")]
    [SerializeField]
    private Image panelBackground;
    [SerializeField]
    private Transform titleTransform;
    [SerializeField]
    private Image candyConversionImage;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private List<ThemeUIGroup> themesUIGroups;

    #endregion

    #region Fields + Properties

    /// <summary>
    /// Chooses what OnGo does: false means the next press starts the reveal, true means it moves on
    /// to the conversion. It is reset to false at that point, so the panel begins with a reveal
    /// again the next time it is shown.
    /// </summary>
    private bool finishedReveal;
    private SpecialEvent specialEvent;
    /// <summary>
    /// Each of these lazy lists is created on first access, so callers never get null even if the
    /// field was never assigned.
    /// </summary>
    private List<ThemeUIGroup> ThemesUIGroups
    {
        get
        {
            if (themesUIGroups == null) { themesUIGroups = new List<ThemeUIGroup>(); }
            return themesUIGroups;
        }
    }
    private List<EventEndedItemsCell> specialEventRewardCells;
    private List<EventEndedItemsCell> SpecialEventRewardCells
    {
        get
        {
            if (specialEventRewardCells == null) { specialEventRewardCells = new List<EventEndedItemsCell>(); }
            return specialEventRewardCells;
        }
    }
    /// <summary>
    /// Holds the rewards of the current event. It is rebuilt on each show and is later filtered by
    /// HasUnlockedHats.
    /// </summary>
    private List<IReward<PlayerReward>> rewards;
    private List<IReward<PlayerReward>> Rewards
    {
        get
        {
            if (rewards == null) { rewards = new List<IReward<PlayerReward>>(); }
            return rewards;
        }
    }

    #endregion

    #region Prize item methods

    /// <summary>
    /// Rewards are always rebuilt in the order cats, furniture, hats, so cells appear in that
    /// order. With no event the list stays empty and no cells are made. The foreach casts each
    /// entry to SpecialEventReward, so every entry must be of that type.
    /// </summary>
    private void PopulateSpecialEventRewards()
    {
        Rewards.Clear();
        if (specialEvent == null) { return; }
        Rewards.AddRange(specialEvent.GetRewardsOfType(PlayerReward.Reward.Cat));
        Rewards.AddRange(specialEvent.GetRewardsOfType(PlayerReward.Reward.Furniture));
        Rewards.AddRange(specialEvent.GetRewardsOfType(PlayerReward.Reward.Hat));
        EventEndedItemsCell itemCell = null;
        foreach (SpecialEventReward reward in Rewards)
        {
            itemCell = Instantiate(itemsCellPrefab, contentParent);
            // A prefab that could not be instantiated is skipped without logging.
            if (itemCell == null) { continue; }

            // Only cells that configured successfully are tracked. A failed cell is destroyed at
            // once, so the reveal and clear steps never see it.
            if (itemCell.ConfigureCell(reward))
            {
                SpecialEventRewardCells.Add(itemCell);
            }
            else
            {
                Debug.LogError("Unable to load Sprite for cell. Removing cell");
                Destroy(itemCell.gameObject);
            }
        }
    }

    private void ClearSpecialEventRewards()
    {
        EventEndedItemsCell item = null;
        // Walks backwards so that removing the current entry does not shift entries that have not
        // been visited yet.
        for (int i = SpecialEventRewardCells.Count - 1; i >= 0; i--)
        {
            item = SpecialEventRewardCells[i];
            SpecialEventRewardCells.Remove(item);
            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// The delay is waited only after a cell that actually revealed, so uncollected cells cost no
    /// time. For example, with three cells of which only the second was collected and a delay of 1,
    /// one 1-second pause happens. Real time is used, so a paused time scale does not stall it.
    /// </summary>
    private IEnumerator RevealCollectedSpecialEventRewardsIE(float delay)
    {
        foreach (EventEndedItemsCell item in SpecialEventRewardCells)
        {
            if (item.RevealIfCollected())
            {
                yield return new WaitForSecondsRealtime(delay);
            }
        }

        finishedReveal = true;
    }

    #endregion

    #region Essentials

    protected override void OnShow()
    {
        // The theme is applied from the stored event before the base show runs, so the panel
        // appears already themed.
        UpdateThemeUI(specialEvent);
        base.OnShow();

        PanelManager.Instance.GetPanel<CandyStorePanel>().Hide();

        if (MasterCamera.Instance != null)
        {
            MasterCamera.Instance.EnterPanCam(false);
        }

        PopulateSpecialEventRewards();
    }

    protected override void OnHide()
    {
        ClearSpecialEventRewards();

        // Runs on every hide, including OnClose, so closing without pressing Go still completes
        // the event.
        SpecialEventManager.CompleteSpecialEvent(specialEvent);

        candyConversion.gameObject.SetActive(false);

        base.OnHide();
    }

    /// <summary>
    /// The go button is disabled for the whole reveal, so a second press cannot start OnGoIE while
    /// cells are still being revealed.
    /// </summary>
    private IEnumerator CheckRewards(float delay)
    {
        goButton.Interactable = false;
        yield return StartCoroutine(RevealCollectedSpecialEventRewardsIE(delay));
        goButton.Interactable = true;
    }

    #endregion

    #region Essential Button actions

    /// <summary>
    /// Left empty on purpose, so the hardware back button cannot dismiss the panel. Only OnClose or
    /// the Go flow hide it.
    /// </summary>
    public override void OnBackPressed()
    {

    }

    public void OnClose()
    {
        Hide();
    }

    public void OnGo()
    {
        if (!finishedReveal)
        {
            StartCoroutine(CheckRewards(1));
        }
        else if (finishedReveal)
        {
            finishedReveal = false;
            StartCoroutine(OnGoIE());
        }
    }
    #endregion

    #region Buttons triggered actions

    /// <summary>
    /// Swaps the reward frame for the candy-conversion view, configured for the stored event, and
    /// then holds for the given real-time delay.
    /// </summary>
    private IEnumerator CandyConversionIE(float delay)
    {
        framePanel.gameObject.SetActive(false);
        candyConversion.gameObject.GetComponent<CandyConversion>().Configure(specialEvent);
        candyConversion.gameObject.SetActive(true);

        yield return new WaitForSecondsRealtime(delay);
    }

    /// <summary>
    /// Returns true as soon as any hat reward in Rewards is reported as collected. It relies on
    /// Rewards having been filled by OnShow.
    /// </summary>
    private bool HasUnlockedHats()
    {
        foreach (SpecialEventReward reward in Rewards.Where(x => x.GetReward().type == PlayerReward.Reward.Hat))
        {
            if (SpecialEventManager.SpecialEventRewardWasCollected(reward))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Order matters: a short pause, the conversion with its 2.5-second hold (run on
    /// HouseController.Instance), then the optional hats dialogue, then Hide. OnHide later hides
    /// the conversion view again.
    /// </summary>
    private IEnumerator OnGoIE()
    {
        yield return new WaitForSecondsRealtime(0.25f);
        yield return HouseController.Instance.StartCoroutine(CandyConversionIE(2.5f));
        if (HasUnlockedHats()) { HatsUnlockedDialogue(); }

        Hide();
    }

    private void HatsUnlockedDialogue()
    {
        DialogueComponent dialogue = new DialogueComponent
        {
            expression = DialoguePanel.Expressions.Happy,
            text = Translation.Get("SpecialEvents/EventEndedDialogue/DialogueComponent/Index0/Text")
        };

        // The callback runs after the dialogue closes, by which time Hide has already been called.
        // That is why the store coroutine is started on HouseController.Instance rather than on
        // this panel.
        PanelManager.Instance.GetPanel<DialoguePanel>().ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogue, () =>
        {
            HouseController.Instance.StartCoroutine(ShowHatStoreAfterDelay(0.1f));
        }, false);
    }

    private IEnumerator ShowHatStoreAfterDelay(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);

        // Only the first hat reward is preselected in the store. The casts require it to be a
        // SpecialEventReward whose RewardItem is a ShopHatItem.
        List<IReward<PlayerReward>> hatRewards = specialEvent.GetRewardsOfType(PlayerReward.Reward.Hat);
        if (hatRewards.Count > 0)
        {
            SpecialEventReward reward = (SpecialEventReward)hatRewards[0];
            ShopHatItem hatItem = (ShopHatItem)reward.RewardItem;

            PanelManager.Instance.GetPanel<StorePanel>().ShowWithSelectedItem(hatItem);
        }
    }
    #endregion

    #region Event Theme

    private void UpdateThemeUI(SpecialEvent specialEvent)
    {
        SpecialEventTheme.SetImageMaterial(panelBackground, specialEvent);
        ThemeUIGroup.UpdateThemeUI(ThemesUIGroups, specialEvent);
    }

    /// <summary>
    /// The field is assigned even when the event is null, and in that case the method logs and
    /// stops before touching the title or text. A missing theme leaves the title and sprite as they
    /// were, but the description is still set from the event name.
    /// </summary>
    public void Configure(SpecialEvent specialEvent)
    {
        this.specialEvent = specialEvent;
        if (specialEvent == null) { Debug.LogError("no event"); return; }

        SpecialEventTheme theme = SpecialEventManager.GetTheme(specialEvent);
        if (theme != null)
        {
            SetTitle(theme.EndEventPanel.TitlePrefab);
            if (candyConversionImage != null)
            {
                candyConversionImage.sprite = theme.EndEventPanel.CandyConversionImage;
            }
        }

        description.text = Translation.Get("SpecialEvents/{0}/EventEndedPanel/Text", this.specialEvent.name);
    }

    private bool SetTitle(GameObject prefab)
    {
        // If the title parent or the prefab is missing, this returns false and leaves any existing
        // title in place.
        if (titleTransform == null || prefab == null) { return false; }
        ClearTitle();
        GameObject obj = Instantiate(prefab, titleTransform);
        return true;
    }

    private void ClearTitle()
    {
        if (titleTransform == null) { return; }
        // Destroy takes effect at the end of the frame, so the old title children still exist
        // alongside the new one until then.
        foreach (Transform child in titleTransform.transform)
        {
            Destroy(child.gameObject);
        }
    }
    #endregion
}
