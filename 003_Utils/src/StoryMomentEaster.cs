/*
 * Runs a one-off Easter story moment as a chain of panel events. It resets candy and shows the
 * splash; when the splash is hidden, it plays Jude's introduction, grants introduction candy, then
 * plays the shop dialogue. After that it locks the HUD down to the map button with a tap hand.
 * Showing MapPanel restores the HUD and moves the hand to the events popup, and showing
 * CandyStorePanel completes the moment after a short real-time delay. PanelManager show and hide
 * events drive every step after the splash, and TriggerComplete unsubscribes from both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TorvaRa;

[CreateAssetMenu(fileName = "New StoryMomentEaster.asset", menuName = "KittyKeeper/StoryMoments/MomentEaster")]
public class StoryMomentEaster : StoryMoment
{
	[Header("Easter")]
	[SerializeField]
	private DialogueComponent[] dialogueComponents;
	[SerializeField]
	private DialogueComponent[] shopDialogueComponents;

	/// <summary>
	/// Each panel reference is looked up once through PanelManager and cached for later calls by
	/// the properties below.
	/// </summary>
	private DialoguePanel dialoguePanel;
	private SplashPanel splashPanel;
	private HUDPanel hudPanel;
	private MapPanel mapPanel;

	private TutorialHand ftuPaw;

	public DialoguePanel DialoguePanelRef
	{
		get 
		{
			if(dialoguePanel == null)
			{
				dialoguePanel = PanelManager.Instance.GetPanel<DialoguePanel>();
			}
			return dialoguePanel;
		}
	}

	public SplashPanel SplashPanelRef
	{
		get 
		{
			if(splashPanel == null)
			{
				splashPanel = PanelManager.Instance.GetPanel<SplashPanel>();
			}
			return splashPanel;
		}
	}

	public HUDPanel HUDPanelRef
	{
		get 
		{
			if(hudPanel == null)
			{
				hudPanel = PanelManager.Instance.GetPanel<HUDPanel>();
			}
			return hudPanel;
		}
	}

	public MapPanel MapPanelRef
	{
		get 
		{
			if(mapPanel == null)
			{
				mapPanel = PanelManager.Instance.GetPanel<MapPanel>();
			}
			return mapPanel;
		}
	}

	public override bool IsUIMoment ()
	{
		return true;
	}

	public override void PrepareMoment ( bool firstMomentAfterRestart = false )
	{
		// A prepared moment returns at once, so repeated calls do not reset candy or show the
		// splash again.
		if(prepared)
			return;

		base.PrepareMoment(false);

		if (CandyManager.Instance != null)
		{
			CandyManager.Instance.ResetCandyAmount();
			CandyManager.Instance.ResetItemsBoughtCount();
		}
		
        SplashPanelRef.Show();
		
		// Removing before adding keeps a single subscription, so the handler runs once per event
		// even if it was left subscribed earlier.
		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		PanelManager.Instance.onPanelHidden += OnPanelHidden;
		
		PanelManager.Instance.onPanelShown -= OnPanelShown;
		PanelManager.Instance.onPanelShown += OnPanelShown;
	}

	private void OnPanelShown(Panel panel)
	{
		if(panel is MapPanel)
		{
			MapPanelRef.Overlay.gameObject.SetActive(true);
			
			// Makes the events popup tappable before the hand is placed on it.
			MapPanelRef.EventsPanel.GetComponent<KittyButton>().Interactable = true;
			
			KillFtuPaw();
			ReturnHudPanelToNormal();
			
			HighlightEventPopup();
		}
		else if(panel is CandyStorePanel)
		{
			MapPanelRef.Overlay.gameObject.SetActive(false);

			UnlockQuestCells();

			// The moment is a ScriptableObject asset, which cannot run coroutines, so the wait is
			// started on HouseController; WaitForSecondsRealtime counts real time regardless of
			// time scale.
			HouseController.Instance.StartCoroutine(TriggerCompleteAfterDelay(0.1f));
		}
	}
	
	private void ReturnHudPanelToNormal()
	{
		HUDPanelRef.ShowOverlay(false);
		
		UnlockQuestCells();
		
		HUDPanelRef.UnlockButtons(HUDPanelRef.AllButtons());
		HUDPanelRef.SlidingDrawer.SlideButton.Interactable = true;

		if(HUDPanelRef.SpecialDealBanner != null)
		{
			HUDPanelRef.SpecialDealBanner.LockForFtu = false;
		}
		
		HUDPanelRef.InventoryButton.Interactable = true;
	}
	
	private void OnPanelHidden(Panel panel)
	{
		if(panel is SplashPanel)
		{
			Introduction();
		}
	}
	
	private void Introduction()
	{
		DialoguePanelRef.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, dialogueComponents,
			() =>
			{
				// Candy is granted when the introduction dialogue finishes, before the shop
				// dialogue starts.
				CandyManager.Instance.CandyAmount.Value += PlayerDataManager.Instance.Candy.IntroductionAmount;
				ParticleStorms.Instance.SpawnEasterEggStorm(DialoguePanelRef.transform.position, HUDPanelRef.CandyBar, 32);

				IntroduceShop();
			});
	}
	
	private void IntroduceShop()
	{
		DialoguePanelRef.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, shopDialogueComponents,
			() =>
			{
				HighlightMapButton();
			});
	}
	
	private void HighlightMapButton()
	{
		HUDPanelRef.ShowOverlay(true);
		
		LockQuestCells();
		
		HUDPanelRef.LockButtons(HUDPanelRef.AllButtons());
		HUDPanelRef.SlidingDrawer.SlideButton.Interactable = false;

		if(HUDPanelRef.SpecialDealBanner != null)
		{
			HUDPanelRef.SpecialDealBanner.LockForFtu = true;
		}

		// Every HUD button was locked just above, so this leaves Map as the only one the player
		// can press.
		HUDPanelRef.UnlockButtons(new List<HUDPanel.Buttons>() { HUDPanel.Buttons.Map });

		HUDPanelRef.ShowButtons();

		HUDPanelRef.MapRegionUnlocked(true);
		
		HUDPanelRef.InventoryButton.Interactable = false;
		
		ftuPaw = PawManager.Instance.PlayTapHandOnUI(HUDPanelRef.GetButtonRect(HUDPanel.Buttons.Map), 0.3f, 1.0f);
		ftuPaw.LoopDelay = 1.5f;
	}
	
	private void HighlightEventPopup()
	{
		KillFtuPaw();
		
		LockQuestCells();

		ftuPaw = PawManager.Instance.PlayTapHandOnUI(MapPanelRef.EventsPanel.transform as RectTransform, 0.3f, 1.0f);
		ftuPaw.LoopDelay = 1.5f;
	}

	private void KillFtuPaw()
	{
		if(ftuPaw != null)
		{
			PawManager.Instance.CleanupHand(ftuPaw, true);
			ftuPaw = null;	
		}
	}
	
	public override void TriggerMoment()
	{
		base.TriggerMoment();
	}
	
	private IEnumerator TriggerCompleteAfterDelay(float delay = 0.1f)
	{
		yield return new WaitForSecondsRealtime(delay);
		TriggerComplete();
	}

	protected override void TriggerComplete()
	{
		KillFtuPaw();
		
		// Unsubscribing here stops later splash, map or store panels from re-running this
		// tutorial's steps.
		PanelManager.Instance.onPanelHidden -= OnPanelHidden;
		PanelManager.Instance.onPanelShown -= OnPanelShown;

		StoryMomentManager.Instance.CompleteMomentOnAnytimeGroup(this);
		base.TriggerComplete();

		HUDPanelRef.MapRegionUnlocked(true);
	}

	public override void SetReminder () 
	{

	}
}
