/*
 * Holds named, keyed game values, each wrapped in an ObservablePref type built from a fixed string
 * key and a default value. The values are grouped by feature: character introductions, visited
 * locations, reward and ad timestamps, special offers, lucky spin, daily rewards and renovation.
 * The constructor publishes the object through the static Instance and then runs Configure, which
 * creates the single-value wrappers. The dictionary wrappers come from field initializers, which
 * run before the constructor body. Callers use the wrappers directly, the CanShow methods combine
 * an offer's target date with its shown flag, and two properties lazily load data assets from
 * Resources.
 */
using System;
using UnityEngine;

public class DataController {

	const string renovatedRoomsKey = "HouseController_RenovatedRooms_";
	readonly ObservablePrefDictionary<ObservablePrefBool, bool> renovatedRoomsDict = new ObservablePrefDictionary<ObservablePrefBool, bool> (renovatedRoomsKey, false);
	const string renovateStartTimeKey = "HouseController_RenovationStart_";
	readonly ObservablePrefDictionary<ObservablePrefDateTime, DateTime> renovateStartTimeDict = new ObservablePrefDictionary<ObservablePrefDateTime, DateTime> (renovateStartTimeKey, DateTime.MinValue);
	const string renovateStartPlayerAge = "HouseController_RenovationStartPlayerAge_";
	readonly ObservablePrefDictionary<ObservablePrefInt, int> renovateStartPlayerAgeDict = new ObservablePrefDictionary<ObservablePrefInt, int> (renovateStartPlayerAge, 0);
	const string renovateStartPlayerSessions = "HouseController_RenovationStartPlayerSessions_";
	readonly ObservablePrefDictionary<ObservablePrefInt, int> renovateStartPlayerSessionsDict = new ObservablePrefDictionary<ObservablePrefInt, int> (renovateStartPlayerSessions, 0);

	/// <summary>
	/// Every construction overwrites Instance, so other code reaches the DataController built most
	/// recently. Instance is assigned before Configure runs, so anything that reads Instance during
	/// Configure would find the wrappers Configure has not yet assigned still null.
	/// </summary>
	public DataController () {
		Instance = this;
		Configure ();
	}

	/// <summary>
	/// The setter is private, so only the constructor assigns this. It stays null until the first
	/// DataController is constructed.
	/// </summary>
	public static DataController Instance { get; private set; }

	// intro
	const string introductionToCustardKey = "IntroductionToCustard";
	const string introductionToBootsKey = "IntroductionToBoots";
	const string introductionToTacoKey = "IntroductionToTaco";

	public ObservablePrefBool hasIntroducedCustard;
	public ObservablePrefBool hasIntroducedBoots;
	public ObservablePrefBool hasIntroducedTaco;

	// locations visited
	const string locationsVisitedKey = "LocationsVisited_";
	/// <summary>
	/// This is created by a field initializer rather than in Configure, so it already exists before
	/// the constructor body runs.
	/// </summary>
	public readonly ObservablePrefDictionary<ObservablePrefBool, bool> locationsVisited = new ObservablePrefDictionary<ObservablePrefBool, bool> (locationsVisitedKey, false);

	// passive rewards
	const string lastPassiveRewardsCollectedDateKey = "HouseController_LastPassiveRewardsCollectedDate";
	/// <summary>
	/// Configure assigns this with DateTime.MinValue as its default. The ad and offer dates below
	/// use the same default to mean a date that has not been set.
	/// </summary>
	public ObservablePrefDateTime lastPassiveRewardsCollectedDate;

	// tree rewards
	const string lastTreeRewardsCollectedDateKey = "HouseController_LastTreeRewardsCollectedDate";
	public ObservablePrefDateTime lastTreeTrewardsCollectedDate;

	// watch ad from HUD
	const string lastWatchAdHudDateKey = "WatchAdHud_LastDate";
	public ObservablePrefDateTime lastWatchAdHudDate;

	// watch ad from map
	const string lastWatchAdMapDateKey = "WatchAdMap_LastDate";
	public ObservablePrefDateTime lastWatchAdMapDate;

