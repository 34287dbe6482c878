/*
 * Panel listing every treat as a cell; picking one the player owns starts giving it to a cat, and
 * picking one with no stock opens the treat shop. Giving routes by camera type through a room
 * choice, a cat choice or straight to spawning. Spawning places the treat prefab on the floor in
 * front of the selected cat, fires tutorial and quest triggers and sends the cat to it. Once all
 * tutorial groups are done, it also takes one treat from stock. ConfigureForFTU switches to a
 * tutorial mode limited to the first cell and one target cat, until Hide calls ReturnToNormal. A
 * rewarded-ad button, offered after a cooldown, grants a random treat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.wellevik.messaging;
using DG.Tweening;
using TorvaRa;
using UnityEngine;
using UnityEngine.UI;

public class TreatsPanel : Panel
{
    [Header("Scroll-view")]
    [SerializeField]
    private TreatsCell cellPrefab;
    [SerializeField]
    private Transform content;

    [SerializeField]
    private KittyButton closeButton;
    [SerializeField]
    private KittyButton buyButton;
    [SerializeField]
    private GameObject treatsTransitionPoints;
    [SerializeField]
    private WatchVideoCamera watchAdButton;
    [SerializeField]
    private Image speechBubble;

    private List<TreatsCell> cells;
    private TutorialHand tutorialHand;
    private bool tutorialMode;
    private int treatIdx;
    private bool forceRotation;
    private string targetTreatCat;

    protected override void OnShow()
    {
        base.OnShow();

        if (cellPrefab != null)
        {
            FillItems();
        }

        // Recomputed on every show, so it replaces any value set by ConfigureForFTU or
        // ReturnToNormal: buying needs every tutorial group completed.
        buyButton.Interactable = StoryMomentManager.Instance.AllTutorialGroupsCompleted();

        // After a watched ad, grants the configured reward and stores the time that the cooldown
        // in Update counts from.
        watchAdButton.SetPlayDelegate(() => {
            OfferTreats(PlayerDataManager.Instance.Ads.TreatRewardAmount);

            DataController.Instance.lastWatchTreatsPanelAdDate.Value = DateTime.Now;
        });
    }

    protected override void OnHide()
    {
        ClearItems();

        PawManager.Instance.CleanupUIHands();

        base.OnHide();
    }

    /// <summary>
    /// Adds amount to a random treat from TreatsManager's pool, but only if the player already has
    /// a record for that treat. The cells are refreshed either way.
    /// </summary>
    private void OfferTreats(
        int amount = 0)
    {
        string treatId = TreatsManager.Instance.GetRandomItem().TreatId;
        Treat treat = PlayerTreats.Instance.GetTreat(treatId);
        if (treat != null)
        {
            treat.amount += amount;
            PlayerTreats.Instance.SaveTreats();

            // The storm looks up treat.name, so it runs only when the player treat was found.
            ParticleStorms.Instance.SpawnTreatsStorm(
                watchAdButton.GetScreenSpace(),
                32,
                TreatsManager.Instance.GetTreatWithName(treat.name));
        }

        foreach (TreatsCell cell in cells)
        {
            cell.UpdateTreatAmount();
        }
    }

    /// <summary>
    /// Checked every frame: the ad button is offered only in free play or after the first-time
    /// flow, and only once the cooldown since the last watch has passed.
    /// </summary>
    private void Update()
    {
        bool shouldShowVideoButton = StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU() && Utils.Date.HasCooldownExpired(
            DataController.Instance.lastWatchTreatsPanelAdDate,
            PlayerDataManager.Instance.Ads.TreatPanelAdWatchCooldown);

        watchAdButton.CanShowAds = shouldShowVideoButton;

        // While the button is offered, the stored watch date is set to DateTime.MinValue; the play
        // delegate set in OnShow sets it back to DateTime.Now.
        if (shouldShowVideoButton)
        {
            DataController.Instance.lastWatchTreatsPanelAdDate.Value = DateTime.MinValue;
        }

        // The speech bubble and the pulsing follow the button's own CanShowAds value.
        speechBubble.gameObject.SetActive(watchAdButton.CanShowAds);

        watchAdButton.Pulsing = watchAdButton.CanShowAds;
    }

    /// <summary>
    /// Does nothing when content is unset; otherwise it destroys all children and empties cells.
    /// </summary>
    private void ClearItems()
    {
        if (content != null)
        {
            foreach (Transform child in content)
            {
                Destroy(child.gameObject);
            }
            cells.Clear();
        }
    }

    private void FillItems()
    {
        if (cells == null)
        {
            cells = new List<TreatsCell>();
        }

        // Creates one cell per entry of TreatsManager.Treats, in order; a failed Instantiate skips
        // that treat.
        for (int i = 0; i < TreatsManager.Instance.Treats.Count; i++)
        {
            TreatsCell cell = Instantiate(cellPrefab, content);
            if (cell == null)
            {
                continue;
            }

            cell.Configure(TreatsManager.Instance.Treats[i]);
            // Selecting a cell highlights only that cell. If the player holds at least one of the
            // treat, it gives the treat and hides the panel; if the count is zero or there is no
            // record, it opens the treat shop.
            cell.SetSelectionDelegate((treatCell, treat) => {
                foreach (TreatsCell t in cells)
                {
                    t.SetActiveBackground(false);
                }

                treatCell.SetActiveBackground(true);

                Treat treatInfo = PlayerTreats.Instance.GetTreat(treat.TreatId);
                if (treatInfo != null)
                {
                    if (treatInfo.amount > 0)
                    {
                        GiveTreat(treat);
                        Hide();
                    }
                    else
                    {
                        Singleton<PanelManager>.Instance.ShowPanel(typeof(ShopTreatsPanel), false);
                    }
                }
                else
                {
                    Singleton<PanelManager>.Instance.ShowPanel(typeof(ShopTreatsPanel), false);
                }
            });

            // In tutorial mode only the first cell stays usable: it gets a looping tap hand and,
            // below, a pulse. Every other cell is made non-interactable.
            if (tutorialMode)
            {
                if (i == 0)
                {
                    tutorialHand = PawManager.Instance.PlayTapHandOnUI(cell.transform as RectTransform, 0.3f);
                    tutorialHand.LoopDelay = 1.5f;
                }
                else
                {
                    cell.GetComponent<KittyButton>().Interactable = false;
                }
            }


            cells.Add(cell);
        }

        if (tutorialMode && cells.Count > 0)
        {
            cells[0].GetComponent<KittyButton>().Pulsing = true;
        }
    }

    /// <summary>
    /// Marks the treat as selected and picks treatIdx, the prefab entry in the treat object's items
    /// used later by AddTreatToRoom and SetTreat. It then hides the HUD and continues by camera:
    /// pan asks for a room, room view asks for a cat, kitty view spawns at once for the selected
    /// kitty.
    /// </summary>
    private void GiveTreat(
        TreatItem treat)
    {
        PlayerTreats.Instance.SelectedTreat = treat;

        TreatObject? treatObject = TreatsManager.Instance.GetTreatObjectWithKey(treat.TreatId);
        treatIdx = UnityEngine.Random.Range(0, treatObject.Value.items.Length - 1);

        SetHUDButtonsVisible(false);

        switch (MasterCamera.Instance.CurrentCamType)
        {
            case CameraNode.CameraNodeTypes.Pan:
                SelectRoom(treat);
                break;
            case CameraNode.CameraNodeTypes.Room:
                SelectCat(treat);
                break;
            case CameraNode.CameraNodeTypes.Kitty:
                SpawnTreat(treat);
                break;
            default:
                break;
        }
    }

    private void SelectRoom(
        TreatItem treat)
    {
        RoomSelectorPanel panel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if (panel != null)
        {
            panel.ConfigureForTreats();
            panel.SetConfirmDelegate(room => {
                // The camera switch waits a frame in a coroutine hosted on MasterCamera rather
                // than on this panel, which is hidden right after GiveTreat. SelectCat runs
                // immediately.
                MasterCamera.Instance.StartCoroutine(SetCamNode(room));

                SelectCat(treat);
            }, OnCancelled);
        }
    }

    private IEnumerator SetCamNode(
        RoomManager room)
    {
        yield return new WaitForEndOfFrame();

        MasterCamera.Instance.EnterRoomCam(room, false);
    }

    /// <summary>
    /// Returns the cats that can take a treat. In tutorial mode the room is ignored and the list
    /// holds at most the target cat: the last common cat in the collection for LAST_COMMON,
    /// otherwise the cat with that id. Outside the tutorial it returns the room's cats that have no
    /// treat, plus those whose treat is complete.
    /// </summary>
    public List<KittyController> KittiesWithoutTreats(
        RoomManager room)
    {
        List<KittyController> availableKitties = new List<KittyController>();

        if (tutorialMode)
        {


            CustomKittyAttributes targetKitty;
            if (targetTreatCat == "LAST_COMMON")
            {
                targetKitty = PlayerKitties.Instance.CatCollection.LastOrDefault(x => x.rarity == KittyController.Rarity.Common);
            }
            else
            {
             targetKitty = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == targetTreatCat);
            }
            
            
            
            if (targetKitty != null)
            {
                availableKitties.Add(HouseController.Instance.FindCatInRooms(targetKitty.catId).GetComponent<KittyController>());
            }

            return availableKitties;
        }

        foreach (KittyController kc in room.RoomKitties.KittiesInRoom)
        {
            if (string.IsNullOrEmpty(kc.Attributes.treatId))
            {
                availableKitties.Add(kc);
            }
            else if (kc.Attributes.IsTreatComplete() && !string.IsNullOrEmpty(kc.Attributes.treatId))
            {
                // A completed treat is cleared here, so every call frees such cats for a new
                // treat.
                kc.Attributes.ClearTreat();
                availableKitties.Add(kc);
            }
        }

        return availableKitties;
    }

    

    /// <summary>
    /// Offers the treat two ways at once: a treats menu on each eligible cat in the current room,
    /// and the SelectCatPanel. Furniture editing stays locked until a choice or a cancel unlocks
    /// it.
    /// </summary>
    private void SelectCat(
        TreatItem treat)
    {
        List<KittyController> availableKitties = KittiesWithoutTreats(HouseController.Instance.CurrentRoom);
        
        ItemPlacement.Instance.LockFurnitureEditing = true;
        
        foreach (KittyController kc in availableKitties)
        {
            // Picking a cat from its menu closes every menu, makes that cat the selected kitty and
            // spawns the treat for it.
            kc.ShowTreatsMenu((selectedKitty) => {
            
                foreach (KittyController at in availableKitties)
                {
                    at.HideTreatsMenu();
                }
                
                PlayerKitties.Instance.SelectedKitty = selectedKitty.Attributes;
                SpawnTreat(treat);

                Singleton<PanelManager>.Instance.GetPanel<SelectCatPanel>().Hide();
            });
        }

        SelectCatPanel panel = Singleton<PanelManager>.Instance.GetPanel<SelectCatPanel>();
        if (panel != null)
        {
            // The tutorial can't be cancelled.
            panel.SetCancelEnabled(!tutorialMode);

            // Recomputes the list to close the menus. The treat goes to
            // PlayerKitties.SelectedKitty; selected is only checked for being in the current room,
            // and anything else cancels.
            panel.SetCatSelectionDelegate(selected => {
                foreach (KittyController at in KittiesWithoutTreats(HouseController.Instance.CurrentRoom))
                {
                    at.HideTreatsMenu();
                }
                
                if (selected != null && selected.Room == HouseController.Instance.CurrentRoom)
                {
                    SpawnTreat(treat);
                }
                else
                {
                    OnCancelled();
                }
                ItemPlacement.Instance.LockFurnitureEditing = false;
            });

            panel.Show();
        }
    }

    /// <summary>
    /// Undoes GiveTreat's setup: drops the selected treat and restores the HUD.
    /// </summary>
    public void OnCancelled()
    {
        PlayerTreats.Instance.SelectedTreat = null;

        SetHUDButtonsVisible(true);
    }

    private void AddTreatToRoom(
        ref GameObject kittyGO,
        TreatItem treat,
        TreatObject obj)
    {
        KittyController kitty = kittyGO.GetComponent<KittyController>();

        // Quaternion.Inverse(Quaternion.identity) is the identity, so a tutorial request resets
        // the cat's rotation. The flag is then cleared, so the reset applies only once.
        if (forceRotation)
        {
            kitty.transform.rotation = Quaternion.Inverse(Quaternion.identity);
        }

        forceRotation = false;

        Vector3 treatPos = kitty.transform.position;

        // A cat not in a prop animation gets the treat one unit ahead: a cat at (2, 0, 5) facing
        // +z puts it at (2, 0, 6). During a prop animation the treat is instead moved along the
        // cat's forward axis by minus the local z of the Treat_Entry point.
        bool spawnNearCam = kitty.CurrentAction != KittyController.CurrentActions.RunningPropAnim;

        if (spawnNearCam)
        {
            treatPos += kitty.transform.forward;
        }
        else
        {
            treatPos -= kitty.transform.forward * treatsTransitionPoints.transform.Find("Treat_Entry").localPosition.z;
        }

        GameObject treatPrefab = Resources.Load<GameObject>(
            "Prefabs/Treats/" + obj.items[treatIdx]);

        // Keeps only the cat's yaw so the treat stands upright.
        Vector3 rotation = kitty.transform.eulerAngles;
        rotation.z = rotation.x = (0);

        GameObject go = Instantiate(treatPrefab, treatPos, Quaternion.Euler(rotation));

        treatPos = go.transform.position;
        // Snaps the treat to the current room's floor height, whatever height the cat is at.
        treatPos.y = HouseController.Instance.CurrentRoom.GroundHeight(true);

        go.transform.position = treatPos;

        KittyTreat kt = go.GetComponent<KittyTreat>();
        kt.TreatID = treat.TreatId;

        // Every treat given counts toward GiveCatTreat; giving one to the cat matching
        // BootsIdentifier also counts toward GiveBootsTreat.
        FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.GiveCatTreat);

        if (kitty.Attributes.catId == PlayerKitties.Instance.BootsIdentifier)
        {
            FtuTriggerQuestFactory.FtuTriggerQuest.TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.GiveBootsTreat);
        }

        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.GiveTreat, false);

        kitty.MoveToTreat(kt, true);

        // Tutorial treats are free: stock drops by one only once every tutorial group is complete.
        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            Treat treatInfo = PlayerTreats.Instance.GetTreat(treat.TreatId);
            if (treatInfo != null)
            {
                --treatInfo.amount;
                PlayerTreats.Instance.SaveTreats();
            }
        }
    }

    private bool InTreatAnimation(
        KittyController kitty)
    {
        return kitty.CurrentAction == KittyController.CurrentActions.WalkingToTreat ||
               kitty.CurrentAction == KittyController.CurrentActions.RunningTreatAnim;
    }

    /// <summary>
    /// Retries GiveTreat one frame later, after SpawnTreat's possible camera change, so routing by
    /// camera type runs again.
    /// </summary>
    private IEnumerator GiveTreatIE(
        TreatItem treat)
    {
        yield return new WaitForEndOfFrame();

        GiveTreat(treat);
    }

    /// <summary>
    /// Final step of every route. It restores the HUD and unlocks furniture editing before any
    /// check, so even a null treat leaves the UI usable.
    /// </summary>
    private void SpawnTreat(
        TreatItem treat)
    {
        SetHUDButtonsVisible(true);

        ItemPlacement.Instance.LockFurnitureEditing = false;

        if (treat == null)
        {
            return;
        }

        TreatObject? treatObject = TreatsManager.Instance.GetTreatObjectWithKey(treat.TreatId);
        
        if (treatObject.HasValue)
        {
            GameObject kitty = HouseController.Instance.FindCatInRooms(PlayerKitties.Instance.SelectedKitty.catId);

            // While the tutorial room holds Jude, the treat always goes to that cat, and the
            // method returns without recording the treat on a cat.
            if (tutorialMode && HouseController.Instance.FindJudeInTutorialRoom() != null)
            {
                GameObject judeKitty = HouseController.Instance.FindJudeInTutorialRoom().gameObject;

                if (judeKitty != null)
                {
                    TreatObject temp = treatObject.Value;

                    AddTreatToRoom(ref judeKitty, treat, temp);
                }

                return;
            }

            if (kitty != null)
            {
                // A cat already walking to or eating a treat can't take another. The selection is
                // cleared, kitty view returns to the room, and GiveTreat is retried next frame if
                // this panel is still active.
                if (InTreatAnimation(kitty.GetComponent<KittyController>()))
                {
                    PlayerTreats.Instance.SelectedTreat = null;

                    if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty)
                    {
                        MasterCamera.Instance.ReturnToRoom(false);
                    }

                    if (isActiveAndEnabled)
                    {
                        StartCoroutine(GiveTreatIE(treat));
                    }

                    return;
                }

                TreatObject temp = treatObject.Value;

                AddTreatToRoom(ref kitty, treat, temp);

                // Records the treat and its prefab index on the cat's collection entry and saves,
                // if the cat is in the collection.
                CustomKittyAttributes cat = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == PlayerKitties.Instance.SelectedKitty.catId);
                if (cat != null)
                {
                    cat.SetTreat(treat, treatIdx);

                    PlayerKitties.Instance.SaveCats(false);
                }
            }
        }
    }

    public void OnInfo()
    {
        Singleton<PanelManager>.Instance.ShowPanel(typeof(TreatsInfoPanel), false);
    }

    public void OnBuy()
    {
        Singleton<PanelManager>.Instance.ShowPanel(typeof(ShopTreatsPanel), false);
    }

    /// <summary>
    /// Enters tutorial mode: targetTreatCat is a cat id or LAST_COMMON, and forceRotation resets
    /// the cat's rotation on the next treat. Close and buy stay disabled until ReturnToNormal,
    /// though OnShow recomputes buy.
    /// </summary>
    public void ConfigureForFTU(
        string targetTreatCat,
        bool forceRotation = false)
    {
        this.targetTreatCat = targetTreatCat;
        this.forceRotation = forceRotation;
        closeButton.Interactable = false;
        buyButton.Interactable = false;
        tutorialMode = true;
    }

    public void ReturnToNormal()
    {
        closeButton.Interactable = true;
        buyButton.Interactable = true;
        tutorialMode = false;
        if (cells.Count > 0)
        {
            cells[0].GetComponent<KittyButton>().Pulsing = false;
        }
    }

    /// <summary>
    /// Every hide leaves tutorial mode and removes the tutorial hand.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        ReturnToNormal();

        if (tutorialHand != null)
        {
            PawManager.Instance.CleanupHand(tutorialHand);
            tutorialHand = null;
        }
    }

    /// <summary>
    /// In tutorial mode the HUD and quest UI are left unchanged.
    /// </summary>
    private void SetHUDButtonsVisible(
        bool visible)
    {
        if (!tutorialMode)
        {
            HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
            hudPanel.SetCurrencyButtonsEnabled(visible);

            if (visible)
            {
                hudPanel.ShowButtons();
            }
            else
            {
                hudPanel.HideButtons();
            }

            Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(visible, visible);
        }
    }

    /// <summary>
    /// Back closes the panel only while the close button is usable, so never during the tutorial.
    /// </summary>
    public override void OnBackPressed()
    {
        if (closeButton.Interactable)
        {
            Hide();
        }
    }
}
