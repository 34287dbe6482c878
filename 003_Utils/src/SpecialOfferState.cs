/*
 * A house state that, on entry, asks the house to check the Tipple offer, the current event's
 * offer and the Kola offer, each skipped while the house is processing an action. Execute leaves
 * the state once the active panel is no longer a SpecialCatPanel, and Exit always hands over to
 * ProcessPendingRewardsState.
 */
using UnityEngine;

public class SpecialOfferState : State 
{
	/// <summary>
	/// Tipple counts as shown when its flag is set, or when its target date exists and at least the
	/// configured duration has passed since that date. With a 24 hour duration, that means 24 hours
	/// after the target date. A true result is persisted, and Kola also needs the house flag.
	/// </summary>
	private bool CanShowKola()
	{
		bool hasShownTipple = DataController.Instance.HasShownSpecialCatTippleOffer;
		System.TimeSpan elapsedTimeSinceTippleSpawned = System.DateTime.Now - DataController.Instance.SpecialCatTippleOfferTargetDate;

		if(!hasShownTipple)
		{
			hasShownTipple = elapsedTimeSinceTippleSpawned.TotalHours >= PlayerDataManager.Instance.IAP.SpecialTippleOfferDuration && DataController.Instance.SpecialCatTippleOfferTargetDate > System.DateTime.MinValue;
		}

		if(hasShownTipple)
		{
			DataController.Instance.HasShownSpecialCatTippleOffer.Value = true;
		}

		return house.ShowSpecialKolaDealPanel && hasShownTipple;
	}

	public override void Enter()
	{
		if(house.ShowSpecialDealPanel && !house.IsProcessingAction)
		{
			house.CheckSpecialCatTippleOffer();
		}

		if (house.ShowEventDealPanel)
		{
			var currentSpecialEvent = SpecialEventManager.CurrentSpecialEvent;
			// The event offer is checked only while the event has started, has an offer item, and
			// that item has not been purchased.
			if (currentSpecialEvent != null && 
			    currentSpecialEvent.IsStarted() && 
			    currentSpecialEvent.SpecialOfferIAP != null && 
			    !TorvaRa.MKIAPManager.HasPurchasedItem(currentSpecialEvent.SpecialOfferIAP.friendlyID) &&
			    !house.IsProcessingAction)
			{
				house.CheckEventCatOffer();
			}
		}
		
		if(CanShowKola() && !house.IsProcessingAction)
		{
			house.CheckSpecialCatKolaOffer();
		}
		
	}

	public override void Execute()
	{
		var panel = Singleton<PanelManager>.Instance.GetActivePanel() as SpecialCatPanel;
		if (panel == null && house.StateMachine.IsState(typeof(SpecialOfferState)))
		{
			// exit state if special cat panel has been closed
			Exit();
		}
	}

	public override void Exit()
	{
		house.StateMachine.ChangeState(new ProcessPendingRewardsState());
	}
}