	// watch ad from shop
	const string lastWatchAdShopDateKey = "WatchAdShop_LastDate";
	public ObservablePrefDateTime lastWatchAdShopDate;

	// watch ad from sliding drawer
	const string lastWatchSlidingDrawerAdDateKey = "WatchAdSlidingDrawer_LastDate";
	public ObservablePrefDateTime lastWatchSlidingDrawerAdDate;

	// watch ad from treats panel
	const string lastWatchTreatsPanelAdDateKey = "WatchAdTreatsPanel_LastDate";
	public ObservablePrefDateTime lastWatchTreatsPanelAdDate;

	// watch ad from exploration panel
	const string lastWatchExplorationPanelAdDateKey = "WatchAdExplorationPanel_LastDate";
	public ObservablePrefDateTime lastWatchExplorationPanelAdDate;

	// special deal offer

	const string hasShownSpecialDealOfferKey = "HasShownSpecialDealOffer";
	/// <summary>
	/// This is a private field exposed through a getter-only property below. Callers receive the
	/// instance Configure created but cannot swap in another wrapper.
	/// </summary>
	ObservablePrefBool hasShownSpecialDealOffer;
	const string specialDealOfferTargetDateKey = "SpecialDealOfferTargetDate";
	ObservablePrefDateTime specialDealOfferTargetDate;
	public ObservablePrefBool HasShownSpecialDealOffer => hasShownSpecialDealOffer;
	public ObservablePrefDateTime SpecialDealOfferTargetDate => specialDealOfferTargetDate;

	// Cat event special offer

	const string hasShownSpecialCatEventOfferKey = "HasShownSpecialCatEventOffer";
	ObservablePrefBool hasShownSpecialCatEventOffer;
	const string specialCatEventOfferTargetDateKey = "SpecialCatEventOfferTargetDate";
	ObservablePrefDateTime specialCatEventOfferTargetDate;
	public ObservablePrefBool HasShownSpecialCatEventOffer => hasShownSpecialCatEventOffer;
	public ObservablePrefDateTime SpecialCatEventOfferTargetDate => specialCatEventOfferTargetDate;

	// Cat Tipple special offer

	const string hasShownSpecialCatTippleOfferKey = "HasShownSpecialCatTippleOffer";
	ObservablePrefBool hasShownSpecialCatTippleOffer;
	const string specialCatTippleOfferTargetDateKey = "SpecialCatTippleOfferTargetDate";
	ObservablePrefDateTime specialCatTippleOfferTargetDate;
	public ObservablePrefBool HasShownSpecialCatTippleOffer => hasShownSpecialCatTippleOffer;
	public ObservablePrefDateTime SpecialCatTippleOfferTargetDate => specialCatTippleOfferTargetDate;

	// Cat Kola special offer

	const string hasShownSpecialCatKolaOfferKey = "HasShownSpecialCatKolaOffer";
	ObservablePrefBool hasShownSpecialCatKolaOffer;
	const string specialCatKolaOfferTargetDateKey = "SpecialCatKolaOfferTargetDate";
	ObservablePrefDateTime specialCatKolaOfferTargetDate;
	public ObservablePrefBool HasShownSpecialCatKolaOffer => hasShownSpecialCatKolaOffer;
	public ObservablePrefDateTime SpecialCatKolaOfferTargetDate => specialCatKolaOfferTargetDate;

	/// <summary>
	/// Only Kola has a reset flag and a last level seen, whose default is 0. Neither is consulted
	/// by CanShowKolaOffer.
	/// </summary>
	const string hasResetSpecialCatKolaOfferKey = "HasResetSpecialCatKolaOffer";
	ObservablePrefBool hasResetSpecialCatKolaOffer;
	const string lastLevelSpecialCatKolaOfferSeenKey = "LastLevelSpecialCatKolaOfferSeen";
	ObservablePrefInt lastLevelSpecialCatKolaOfferSeen;

