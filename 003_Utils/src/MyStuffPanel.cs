/*
 * Runs the panel that links to the player's collection screens, and lets tutorial steps narrow it
 * to one highlighted button. Each On...Selected handler opens another panel, hiding this one first
 * when LockdownManager reports LockCatVisits. The Force methods disable every other button, pulse
 * the chosen one and queue a tap hand on it through showHandTarget. TryShowHand plays that hand
 * right away if the panel is active, or else OnShow plays it later. ReturnToNormal re-enables
 * every button, and OnHide removes any hand still playing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TorvaRa;

public class MyStuffPanel : Panel
{
	// Set by the editor
	[SerializeField]
	private KittyButton catListButton;
	[SerializeField]
	private KittyButton keepsakesButton;
	[SerializeField]
	private KittyButton catCollectionButton;
	[SerializeField]
	private KittyButton photoAlbumButton;
	[SerializeField]
	private KittyButton catActivityButton;
	[SerializeField]
	private KittyButton createCatButton;
	[SerializeField]
	private KittyButton closeButton;

	private TutorialHand tutorialHand;
	/// <summary>
	/// Pending target for the tap hand. TryShowHand clears it after use, so each Force call shows
	/// the hand once.
	/// </summary>
	private RectTransform showHandTarget;

	protected override void OnShow()
	{
		base.OnShow();
		TryShowHand();
	}

	private void TryShowHand()
	{
		if(showHandTarget != null && gameObject.activeInHierarchy)
		{
			// Removes any earlier hand first, so a second call does not leave the previous hand
			// running alongside the new one.
			KillHand();
			
			tutorialHand = PawManager.Instance.PlayTapHandOnUI(showHandTarget, 0.3f, 1.0f);
			tutorialHand.LoopDelay = 1.5f;
			
			showHandTarget = null;
		}
	}

    protected override void OnHide()
    {
        base.OnHide();
        
        KillHand();
    }

	public void OnCollectionSelected()
	{
		// With LockCatVisits set, this panel is hidden before CatListPanel opens; otherwise it
		// stays shown underneath.
		if(LockdownManager.Instance.LockCatVisits)
			Hide();
		
		PanelManager.Instance.ShowPanel(typeof(CatListPanel));
	}
	
	public void OnKeepsakesSelected()
	{
		if(LockdownManager.Instance.LockCatVisits)
			Hide();
		
		CollectablePanel collectablePanel = PanelManager.Instance.GetPanel<CollectablePanel>();
		collectablePanel.Show(KeepsakesManager.Instance, Translation.Get("Panels/MyStuffPanel/Category/Keepsakes"));
	}

    public void OnAlbumSelected()
	{
		Hide();

		CollectionPanel collection = PanelManager.Instance.GetPanel<CollectionPanel>();
        collection.ConfigureItems();
	}

	public void OnPhotosSelected()
	{
		if(LockdownManager.Instance.LockCatVisits)
			Hide();
		
		PanelManager.Instance.ShowPanel(typeof(PhotoAlbumPanel));
	}
	
	public void OnActivitiesSelected()
	{
		if(LockdownManager.Instance.LockCatVisits)
			Hide();
		
		PanelManager.Instance.ShowPanel(typeof(CatPanel));
	}

    public void OnScrapbookSelected()
    {
        if(LockdownManager.Instance.LockCatVisits)
			Hide();
	
		CollectablePanel collectablePanel = PanelManager.Instance.GetPanel<CollectablePanel>();
		collectablePanel.Show(ScrapbookController.Instance, Translation.Get("Panels/MyStuffPanel/Category/Scrapbook"));
    }

	public void ForceKeepsakeButton()
	{
		catListButton.Interactable = false;

		keepsakesButton.Interactable = true;
		keepsakesButton.Pulsing = true;

		// If the panel is not active yet, the target stays set and OnShow plays the hand when the
		// panel opens.
		showHandTarget = keepsakesButton.transform as RectTransform;
		TryShowHand();

		catCollectionButton.Interactable = false;
		photoAlbumButton.Interactable = false;
		catActivityButton.Interactable = false;
		createCatButton.Interactable = false;
		closeButton.Interactable = false;
	}
	
	public void ForceCollectionButton()
	{
		catCollectionButton.Interactable = true;
		catCollectionButton.Pulsing = true;

		showHandTarget = catCollectionButton.transform as RectTransform;
		TryShowHand();

		catListButton.Interactable = false;
		keepsakesButton.Interactable = false;
		photoAlbumButton.Interactable = false;
		catActivityButton.Interactable = false;
		createCatButton.Interactable = false;
		closeButton.Interactable = false;
	}
	
	public void ReturnToNormal()
	{
		catListButton.Interactable = true;

		keepsakesButton.Interactable = true;
		keepsakesButton.Pulsing = false;

		catCollectionButton.Interactable = true;
		catCollectionButton.Pulsing = false;

		photoAlbumButton.Interactable = true;
		catActivityButton.Interactable = true;

		createCatButton.Interactable = true;
		closeButton.Interactable = true;
	}

	private void KillHand()
	{
		if(tutorialHand != null)
		{
			PawManager.Instance.CleanupHand(tutorialHand, true);
			tutorialHand = null;
		}
	}

	public override void OnBackPressed()
	{
		// Back only closes the panel while the close button is usable, so the Force methods, which
		// disable that button, also block leaving by back.
		if(closeButton.Interactable)
			Hide();
	}
}
