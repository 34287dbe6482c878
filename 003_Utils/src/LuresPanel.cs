/*
 * Lets the player add fish lures for one to three cats before sending them to explore a location,
 * showing the reward chance on a meter and the coin cost on the explore button. Configure sets up
 * normal locations with three fish cells, and ConfigureIslandLures sets up islands with a single
 * island lure and chests. Each cell change writes its count and cost into the panel's fields and
 * recomputes the chance. OnExplore charges the coins, sends every cat and resets one-shot state.
 * The Force methods and ReturnToNormal switch the buttons, lure cells and tutorial hand between
 * tutorial steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorvaRa;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;

public class LuresPanel : Panel
{
    [SerializeField] private TextMeshProUGUI locationBack = null;
    [SerializeField] private TextMeshProUGUI location = null;
    [SerializeField] private TextMeshProUGUI description = null;

    [SerializeField] private Image meterPointer = null;

    [SerializeField] private LuresCell salmonLure = null;
    [SerializeField] private LuresCell tunaLure = null;
    [SerializeField] private LuresCell mackerelLure = null;
    [SerializeField] private LuresCell islandLure = null;

    [SerializeField] private KittyButton mapButton = null;
    [SerializeField] private KittyButton closeButton = null;
    [SerializeField] private KittyButton visitButton = null;

    [SerializeField] private TextMeshProUGUI explore = null;

    [SerializeField] private PodiumGroup singleCatPodium = default(PodiumGroup);
    [SerializeField] private PodiumGroup doubleCatPodium = default(PodiumGroup);
    [SerializeField] private PodiumGroup trippleCatPodium = default(PodiumGroup);

    [SerializeField] private Transform chests = null;

    public delegate void LurePanelShownDelegate();
    private LurePanelShownDelegate showDelegate;
    public delegate void LurePanelExploreDelegate();
    public LurePanelExploreDelegate lurePanelExploreDelegate;

    /// <summary>
    /// When set, the base exploration cost is waived and only lure cost is charged; OnExplore
    /// resets it after every attempt.
    /// </summary>
    public bool forceFreeExploringCost { get; set; }

    /// <summary>
    /// Get the duration the cat will be gone from this location using the current lures
    /// </summary>
    public float ForceExplorationDuration { get; set; }

    /// <summary>
    /// One podium layout: a root object and the cat slots it shows.
    /// </summary>
    [Serializable]
    private struct PodiumGroup
    {
        [SerializeField] private GameObject root;
        [SerializeField] private LuresCatCell[] cells;

        public void SetVisible(bool visible)
        {
            root.SetActive(visible);
        }

        /// <summary>
        /// Fills slots up to the shorter of the slot array and the kitty array; extra kitties or
        /// slots are left as they are.
        /// </summary>
        public void SetCats(CustomKittyAttributes[] kitties)
        {
            for (int i = 0; i < cells.Length && i < kitties.Length; i++)
            {
                cells[i].SetCat(kitties[i]);
            }
        }
    }

    private CustomKittyAttributes[] kitties;

    // Location being explored
    private LocationItem locationItem;

    // Tutorial hand
    private TutorialHand tutorialHand;

    /// <summary>
    /// True while ForceAddLure waits for the player's first lure, which LureAdded uses to move on
    /// to the explore step.
    /// </summary>
    bool forcingUseLures;

    /// <summary>
    /// checkbox is set on forcing. Then when leaving panel it switches to using the correct kitty again
    /// </summary>
    private bool preserveExploringKitty;

    /// <summary>
    /// Lure names unlocked at the player's level; a fish cell shows only if its name is in this
    /// list.
    /// </summary>
    private List<string> unlockedLures;

    public void SetLurePanelExploreDelegate(LurePanelExploreDelegate lurePanelExploreDelegate = null)
    {
        this.lurePanelExploreDelegate = lurePanelExploreDelegate;
    }

    //Configure a lures panel for during story / example display / normal play
    public void Configure(CustomKittyAttributes[] kitties, LocationItem locationItem)
    {
        // Only the podium matching the kitty count is shown, so for any count other than 1, 2 or 3
        // no podium appears.
        singleCatPodium.SetVisible(kitties.Length == 1);
        doubleCatPodium.SetVisible(kitties.Length == 2);
        trippleCatPodium.SetVisible(kitties.Length == 3);

        switch (kitties.Length)
        {
            case 1: singleCatPodium.SetCats(kitties); break;
            case 2: doubleCatPodium.SetCats(kitties); break;
            case 3: trippleCatPodium.SetCats(kitties); break;
        }

        this.kitties = kitties;
        this.locationItem = locationItem;

        // Run before the cells are hooked up, so the meter and the explore label start from the
        // counts already held in the fields.
        CalculateChanceModifier();

        locationBack.text = location.text = locationItem.NameText;
        description.text = Translation.Get("Panels/LuresPanel/Description");

        islandLure.gameObject.SetActive(false);
        chests.gameObject.SetActive(false);

        salmonLure.Configure(Fish.Salmon, kitties.Length);
        // Each fish cell reports its new amount and cost into the panel's fields, then the chance
        // and label are recomputed and the tutorial can advance.
        salmonLure.SetAmountChangedDelegate((amount, cost) =>
        {
            salmonCount = amount;
            salmonCost = cost;
            CalculateChanceModifier();
            LureAdded();
        });

        tunaLure.Configure(Fish.Tuna, kitties.Length);
        tunaLure.SetAmountChangedDelegate((amount, cost) =>
        {
            tunaCount = amount;
            tunaCost = cost;
            CalculateChanceModifier();
            LureAdded();
        });

        mackerelLure.Configure(Fish.Mackarel, kitties.Length);
        mackerelLure.SetAmountChangedDelegate((amount, cost) =>
        {
            mackerelCount = amount;
            mackerelCost = cost;
            CalculateChanceModifier();
            LureAdded();
        });

        // Amounts saved for this location are restored into the cells.
        Lures lures = PlayerLures.Instance.GetLure(locationItem.Id);

        if (lures != null)
        {
            salmonLure.SetAmount(lures.salmon);
            tunaLure.SetAmount(lures.tuna);
            mackerelLure.SetAmount(lures.mackerel);
        }

        unlockedLures = PlayerLevel.Instance.GetUnlockedLures();
        salmonLure.gameObject.SetActive(unlockedLures.Contains("Salmon"));
        tunaLure.gameObject.SetActive(unlockedLures.Contains("Tuna"));
        mackerelLure.gameObject.SetActive(unlockedLures.Contains("Mackerel"));
        
        explore.text = ExplorationCost();
        Show();
    }

    //Configure the lures panel for islands
    public void ConfigureIslandLures(CustomKittyAttributes[] kitties, IslandLocationItem locationItem)
    {
        singleCatPodium.SetVisible(kitties.Length == 1);
        doubleCatPodium.SetVisible(kitties.Length == 2);
        trippleCatPodium.SetVisible(kitties.Length == 3);

        switch (kitties.Length)
        {
            case 1: singleCatPodium.SetCats(kitties); break;
            case 2: doubleCatPodium.SetCats(kitties); break;
            case 3: trippleCatPodium.SetCats(kitties); break;
        }
        this.kitties = kitties;
        this.locationItem = locationItem;

        locationBack.text = location.text = locationItem.NameText;
        description.text = Translation.Get("Panels/LuresPanel/ChestsDescription");

        chests.gameObject.SetActive(true);
        salmonLure.gameObject.SetActive(false);
        tunaLure.gameObject.SetActive(false);
        mackerelLure.gameObject.SetActive(false);
        // Islands use one island lure configured for a single kitty, whatever the real kitty
        // count. Its handler does not call LureAdded, so it never advances the forced-lure
        // tutorial step.
        islandLure.Configure(Fish.RainbowTrout, 1);
        islandLure.SetAmountChangedDelegate((amount, cost) =>
        {
            islandCount = amount;
            islandCost = cost;
            CalculateIslandChanceModifier(amount);
        });
        islandLure.gameObject.SetActive(true);

        // Uses whatever islandCount the panel already holds, so the meter is set before any
        // change.
        CalculateIslandChanceModifier(islandCount);
        explore.text = ExplorationCost();
        Show();
    }

    /// <summary>
    /// Base cost scales with kitty count: a level cost of 50 with 3 kitties gives 150.
    /// </summary>
    private int GetBaseCost()
    {
        return PlayerDataManager.Instance.Lures.GetBaseCoinCostForLevel(PlayerLevel.Instance.Level.Value) * kitties.Length;
    }
    /// <summary>
    /// Builds the explore label. With the base cost enabled, 150 base plus 40 of lures gives a coin
    /// sprite and 190; under forced-free only the 40 is shown, and a total of 0 shows the
    /// translated free status.
    /// </summary>
    private string ExplorationCost()
    {
        int amount = 0;

        if (forceFreeExploringCost)
        {
            if (LureCost() > 0)
            {
                amount = LureCost();
            }
            else
            {
                amount = 0;
            }
        }
        else
        {
            if (PlayerDataManager.Instance.Lures.EnableBaseExplorationCost)
            {
                amount += GetBaseCost();
            }
            amount += LureCost();
        }

        return string.Format("{0}\n{1}",
            Translation.Get("Panels/Common/Term/Explore"),
            amount > 0 ? "<sprite name=\"Coin\">" + amount : Translation.Get("Panels/Common/Status/Free"));
    }

    /// <summary>
    /// Same total as the label, as a number; it is the amount OnExplore tries to spend.
    /// </summary>
    private int ExplorationCoinCost()
    {
        int amount = 0;

        if (forceFreeExploringCost)
        {
            if (LureCost() > 0)
            {
                amount = LureCost();
            }
        }
        else
        {
            if (PlayerDataManager.Instance.Lures.EnableBaseExplorationCost)
            {
                amount += GetBaseCost();
            }
            amount += LureCost();
        }

        return amount;
    }
    /// <summary>
    /// Formats a given cost the same way as the explore label.
    /// </summary>
    private string ExplorationCostFormat(int cost)
    {
        return string.Format("{0}\n{1}",
            Translation.Get("Panels/Common/Term/Explore"),
            cost > 0 ? "<sprite name=\"Coin\">" + cost : Translation.Get("Panels/Common/Status/Free"));
    }


    /// <summary>
    /// On an island only the island lure counts; elsewhere the three fish costs are added.
    /// </summary>
    private int LureCost()
    {
        if (locationItem as IslandLocationItem != null)
        {
            return islandCost;
        }
        return salmonCost + tunaCost + mackerelCost;
    }

    [Serializable]
    public enum Fish
    {
        Mackarel,
        Salmon,
        Tuna,
        RainbowTrout
    }

    /// <summary>
    /// Costs and counts written by the cells' amount-changed handlers; LureCost and OnExplore read
    /// them.
    /// </summary>
    int salmonCost;
    int tunaCost;
    int mackerelCost;
    int islandCost;

    int salmonCount;
    int tunaCount;
    int mackerelCount;
    int islandCount;

    float specialRewardChance;
    public float SpecialRewardChance
    {
        get
        {
            return specialRewardChance;
        }
        // Setting the chance also writes it to every selected kitty and turns the meter, so all
        // three stay in step.
        private set
        {
            specialRewardChance = value;
            foreach (var kitty in kitties)
            {
                kitty.LuresChanceModifier = specialRewardChance;
            }
            UpdateChanceText(specialRewardChance);
        }
    }

    /// <summary>
    /// Clears the current explorer and the preserve flag first, so OnHide will not restore the
    /// explorer after cats leave.
    /// </summary>
    public void OnExplore()
    {
        MapManager.Instance.CurrentExplorerKitty = null;

        //resetting the state of preserve exploring kitty as we have just sent someone on their way, so exploration is in play
        preserveExploringKitty = false;


        Singleton<PanelManager>.Instance.GetPanel<MapPanel>().ClearVisitCell();
          #region Audiance
        // Lure spend reported to analytics; on islands this is the island lure cost.
        int amountsent = LureCost();
        if (locationItem as IslandLocationItem != null)
        {
            amountsent = islandCost;
        }
        #endregion
        // Coins are spent only if the player can afford the whole cost; if not, the cannot-afford
        // prompt gets the same amount.
        if (PlayerCurrency.Instance.SpendCoins(ExplorationCoinCost(), PlayerCurrency.SpendTypes.Lures))
        {
            #region Audiance
            Dictionary<string, System.Object> Parameters = new Dictionary<string, object>(){
                { "amount_spent_on_lures", amountsent }
            };
            MKAnalytics.ReportKittyEvent("sent_cat_to_explore", Parameters);
            #endregion
            foreach (var kitty in kitties)
            {
                ExplorationManager.Instance.AddExploringCat(kitty, locationItem, ForceExplorationDuration);
                // The lure record for the location is written once per kitty with the same values.
                // The chance is stored as (chance × 100) / 8, cast to int, so 0.5 becomes 6.
                PlayerLures.Instance.UpdateLure(locationItem.Id, salmonCount, tunaCount, mackerelCount, islandCount, (int)((specialRewardChance * 100) / 8));

                if (kitty != null)
                {
                    var catInHouse = HouseController.Instance.FindCatInRooms(kitty.catId);
                    if (catInHouse != null)
                    {
                        // A cat sent out is taken out of the house if it is currently in a room.
                        HouseController.Instance.RemoveCat(catInHouse.GetComponent<KittyController>(), false);
                    }
                }
            }

            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.KittySentExploring);

            Hide();
        }
        else
        {
            Utils.Currency.OnCannotAfford(ShopItemCost.CostTypes.Coin, ExplorationCoinCost());
        }

        // From here on the steps run whether or not the coins were spent: forced-free is cleared,
        // the explore delegate fires once and is dropped, and the zoomed location refreshes.
        forceFreeExploringCost = false;

        if (lurePanelExploreDelegate != null)
        {
            lurePanelExploreDelegate();
        }

        if (MapManager.Instance.ZoomedLocation != null)
        {
            if (MapManager.Instance.ZoomedLocation.CurrentLocation != null)
            {
                MapManager.Instance.ZoomedLocation.CurrentLocation.ConfigureLocation();
            }
        }

        lurePanelExploreDelegate = null;
    }

    /// <summary>
    /// Maps the chance from 0–1 onto a half turn: the angle is 90 − 180 × chance, so 0 gives 90°,
    /// 0.5 gives 0° and 1 gives −90°.
    /// </summary>
    private void UpdateChanceText(float percentage)
    {
        float angle = ((-90 + percentage * 180) * -1);
        meterPointer.rectTransform.eulerAngles = new Vector3(0, 0, angle);

        specialRewardChance = percentage;
    }

    /// <summary>
    /// Builds the lure combo from the three counts, asks the location for the chance, and stores
    /// the combo on ExplorationManager for the exploration that follows.
    /// </summary>
    private void CalculateChanceModifier()
    {
        LocationItem.LureCombo lc = new LocationItem.LureCombo(salmonCount, tunaCount, mackerelCount);

        SpecialRewardChance = locationItem.CalculateChance(lc, false);
        ExplorationManager.Instance.LureCombo = lc;
        explore.text = ExplorationCost();
    }

    /// <summary>
    /// The meter shows the amount as a share of the lure limit, cast to float so 2 of 5 gives 0.4
    /// rather than 0. The chance entry for that amount goes to ExplorationManager.
    /// </summary>
    private void CalculateIslandChanceModifier(int amount)
    {
        var chance = Singleton<LuresManager>.Instance.GetChancesForLure(amount);
        SpecialRewardChance = (float)amount / PlayerDataManager.Instance.Lures.MaxLimit;
        ExplorationManager.Instance.Lure = chance;
        explore.text = ExplorationCost();
    }

    /// <summary>
    /// In forced mode the first lure change switches the panel to the allow-explore state.
    /// </summary>
    private void LureAdded()
    {
        //if forced to add a lure, adding one allows the player to explore
        if (forcingUseLures)
        {
            ForceAddLureAllowExplore();
        }

        KillHand();
    }

    /// <summary>
    /// Clears the three fish cells and sets the chance to 0, which turns the meter to 90°.
    /// </summary>
    public void OnClearChance()
    {
        salmonLure.ClearDetails();
        tunaLure.ClearDetails();
        mackerelLure.ClearDetails();
        SpecialRewardChance = 0.0f;
    }

    public void BackToMap()
    {
        Hide();
    }

    //call before the exploration menu shows up, after the lures have been selected
    public void SetPreserveExploringKitty(bool preserve)
    {
        preserveExploringKitty = preserve;
    }

    /// <summary>
    /// The show delegate runs once on the next show, then is dropped.
    /// </summary>
    protected override void OnShow()
    {
        base.OnShow();

        if (showDelegate != null)
        {
            showDelegate();
            showDelegate = null;
        }

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.MI3_Exploration, true);
    }

    /// <summary>
    /// Restores the first kitty as explorer only when the preserve flag is still set, meaning no
    /// exploration started.
    /// </summary>
    protected override void OnHide()
    {
        //if we finish exploration off without exploring, we're resetting the explorer kitty back to default
        if (preserveExploringKitty)
        {
            MapManager.Instance.CurrentExplorerKitty = kitties[0];
            preserveExploringKitty = false;
        }

        KillHand();

        base.OnHide();

        // In free play or after the first-time flow, hiding returns to the map panel zoomed on
        // this location.
        if (StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU())
        {
            Singleton<PanelManager>.Instance.GetPanel<MapPanel>().gameObject.SetActive(true);
            MapLocation mapLoc = MapManager.Instance.GetMapLocationFromLocationItem(locationItem);
            Singleton<PanelManager>.Instance.GetPanel<MapPanel>().ForceZoomedView(mapLoc.LocationItem);
        }
    }

    #region Multi-Kitty Tutorial Flow

    /// <summary>
    /// Force player to add a lure. Disables closing the menu and clicking on locations on the map
    /// Enables showing a hand above a plus button in a tutorial state
    /// </summary>
    public void ForceAddLure(LurePanelShownDelegate showDelegate = null)
    {
        // Locks visit, map and close so the player must add a lure; forcingUseLures lets LureAdded
        // unlock the next step.
        this.showDelegate = showDelegate;

        forcingUseLures = true;
        visitButton.Pulsing = false;
        visitButton.Interactable = false;
        mapButton.Interactable = false;
        closeButton.Interactable = false;

        salmonLure.SetActiveState(true);
        tunaLure.SetActiveState(true);
        mackerelLure.SetActiveState(true);

        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)tunaLure.PlusButton.transform, 0.3f, 1.0f);
        tutorialHand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// Force the player to select lures and give them a visit button on a specific lure
    /// </summary>
    public void ForceAddLureAllowExplore(LurePanelShownDelegate showDelegate = null,
        bool returnToMap = true,
        bool lockActiveState = false)
    {
        this.showDelegate = showDelegate;

        // returnToMap decides whether the map and close buttons, and so the back button, work in
        // this step.
        mapButton.Interactable = returnToMap;
        closeButton.Interactable = returnToMap;

        forcingUseLures = false;

        visitButton.Pulsing = true;
        visitButton.Interactable = true;

        // lockActiveState turns off only the island lure cell.
        if (lockActiveState)
        {
            islandLure.SetActiveState(false);
        }

        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)visitButton.transform, 0.3f, 1.0f);
        tutorialHand.LoopDelay = 1.5f;
    }

    /// <summary>
    /// Used for cases where you might want the kitty to explore without lures
    /// </summary>
    public void ForceVisit()
    {
        // Turns off every lure cell and both exit buttons, leaving only the pulsing visit button.
        visitButton.Pulsing = true;
        mapButton.Interactable = false;
        closeButton.Interactable = false;
        KillHand();
        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)visitButton.transform, 0.3f, 1.0f);
        tutorialHand.LoopDelay = 1.5f;

        salmonLure.SetActiveState(false);
        tunaLure.SetActiveState(false);
        mackerelLure.SetActiveState(false);
        islandLure.SetActiveState(false);
    }

    /// <summary>
    /// Return the panel to it's default state
    /// </summary>
    public void ReturnToNormal()
    {
        // Re-enables every lure cell and both exit buttons, and resets the forced exploration
        // duration to 0.
        visitButton.Pulsing = false;
        mapButton.Interactable = true;
        closeButton.Interactable = true;
        salmonLure.SetActiveState(true);
        tunaLure.SetActiveState(true);
        mackerelLure.SetActiveState(true);
        islandLure.SetActiveState(true);
        ForceExplorationDuration = 0.0f;
    }

    #endregion

    private void KillHand()
    {
        if (tutorialHand)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// Back acts only when the close button is interactable, so every step that locks close also
    /// blocks back.
    /// </summary>
    public override void OnBackPressed()
    {
        if (closeButton.Interactable)
        {
            Hide();
        }
    }
}