	public ObservablePrefBool HasResetSpecialCatKolaOffer => hasResetSpecialCatKolaOffer;
	public ObservablePrefInt LastLevelSpecialCatKolaOfferSeen => lastLevelSpecialCatKolaOfferSeen;

	// Special offer panel last checked date
	const string specialOfferPanelLastCheckDateKey = "SpecialOfferPanelLastCheckDate";
	/// <summary>
	/// Unlike the offer wrappers, these properties have public setters, so any caller can replace
	/// the wrapper after Configure has created it.
	/// </summary>
	public ObservablePrefDateTime SpecialOfferPanelLastCheckDate { get; set; }

	const string specialEventOfferPanelLastCheckDateKey = "SpecialEventOfferPanelLastCheckDate";
	public ObservablePrefDateTime SpecialEventOfferPanelLastCheckDate { get; set; }

	// luckySpinPanel

	const string luckySpinLastCheckDateKey = "LuckySpinLastCheckDate";
	public ObservablePrefDateTime LuckySpinLastCheckDate { get; set; }

	const string dailyRewardsCurrentDayKey = "DailyRewardCurrentDay";
	public ObservablePrefInt DailyRewardCurrentDay { get; set; }

	const string dailyRewardsLastCheckDateKey = "DailyRewardLastCheckDate";
	public ObservablePrefDateTime DailyRewardLastCheckDate{ get; set; }

	/// <summary>
	/// Nothing in this class assigns this, so it stays null until other code sets it.
	/// </summary>
	public UnlockSpecialPanel DailyRewardsCatUnlockSpecialPanel;

	/// <summary>
	/// These return the same dictionary instances as the private fields. Because the properties are
	/// getter-only, callers cannot replace the dictionaries.
	/// </summary>
	public ObservablePrefDictionary<ObservablePrefInt, int> RenovateStartPlayerAgeDict { get => renovateStartPlayerAgeDict; }
	public ObservablePrefDictionary<ObservablePrefInt, int> RenovateStartPlayerSessionsDict { get => renovateStartPlayerSessionsDict; }

	/// <summary>
	/// Creates each single-value wrapper with its key and default. It must finish before any of
	/// these fields or properties are read, because until then they are null. DateTime.MinValue
	/// marks an unset date, while 0 and false are the unset int and bool.
	/// </summary>
	void Configure () {

		hasIntroducedCustard = new ObservablePrefBool (introductionToCustardKey, false);
		hasIntroducedBoots = new ObservablePrefBool (introductionToBootsKey, false);
		hasIntroducedTaco = new ObservablePrefBool (introductionToTacoKey, false);

		lastPassiveRewardsCollectedDate = new ObservablePrefDateTime (lastPassiveRewardsCollectedDateKey, DateTime.MinValue);
		lastTreeTrewardsCollectedDate = new ObservablePrefDateTime (lastTreeRewardsCollectedDateKey, DateTime.MinValue);

		// ads
		lastWatchAdHudDate = new ObservablePrefDateTime (lastWatchAdHudDateKey, DateTime.MinValue);
		lastWatchAdMapDate = new ObservablePrefDateTime (lastWatchAdMapDateKey, DateTime.MinValue);
		lastWatchAdShopDate = new ObservablePrefDateTime (lastWatchAdShopDateKey, DateTime.MinValue);
		lastWatchSlidingDrawerAdDate = new ObservablePrefDateTime (lastWatchSlidingDrawerAdDateKey, DateTime.MinValue);
		lastWatchTreatsPanelAdDate = new ObservablePrefDateTime (lastWatchTreatsPanelAdDateKey, DateTime.MinValue);
		lastWatchExplorationPanelAdDate = new ObservablePrefDateTime (lastWatchExplorationPanelAdDateKey, DateTime.MinValue);
		hasShownSpecialDealOffer = new ObservablePrefBool (hasShownSpecialDealOfferKey, false);
		specialDealOfferTargetDate = new ObservablePrefDateTime (specialDealOfferTargetDateKey, DateTime.MinValue);

		hasShownSpecialCatTippleOffer = new ObservablePrefBool (hasShownSpecialCatTippleOfferKey, false);
		specialCatTippleOfferTargetDate = new ObservablePrefDateTime (specialCatTippleOfferTargetDateKey, DateTime.MinValue);

		hasShownSpecialCatKolaOffer = new ObservablePrefBool (hasShownSpecialCatKolaOfferKey, false);
		specialCatKolaOfferTargetDate = new ObservablePrefDateTime (specialCatKolaOfferTargetDateKey, DateTime.MinValue);

		hasResetSpecialCatKolaOffer = new ObservablePrefBool (hasResetSpecialCatKolaOfferKey, false);
		lastLevelSpecialCatKolaOfferSeen = new ObservablePrefInt (lastLevelSpecialCatKolaOfferSeenKey, 0);

		hasShownSpecialCatEventOffer = new ObservablePrefBool (hasShownSpecialCatEventOfferKey, false);
		specialCatEventOfferTargetDate = new ObservablePrefDateTime (specialCatEventOfferTargetDateKey, DateTime.MinValue);

		SpecialOfferPanelLastCheckDate = new ObservablePrefDateTime (specialOfferPanelLastCheckDateKey, DateTime.MinValue);
		SpecialEventOfferPanelLastCheckDate = new ObservablePrefDateTime (specialEventOfferPanelLastCheckDateKey, DateTime.MinValue);

		// lucky spin
		LuckySpinLastCheckDate = new ObservablePrefDateTime (luckySpinLastCheckDateKey, DateTime.MinValue);

		// daily rewards
		DailyRewardCurrentDay = new ObservablePrefInt (dailyRewardsCurrentDayKey, 0);
		DailyRewardLastCheckDate = new ObservablePrefDateTime (dailyRewardsLastCheckDateKey, DateTime.MinValue);
	}
		
