/*
 * Shows a room's cat count as occupied over capacity and, when the room is full and may still
 * grow, an expand button. Expanding opens the additional-cats panel, whose callback closes the
 * profile, lucky-spin and cat-unlock panels and moves the kitty picked in the room selector into
 * this room. Moving a kitty charges the level-based coin cost, marks it owned and placed, saves,
 * raises onCatAddedToCollection, updates quests and story, spawns it and points the camera at it.
 * Configure must run before OnExpand, which does nothing without a room.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class RoomCountPopup : MonoBehaviour
{
    public delegate void AddedToCollectionDelegate(CustomKittyAttributes kitty);
    public static event AddedToCollectionDelegate onCatAddedToCollection;

    [SerializeField] private TextMeshProUGUI catCount;
    [SerializeField] private KittyButton expandButton;
    private RoomManager room;

    private string CountFormat { get { return "{0} / {1}"; } }

    /// <summary>
    /// Used to check if room cats display should be shown above the room.
    /// </summary>
    public bool IsFull { get { return room.GetTotalKittiesFromRoom() >= room.RoomKitties.TotalNumberOfCats + room.RoomKitties.AdditionalNumberOfCats; } }
    private bool CanExpand { get { return room.AdditionalNumberOfCats < PlayerDataManager.Instance.House.AdditionalCatsAllowedPerRoom; } }

    public void Configure(RoomManager room)
    {
        this.room = room;
        // Capacity is the room's base cat count plus its added slots, e.g. 3 cats in a room of 4
        // plus 1 extra shows 3 / 5.
        catCount.text = string.Format(CountFormat, room.GetTotalKittiesFromRoom(), room.RoomKitties.TotalNumberOfCats + room.AdditionalNumberOfCats);
        expandButton.gameObject.SetActive(IsFull && CanExpand);
    }

    public void OnExpand()
    {
        if(room == null)
        {
            return;
        }

        // Rechecks the per-room limit when pressed, rather than relying on the button visibility
        // set in Configure.
        if(room.AdditionalNumberOfCats >= PlayerDataManager.Instance.House.AdditionalCatsAllowedPerRoom)
        {
            return;
        }

        AdditionalCatsPanel panel = Singleton<PanelManager>.Instance.GetPanel<AdditionalCatsPanel>();

        panel.ShowForRoom(room, delegate ()
        {
            Singleton<PanelManager>.Instance.HidePanel(typeof(ProfilePanel));

            if (Singleton<PanelManager>.Instance.GetPanel<LuckySpinPanel>().UnlockSpecialPanel != null)
            {
                Singleton<PanelManager>.Instance.GetPanel<LuckySpinPanel>().UnlockSpecialPanel.Hide();
            }
            if (ExplorationManager.Instance.CatUnlockSpecialPanel != null)
            {
                ExplorationManager.Instance.CatUnlockSpecialPanel.Hide();
            }

            if (DataController.Instance.DailyRewardsCatUnlockSpecialPanel != null)
            {
                DataController.Instance.DailyRewardsCatUnlockSpecialPanel.Hide();
            }

            Singleton<PanelManager>.Instance.HidePanel(typeof(LuckySpinPanel));
            AddCatToHouse(Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>().SelectedKitty);
        });
    }
    
    IEnumerator SetCamNode(GameObject kitty)
    {
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(kitty.GetComponentInChildren<KittyController>(), false);
    }

    private void AddCatToHouse(CustomKittyAttributes kitty)
    {
        if (kitty == null)
        {
            Debug.LogErrorFormat("[RoomCountPopup] AddCatToHouse(): kitty == null");
            return;
        }
        // Coins are spent before the kitty's flags change, and the cost comes from the player's
        // current level.
        PlayerCurrency.Instance.SpendCoins(Utils.Currency.AddCatToHouseCost(), PlayerCurrency.SpendTypes.PlaceCat);

        kitty.owned = true;
        kitty.placed = true;
        kitty.isVisiting = false;
        // Saved right after the flags change, before the event is raised and the kitty is spawned.
        PlayerKitties.Instance.SaveCats(false);

        if (onCatAddedToCollection != null)
        {
            TorvaRa.MKLog.Log("AddToCollection delegate", "yellow");
            onCatAddedToCollection(kitty);
        }
        KittySpawner.Instance.LiftVisitingKittyUILocks(kitty, true);

        Singleton<KittyQuestManager>.Instance.TriggerFTUProgresS(FtuTriggerQuestFactory.FTUQuestTrigger.MovedCatIntoHouse);
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup(StoryMomentManager.MomentTriggers.AddVisitingCatToHouse);
        GameObject newKitty = HouseController.Instance.AddKitty(kitty, room);
        // Started on MasterCamera, so the end-of-frame wait runs on the camera's object, not on
        // this popup.
        MasterCamera.Instance.StartCoroutine(SetCamNode(newKitty));
        newKitty.GetComponent<KittyController>().ForceNonSleepingIdle();
        MeetCatQuestFactory.MeetCatQuest.NewCatMet(kitty);

        // Only rarity 0 kitties get the name panel.
        if (kitty.rarity ==0)
        {
            NamePanel panel = Singleton<PanelManager>.Instance.GetPanel<NamePanel>();
            if (panel != null)
            {
                panel.Configure(kitty);
            }
        }
    }
}
