/*
 * Configure stores the tier, the reward list and an optional callback, then shows the panel.
 * OnShow sets the titles for the tier, fills one cell per reward and caches a UI camera. OnDone
 * applies each reward with particles from the panel's screen position, runs the callback and hides
 * the panel. OnHide clears the cells and destroys the panel, so each display needs a fresh
 * instance.
 */
using TorvaRa;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Specific controller for the GiftBoxRewards panel that displays the rewards when buying a gifbox.
/// </summary>
public class GiftBoxRewardsPanel : Panel
{
    public delegate void CompletionDelegate();

    [SerializeField] private TextMeshProUGUI titleBack = null;
    [SerializeField] private TextMeshProUGUI titleFront = null;
    [SerializeField] private TextMeshProUGUI description = null;
    [SerializeField] private ScrollRect itemScrollRect = null;
    [SerializeField] private Transform contentTarget = null;
    [SerializeField] private ExplorationCell rewardCellPrefab = null;

    private GiftBoxProgressBar.Gift gift = GiftBoxProgressBar.Gift.None;
    private List<ExplorationCell> cells = null;
    private List<IReward<PlayerReward>> rewards = null;
    private Camera uiCamera = null;

    public CompletionDelegate completionDelegate = null;

    protected override void OnShow()
    {
        base.OnShow();

        // None leaves the title texts as they are in the prefab.
        switch (gift)
        {
            case GiftBoxProgressBar.Gift.Small:
                titleFront.text = titleBack.text = Translation.Get("Panels/GiftBoxRewardsPanel/SmallGift");
                break;
            case GiftBoxProgressBar.Gift.Medium:
                titleFront.text = titleBack.text = Translation.Get("Panels/GiftBoxRewardsPanel/MediumGift");
                break;
            case GiftBoxProgressBar.Gift.Large:
                titleFront.text = titleBack.text = Translation.Get("Panels/GiftBoxRewardsPanel/LargeGift");
                break;
        }

        description.text = Translation.Get("Panels/GiftBoxRewardsPanel/Description");

        FillItems();

        // The camera is found once and cached. It falls back to the main camera when the parent
        // canvas has none.
        if(uiCamera == null)
        {
            Canvas parentCanvas = transform.GetComponentInParent<Canvas>(true);
            uiCamera = parentCanvas.worldCamera ?? Camera.main;
        }
    }

    protected override void OnHide()
    {
        ClearItems();

        completionDelegate = null;

        base.OnHide();

        Destroy(gameObject);
    }

    /// <summary>
    /// The empty override means pressing back does nothing on this panel.
    /// </summary>
    public override void OnBackPressed()
    {
    }


    public void Configure(GiftBoxProgressBar.Gift gift, List<IReward<PlayerReward>> rewards, CompletionDelegate completionDelegate = null)
    {
        this.gift = gift;
        this.rewards = rewards;
        this.completionDelegate = completionDelegate;

        Show();
    }

    private void ClearItems()
    {
        // Removes every child under contentTarget, including the cells created by FillItems.
        foreach (Transform child in contentTarget)
        {
            Destroy(child.gameObject);
        }

        cells.Clear();
    }


    private void FillItems()
    {
        // ClearItems calls Clear on this list during OnHide, so it must exist by the time the
        // panel is shown.
        if (cells == null)
        {
            cells = new List<ExplorationCell>();
        }

        // now make the new content
        foreach (IReward<PlayerReward> reward in rewards)
        {
            ExplorationCell cell = Instantiate(rewardCellPrefab, contentTarget);
            if (cell == null)
            {
                // A reward whose cell failed to instantiate is not displayed, but OnDone still
                // applies it.
                continue;
            }

            cell.Configure(reward);
        }

    }

    public void OnDone()
    {
        foreach (IReward<PlayerReward> reward in rewards)
        {
            // Converts the panel's world position through the camera cached in OnShow into the
            // screen point where the particles start.
            reward.ApplyWithParticles(uiCamera.WorldToScreenPoint(transform.position));
        }

        if (completionDelegate != null)
        {
            completionDelegate();
        }

        Hide();
    }
}