	/// <summary>
	/// Returns true only when a target date has been set above the MinValue default, that date is
	/// still in the future, and the offer has not been shown. For example, a target of tomorrow
	/// with the flag false returns true. Once the flag is true, or the clock passes the target, it
	/// returns false. It relies on the wrappers comparing against DateTime and negating as a bool.
	/// </summary>
	public bool CanShowTippleOffer () {
		return SpecialCatTippleOfferTargetDate > DateTime.MinValue && SpecialCatTippleOfferTargetDate > DateTime.Now && !HasShownSpecialCatTippleOffer;
	}

	/// <summary>
	/// Applies the same rule as CanShowTippleOffer to Kola's target date and shown flag.
	/// </summary>
	public bool CanShowKolaOffer () {
		return SpecialCatKolaOfferTargetDate > DateTime.MinValue && SpecialCatKolaOfferTargetDate > DateTime.Now && !HasShownSpecialCatKolaOffer;
	}

	/// <summary>
	/// Applies the same rule as CanShowTippleOffer to the event offer's target date and shown flag.
	/// </summary>
	public bool CanShowEventOffer () {
		return SpecialCatEventOfferTargetDate > DateTime.MinValue && SpecialCatEventOfferTargetDate > DateTime.Now && !HasShownSpecialCatEventOffer;
	}

	NamesManager namesManager;
	/// <summary>
	/// Loads the Resources asset named NamesManager on first access and caches it. If the load
	/// returns null because no such asset exists, the field stays null and the load is retried on
	/// every get. Unity's null check also treats a destroyed object as null, which triggers a
	/// reload.
	/// </summary>
	public NamesManager NamesManager {
		get {
			if (namesManager == null) {
				namesManager = Resources.Load<NamesManager> ("NamesManager");
			}
			return namesManager;
		}
	}

	CatBioManager catBioManager;
	/// <summary>
	/// Uses the same lazy, cached load as NamesManager, with the CatBioManager asset, and it
	/// retries in the same way when the result is null.
	/// </summary>
	public CatBioManager CatBioManager {
		get {
			if (catBioManager == null) {
				catBioManager = Resources.Load<CatBioManager> ("CatBioManager");
			}
			return catBioManager;
		}
	}
}
