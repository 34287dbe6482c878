/*
 * Shows a cat's profile: its name, picture, rarity badge, one cell per trait, a treat countdown
 * and level progress, plus buttons that keep the cat at home or in the collection. ConfigureKitty
 * stores the attributes, sets the visuals and which buttons are visible, places the panel in the
 * hierarchy and calls Show. OnShow then prices home placement, fills the trait cells and runs the
 * opened delegate once. Keeping the cat at home spends coins through the room selector and adds
 * the cat to a room; keeping it in the collection marks it unowned and unplaced. Hiding removes
 * the cells and the tutorial hand, and removes a cat that is still visiting from the rooms and
 * from the collection. LockClose, the Force methods and ReturnToNormal switch the buttons between
 * forced tutorial choices and normal use.
 */
using TorvaRa;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProfilePanel : Panel
{
    [SerializeField]
    TextMeshProUGUI catName;

    [SerializeField]
    ManagedImage catImage;

    [SerializeField]
    ProfileCell profilePrefab;

    [SerializeField]
    Transform profileScrollParent;

    [SerializeField]
    KittyButton infoButton;

    [SerializeField]
    ManagedImage profileBadge;

    [SerializeField]
    KittyButton addToCollection;

    [SerializeField]
    KittyButton addToHome;

    [SerializeField]
    TextMeshProUGUI addToHomeText;

    List<ProfileCell> profileCells;

    /// <summary>
    /// Set by ConfigureKitty and read by every button handler, OnShow, Update and OnHide.
    /// </summary>
    CustomKittyAttributes attributes;

    [SerializeField]
    KittyButton closeButton;

    [Header("Treats"), SerializeField]
    Image selectedTreatBackground;

    [SerializeField]
    ManagedImage selectedTreatImage;

    [SerializeField]
    TextMeshProUGUI countdownText;

    [SerializeField]
    MultipliersCell selectedTreatMultipliersCell;

    [SerializeField]
    LevelProgress levelProgress;

    /// <summary>
    /// Invoked on the next OnShow and then cleared, so it runs once.
    /// </summary>
    ProfilePanelOpenedDelegate openedDelegate;

    TutorialHand tutorialHand;
    /// <summary>
    /// Set by UnlockCatVisitsOnHide; on the next OnHide it is cleared and cat visits are unlocked.
    /// </summary>
    bool unlockVisitsOnClose;
    /// <summary>
    /// Read on each OnShow; the same value is shown, checked, spent and refunded.
    /// </summary>
    int placeCatCost;

    /// <summary>
    /// Set by LockClose and cleared by ReturnToNormal. While it is set, OnShow leaves the home
    /// button's interactable state alone and keeping the cat does not open the inventory panel.
    /// </summary>
    bool locked = false;

    /// <summary>
    /// Adds one cell per CatTraits value, each with a translated title and the bio for the current
    /// attributes. It does not clear first; ClearItems in OnHide removes the previous set of cells.
    /// </summary>
    void FillItems()
    {
        if (profileCells == null)
        {
            profileCells = new List<ProfileCell>();
        }

        ProfileCell newCell;
        foreach (PlayerKitties.CatTraits catTrait in Enum.GetValues(typeof(PlayerKitties.CatTraits)))
        {
            newCell = GameObject.Instantiate(profilePrefab, profileScrollParent);

            if (newCell != null)
            {
                newCell.Configure(Translation.Get("Cats/Trait/{0}/Title", catTrait.ToString()), PlayerKitties.Instance.GetBioDetails(attributes, catTrait));
                profileCells.Add(newCell);
            }
        }
    }

    void ClearItems()
    {
        // Destroys every child of the scroll parent, not only the tracked cells. Unity defers the
        // destruction to the end of the frame.
        foreach(Transform t in  profileScrollParent)
        {
            Destroy(t.gameObject);
        }

        if(profileCells != null)
        {
            profileCells.Clear();
        }
    }

    public static event AddedToCollectionDelegate onCatAddedToCollection;

    public void ConfigureKitty(CustomKittyAttributes attributes, bool showAsModal = false)
    {
        this.attributes = attributes;
        // With null attributes the field is still overwritten with null, but nothing is shown.
        if (attributes == null)
            return;

        catName.text = attributes.Name;

        SpriteCleanUp();
        catImage.SetSprite(
            ManagedSprite.GetParameterWrapper(attributes, false, SpriteManager.TransparentSprite));
        // Order matters: ownership sets button visibility first. RarityCheck then hides the
        // buttons for non-Common cats and brings info back for adventure cats, overriding the
        // first pass.
        ShowButtonsAndRarityUI(attributes);
        RarityCheck(attributes.rarity);

        if (showAsModal)
        {
            // As a modal, the panel moves to the end of its parent's children so it draws over
            // them; otherwise it sits just below the DialoguePanel.
            transform.SetSiblingIndex(transform.parent.childCount);
        }
        else
        {
            transform.SetSiblingIndex(PanelManager.Instance.GetPanel<DialoguePanel>().transform.GetSiblingIndex() - 1);
        }

        panelShowType = showAsModal ? PanelShowType.ModeltNoInteraction : PanelShowType.Fullscreen;

        // Only an info button still active after the rarity checks is touched, and it is hidden
        // for a modal.
        if (infoButton.gameObject.activeInHierarchy)
            infoButton.gameObject.SetActive((!showAsModal));

        Show();
    }
    void SpriteCleanUp()
    {
        catImage.SetSpriteAsTransparent();
    }
    void ShowButtonsAndRarityUI(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            return;
        }

        // Home is offered for any cat that is not owned; the collection only for a cat that is
        // neither owned nor placed.
        addToHome.gameObject.SetActive(!kitty.owned);

        addToCollection.gameObject.SetActive(!kitty.owned && !kitty.placed);

        infoButton.gameObject.SetActive((kitty.rarity != KittyController.Rarity.Hero));

        //Update rarity border
        profileBadge.SetSprite(
        ManagedSprite.GetParameterWrapper(kitty.rarity, null));

    }
    void RarityCheck(KittyController.Rarity rarity)
    {
        //Non-regular cats get no info or keep buttons
        if (rarity != KittyController.Rarity.Common)
        {
            MKLog.Log("DISABLING THE BUTTONS!", "green");
            infoButton.gameObject.SetActive(false);
            addToCollection.gameObject.SetActive(false);
            addToHome.gameObject.SetActive(false);
        }

        //Enabling this option ONLY from attributes
        if (attributes != null && KittyManager.Instance.IsAdventuresKitty(attributes.catId))
        {
            infoButton.gameObject.SetActive(true);
        }
    }

    public void OnInfoSelected()
    {
        NamePanel np = PanelManager.Instance.GetPanel<NamePanel>();

        if (np != null)
        {
            np.Configure(attributes);
            // The confirm delegate only updates the name label on this panel.
            np.SetConfirmDelegate(delegate (string name)
            {
                catName.text = name;
            });
        }
    }

    /// <summary>
    /// Only a cat that is still visiting is taken out of its room and marked unplaced. The camera
    /// returns to panning unless returnToPan is false, even when no cat was found.
    /// </summary>
    void RemoveFromHome(bool returnToPan = true)
    {
        if (attributes == null)
        {
            return;
        }

        var go = HouseController.Instance.FindCatInRooms(attributes.catId);
        if(go != null)
        {
            var kc = go.GetComponent<KittyController>();
            if (kc != null && kc.Attributes.isVisiting)
            {
                HouseController.Instance.RemoveCat(kc, false);
                attributes.placed = false;
                PlayerKitties.Instance.SaveCats(false);
            }
        }
        if (returnToPan)
        {
            MasterCamera.Instance.ReturnToPan(false);
        }
    }

    public void OnAddToHome()
    {
        KillHand();
        MKLog.Log("On Add To Home");
        if (attributes == null)
        {
            return;
        }

        // Any visiting copy of the cat leaves its room before the room selector opens.
        RemoveFromHome();

        RoomSelectorPanel rsp = PanelManager.Instance.GetPanel<RoomSelectorPanel>();

        if (rsp != null)
        {
            rsp.Configure(false, false);
            rsp.ConfigureWithCollection(attributes);

            rsp.SetConfirmDelegate(delegate (RoomManager room)
            {
                // Locks are lifted first, even when the cat is already owned and the handler
                // returns.
                KittySpawner.Instance.LiftVisitingKittyUILocks(attributes, true);

                if (PlayerKitties.Instance.IsOwned(attributes))
                {
                    return;
                }

                // Coins are spent before the room check; a full room gives them back when its
                // message is dismissed.
                if (PlayerCurrency.Instance.SpendCoins(placeCatCost, PlayerCurrency.SpendTypes.PlaceCat))
                {
                    //If there is space in the room
                    if (room.HasAvailableRoom)
                    {
                        Dictionary<string, object> properties = new Dictionary<string, object>
                        {
                            { "keep_mode", "home" }
                        };
                        MKAnalytics.ReportKittyEvent("cat_keep_accepted", properties);
                        // Owned, placed and no longer visiting; because OnHide removes cats only
                        // while they are visiting, this keeps the cat in the house and in the
                        // collection.
                        attributes.owned = true;
                        attributes.placed = true;
                        attributes.isVisiting = false;
                        PlayerKitties.Instance.SaveCats(false);

                        KittySpawner.Instance.LiftVisitingKittyUILocks(attributes, true);

                        Singleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);

                        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddVisitingCatToHouse);

                        NamePanel np = PanelManager.Instance.GetPanel<NamePanel>();
                        if (np != null)
                        {
                            np.Configure(attributes);
                        }

                        GameObject newKitty = HouseController.Instance.AddKitty(attributes, room);
                        if (newKitty != null)
                        {
                            // Started on MasterCamera rather than on this panel, so the coroutine
                            // does not depend on what Hide below does to this panel's object.
                            MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty));
                            newKitty.GetComponent<KittyController>().ForceNonSleepingIdle();
                        }
                        MeetCatQuestFactory.MeetCatQuest.NewCatMet(attributes);

                        if (onCatAddedToCollection != null)
                            onCatAddedToCollection(attributes);
                        Hide();
                    }
                    else
                    {
                        MKLog.Log("No Room!", "red");
                        MessagePanel mp = MessagePanel.ShowMessage(MessagePanel.MessageType.CatLimitReached, new string[] { });

                        if (mp != null)
                        {
                            mp.SetMessageDelegate(delegate ()
                            {
                                // Gives back the placeCatCost spent above when the message is dismissed.
                                PlayerCurrency.Instance.AddCoins(placeCatCost, PlayerCurrency.CurrencyTypes.Soft, "PlaceCatCancelledRefund");
                            });
                        }
                    }
                }
                else
                {
                    // Nothing further happens, and the panel stays open.
                    MKLog.Log("cant afford.", "red");
                }


            },
            null);

            // The room selector's collection option leads to OnAddToCollection on this panel.
            rsp.SetCollectionDelegate(delegate ()
            {
                OnAddToCollection();
            });
        }

    }

    /// <summary>
    /// Waits for the end of the current frame, then enters the kitty camera on the controller found
    /// among the new cat's children.
    /// </summary>
    IEnumerator SetCamNode(GameObject newKitty)
    {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>());
    }

    public void OnAddToCollection()
    {
        if (attributes == null)
        {
            return;
        }

        RemoveFromHome();

        // Clearing isVisiting stops OnHide from removing the cat from the collection.
        attributes.owned = false;
        attributes.placed = false;
        attributes.isVisiting = false;
        PlayerKitties.Instance.SaveCats(false);

        KillHand();

        if (!locked)
        {
            var invPanel = PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>();
            if (invPanel != null)
            {
                invPanel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection);
            }
        }

        Dictionary<string, object> properties = new Dictionary<string, object>
        {
            { "keep_mode", "collection" }
        };
        MKAnalytics.ReportKittyEvent("cat_keep_accepted", properties);
        MKLog.Log("Added cat to collection");
        if (onCatAddedToCollection != null)
        {
            onCatAddedToCollection.Invoke(attributes);
        }

        MeetCatQuestFactory.MeetCatQuest.NewCatMet(attributes);

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddVisitingCatToCollection);

        Hide();
    }

    string PlaceCatCostString(int cost)
    {
        // Example: 1500 gives the coin sprite tag followed by 1,500 under an English culture; n0
        // uses the current culture's group separator and shows no decimals.
        return string.Format("<sprite name=\"Coin\">{0}", cost.ToString("n0"));
    }

    protected override void OnShow()
    {
        base.OnShow();

        // Read again on each show, so the label, the affordability check and the spend all use one
        // value.
        placeCatCost = Utils.Currency.AddCatToHouseCost();
        addToHomeText.text = PlaceCatCostString(placeCatCost);

        FillItems();

        if (!locked)
        {
            // Interactable only when the coins cover the cost; while locked, the false set by
            // LockClose stays.
            addToHome.Interactable = PlayerCurrency.Instance.CanSpendCoins(placeCatCost);
        }

        if (openedDelegate != null)
        {
            openedDelegate.Invoke();
            openedDelegate = null;
        }
        // With firstOpen set, the background, sprite and multipliers are filled; later calls from
        // Update refresh only the countdown.
        UpdateTreatDetails(true);

        // Passed by ref, so Configure can replace the attributes this panel holds.
        levelProgress.Configure(ref attributes, null);
    }

    private void Update()
    {
        UpdateTreatDetails();
    }

    protected override void OnHide()
    {
        ClearItems();
        KillHand();

        if (attributes == null)
        {
            return;
        }

        // Takes any visiting cat out of its room without moving the camera.
        RemoveFromHome(false);

        // A cat still visiting at this point was kept neither at home nor in the collection, since
        // both keep paths clear isVisiting, so it is dropped from the collection and the change is
        // saved.
        if (attributes.isVisiting)
        {
            var go = HouseController.Instance.FindCatInRooms(attributes.catId);
            if (go != null)
            {
                var kc = go.GetComponent<KittyController>();
                if (kc != null)
                {
                    HouseController.Instance.RemoveCat(kc, false);
                }
                attributes.placed = false;
                PlayerKitties.Instance.SaveCats(false);
            }

            PlayerKitties.Instance.CatCollection.Remove(attributes);
            PlayerKitties.Instance.SaveCats(false);

        }

        // Passes false here, where the keep paths pass true.
        KittySpawner.Instance.LiftVisitingKittyUILocks(attributes, false);

        if (unlockVisitsOnClose)
        {
            unlockVisitsOnClose = false;
            LockdownManager.Instance.LockCatVisits = false;
        }

        SpriteCleanUp();

        base.OnHide();
    }

    /// <summary>
    /// Runs every frame from Update as well as once on show.
    /// </summary>
    private void UpdateTreatDetails(bool firstOpen = false)
    {
        bool hasTreat = !attributes.IsTreatComplete();

        if (firstOpen)
        {
            selectedTreatBackground.gameObject.SetActive(hasTreat);
        }

        if (hasTreat)
        {
            var item = TreatsManager.Instance.GetTreatWithName(attributes.treatId);

            if (item != null)
            {
                // Only the first tier's duration and multipliers are used.
                var tier = item.Tiers[0];

                if (firstOpen)
                {
                    selectedTreatImage.SetSprite(
                        ManagedSprite.GetParameterWrapper(item));

                    selectedTreatMultipliersCell.ConfigureMultipliers(tier.explorationLuckMultiplier, tier.coinMultiplier,
                    tier.xpMultiplier,
                    false, 0, true);
                }


                // Example: a treat started at 10:00 with a 4 hour duration shows 1:30 left at
                // 12:30. DateTime.Now is local time, so treatStart is compared as local time.
                TimeSpan timeUntilDone = ((DateTime)attributes.treatStart).AddHours(tier.duration) - DateTime.Now;

                countdownText.text = Utils.Date.TimeFormat(timeUntilDone);
            }
        }
    }

    public void LockClose()
    {
        // Also makes OnBackPressed ignore back presses, since the close button is no longer
        // interactable.
        locked = true;
        closeButton.Interactable = false;
        addToCollection.Interactable = false;
        addToHome.Interactable = false;
    }

    public override void OnBackPressed()
    {
        //Prevent back press if forcing player to add to home
        if (closeButton.Interactable)
        {
            ClosePressed();
        }
    }

    public void LockKittyInfo(bool unlock)
    {
        infoButton.Interactable = unlock;
    }

    /// <summary>
    /// Leaves only the collection button usable and points a looping tutorial hand at it, replacing
    /// any earlier hand; ReturnToNormal restores the buttons.
    /// </summary>
    public void ForceAddToCollection()
    {
        addToCollection.Interactable = true;

        KillHand();

        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)addToCollection.transform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;

        addToCollection.Pulsing = true;
        closeButton.Interactable = false;
        addToHome.Interactable = false;
    }

    public void ForceAddToHouse()
    {
        addToHome.Interactable = true;

        KillHand();

        tutorialHand = PawManager.Instance.PlayTapHandOnUI((RectTransform)addToHome.transform, 0.3f, 1f);
        tutorialHand.LoopDelay = 1.5f;

        addToHome.Pulsing = true;

        closeButton.Interactable = false;
        addToCollection.Interactable = false;
    }

    /// <summary>
    /// Re-enables every button and stops the pulsing. It leaves any tutorial hand in place and
    /// makes the home button interactable without the coin check that OnShow applies.
    /// </summary>
    public void ReturnToNormal()
    {
        locked = false;
        closeButton.Interactable = true;
        addToCollection.Interactable = true;
        addToHome.Interactable = true;
        addToCollection.Interactable = true;

        addToHome.Pulsing = false;
        addToCollection.Pulsing = false;
    }

    public void SetOpenDelegate(ProfilePanelOpenedDelegate openedDelegate)
    {
        this.openedDelegate = openedDelegate;
    }

    public void ClosePressed()
    {
        // A cat that is not placed goes to the collection through OnAddToCollection; a placed cat
        // keeps its state while the panel opens the inventory unless locked, records the meeting
        // and hides.
        if (!PlayerKitties.Instance.IsPlaced(attributes))
        {
            OnAddToCollection();
        }
        else
        {
            KillHand();

            if (!locked)
            {
                InventoryCatCollectionPanel invPanel = PanelManager.Instance.GetPanel<InventoryCatCollectionPanel>();
                if (invPanel != null)
                {
                    invPanel.ConfigureWithType(InventoryCatCollectionPanel.CollectionType.Collection);
                }
            }
            MeetCatQuestFactory.MeetCatQuest.NewCatMet(attributes);

            StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddVisitingCatToCollection);

            Hide();
        }
    }

    /// <summary>
    /// Does nothing when no hand is showing; otherwise it cleans up the hand and clears the
    /// reference.
    /// </summary>
    void KillHand()
    {
        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand, true);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// Takes effect once, on the next OnHide.
    /// </summary>
    public void UnlockCatVisitsOnHide()
    {
        unlockVisitsOnClose = true;
    }
    public delegate void AddedToCollectionDelegate(CustomKittyAttributes kitty);

    public delegate void ProfilePanelOpenedDelegate();
}
