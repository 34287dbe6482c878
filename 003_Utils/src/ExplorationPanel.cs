/*
 * Shows the outcome of an exploration: one cell per reward, a spinning light-ray image and a
 * description naming the cat and the location. Configure stores the cat and the reward list, fills
 * the text and cat sprite, and then calls Show, so OnShow builds its cells from those rewards. If
 * any reward is a challenge item, OnShow also triggers a story moment and moves this panel in the
 * hierarchy. OnDone, which the back button also reaches, applies every reward with particles from
 * the panel's screen position and then hides the panel. OnHide destroys the cells, and it destroys
 * the whole panel if Configure has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ExplorationPanel : Panel 
{
	[Header("UI")]
	[SerializeField] private Image lightRays;
	[SerializeField] private Transform kittyPivot;
	[SerializeField] private ManagedImage catImage;
	[SerializeField] private TextMeshProUGUI description;
	[SerializeField] private ScrollRect itemScrollRect;
	[SerializeField] private Transform contentTarget;
	[SerializeField] private ExplorationCell explorationCellPrefab;
	[SerializeField] private WatchVideoCamera watchAdButton;

	private List<ExplorationCell> cells;

	/// <summary>
	/// Stays null until Configure assigns it. The Rewards property creates an empty list on first
	/// read, so FillItems and OnDone can run on an unconfigured panel and simply do nothing.
	/// </summary>
	private List<IReward<PlayerReward>> rewards;
	private List<IReward<PlayerReward>> Rewards{
		get{ 

			if(rewards == null) rewards = new List<IReward<PlayerReward>>();

			return rewards;
		}
	}
	private Camera uiCamera;
	private CustomKittyAttributes kitty; public CustomKittyAttributes Kitty{ get{ return kitty; } }

	/// <summary>
	/// Only Configure sets this, so only a panel configured at runtime destroys its own GameObject
	/// when hidden.
	/// </summary>
	private bool canDeletePanel = false;

	protected override void OnShow()
    {	
        base.OnShow();

        FillItems();

        // The camera is looked up once and cached. It is the parent canvas's worldCamera, or
        // Camera.main when the canvas has none, and OnDone uses it to turn the panel's position
        // into a screen point.
        if(uiCamera == null)
		{
			Canvas canvas = transform.GetComponentInParent<Canvas>(true);
			uiCamera = canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
		}

		// With more than three rewards the content can overflow. The coroutine waits until the end
		// of the frame so the new cells are laid out, then scrolls to the left end.
		if(Rewards.Count > 3)
		{
			StartCoroutine(Reposition(itemScrollRect));	
		}

        if(watchAdButton != null)
		{
			watchAdButton.SetPlayDelegate(delegate
			{ 
			});
		}

        if(FindChallengeItem())
        {
			// play the challenge item dialogue
			StoryMomentManager.Instance.TriggerMomentOnAnytimeGroup(StoryMomentManager.AnytimeMomentTriggers.FoundChallengeItem);

			// reset the order in hierarchy of this panel so that dialogue panel is on top of this panel
			int siblingIndex = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>().transform.GetSiblingIndex();
			transform.SetSiblingIndex(siblingIndex);
        }
    }

    private bool FindChallengeItem()
    {
        foreach(IReward<PlayerReward> reward in rewards)
        {
            if(reward.GetReward().type == PlayerReward.Reward.ChallengeItem)
            {
                return true;
            }
        }

        return false;
    }

	private void OfferDoubleRewards()
	{
	}

	private IEnumerator Reposition(ScrollRect scrollRect)
	{
		yield return new WaitForEndOfFrame();

		if(scrollRect != null)
		{
			scrollRect.horizontalNormalizedPosition = 0;
		}
	}

	/// <summary>
	/// Stores the caller's list itself, not a copy. kitty is dereferenced whenever description or
	/// catImage is assigned, and location whenever description is assigned, so both must be
	/// non-null in those cases. Show runs last, so OnShow already sees the new rewards.
	/// </summary>
	public void Configure(LocationItem location, CustomKittyAttributes kitty, List<IReward<PlayerReward>> rewards)
    {
        Debug.LogFormat("ExplorationPanel configuring. Has location? {0}. Has Kitty? {1}", location != null, kitty != null);
		
		this.kitty = kitty;

		this.rewards = rewards;
		
		if(description != null)
		{
			description.text = string.Format(Translation.Get("Panels/ExplorationPanel/Description"), kitty.Name, location.NameText);
		}
	
		if(catImage != null) catImage.SetSprite(ManagedSprite.GetParameterWrapper(kitty, false, SpriteManager.TransparentSprite));

        canDeletePanel = true;

		Show();
	}

	private void SpriteCleanUp()
	{
		if(catImage != null) catImage.SetSpriteAsTransparent();
	}

	protected override void OnHide()
	{
		// Cells and the cat sprite are removed before the base hide logic runs and before the
		// optional Destroy.
		ClearItems();
		
		base.OnHide();

		if(canDeletePanel) Destroy(gameObject);
	}

    private void Update()
    {
		// Turns the image by -50 degrees about z per second. It uses unscaled time, so the rays
		// keep turning even when Time.timeScale is 0.
		if(lightRays != null) lightRays.transform.Rotate(0, 0, -50 * Time.unscaledDeltaTime);
    }


	private void ClearItems()
	{
		SpriteCleanUp();
		
		// Every child of contentTarget is destroyed, not only the cells created in FillItems.
		foreach(Transform target in contentTarget)
		{
			Destroy(target.gameObject);
		}
        cells.Clear();
    }


    private void FillItems()
	{
		if(cells == null) cells = new List<ExplorationCell>();
        ExplorationCell cell;
		foreach(IReward<PlayerReward> reward in Rewards)
		{	
            // Each reward gets its own prefab instance under contentTarget, and the cell is
            // configured only when instantiation returned a cell.
            cell = Instantiate(explorationCellPrefab, contentTarget);
			if(cell != null) cell.Configure(reward);
		}
	}

	public void OnDone()
	{
		foreach(IReward<PlayerReward> reward in Rewards)
        {
			// Every reward starts its particles from the same screen point, the panel's own
			// position projected through uiCamera.
			reward.ApplyWithParticles(uiCamera.WorldToScreenPoint(transform.position));
        }

		Hide();
	}

	/// <summary>
	/// Going back counts as accepting, so the rewards are still applied before the panel hides.
	/// </summary>
	public override void OnBackPressed()
	{
		OnDone();
	}
}
