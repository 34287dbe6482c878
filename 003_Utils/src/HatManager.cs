/*
 * Tracks how many of each shop hat the player owns and whether each is unlocked, and hands those
 * hats out to kitties. The state is stored as a JSON list under one prefs key. On Awake the
 * manager registers itself as Instance, loads the saved list, adds zero-count entries for
 * catalogue hats missing from it, then registers debug-menu actions. Giving a hat follows the
 * camera mode: room picker, then cat picker, then assignment to the selected kitty. The methods
 * that change an owned count or unlock flag each call SaveHatOwnedCounts, which also refreshes the
 * store panel. Assigning a hat returns the cat's current hat to inventory before spending the new
 * one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TorvaRa;
using System.Linq;

public class HatManager : MonoBehaviour
{
    #region member variables

    /// <summary>
    /// Catalogue of hat definitions set in the inspector; it drives the mismatch check, owned-hat
    /// listing and random picks, and its order is kept by AllOwnedHats.
    /// </summary>
    [SerializeField] List<ShopHatItem> hatItems;
    /// <summary>
    /// Saved per-hat state matched to the catalogue by identifier; the inspector value is
    /// discarded, because LoadHatOwnedCounts replaces the list.
    /// </summary>
    [SerializeField] List<Hat> hats;
    [SerializeField] GameObject spawnParticle;

    /// <summary>
    /// Single prefs key under which the whole hats list is stored as one JSON string.
    /// </summary>
    public const string prefsKey = "HatManager_HatItems";

    #endregion

    #region properties

    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance wins.
    /// </summary>
    public static HatManager Instance { get; private set; }
    public List<ShopHatItem> HatItems { get { return hatItems; } }
    public List<Hat> Hats { get { return hats; } }
	public GameObject SpawnParticle { get { return spawnParticle; } }
    /// <summary>
    /// Set when cat selection starts and cleared only after AssignHatToCat(ShopHatItem) gets past
    /// its checks and places the hat.
    /// </summary>
    public ShopHatItem SelectedHat { get; private set; }
    /// <summary>
    /// These four look up fixed catalogue ids on each access and yield null if the catalogue has no
    /// such id.
    /// </summary>
    public ShopHatItem DruidCowl { get { return GetHatWithId("HAT0049"); } }
    public ShopHatItem Halo { get { return GetHatWithId("HAT0050"); } }
    public ShopHatItem MagiciansHat { get { return GetHatWithId("HAT0048"); } }
    public ShopHatItem DragonHorns { get { return GetHatWithId("HAT0051"); } }

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Load must run before the mismatch check, because loading replaces the hats list and would
    /// discard any entries the check appended.
    /// </summary>
    void Awake()
    {
        Instance = this;

        LoadHatOwnedCounts();
        CheckForItemMismatch();

        AddDebugOptions();
    }

    #endregion

    #region methods

    void AddDebugOptions()
    {
        DebugMenu.Instance.SetFunction("HatController_RandomHatsForAllCats", "Random Hat For All Cats", () => {
            RandomHatForAllCats();
            DebugMenu.Instance.Close();
        });

        DebugMenu.Instance.SetFunction("HatController_RemoveAllHats", "Remove All Hats", () => {
            RemoveAllHats();
            DebugMenu.Instance.Close();
        });

        // Each IncreaseHatOwned call saves on its own, so this writes prefs three times per
        // catalogue hat.
        DebugMenu.Instance.SetFunction("Add3OfEachHat", "Add 3 Of Each Hat", () => {
            foreach (ShopHatItem hat in hatItems)
            {
                IncreaseHatOwned(hat);
                IncreaseHatOwned(hat);
                IncreaseHatOwned(hat);
            }
            DebugMenu.Instance.Close();
        });
    }

    /// <summary>
    /// Empties the list first, so on a first run the default save writes an empty JSON array; the
    /// saved string is then read back and deserialized.
    /// </summary>
    void LoadHatOwnedCounts()
    {
        hats = new List<Hat>();
        // Save default values
        if (!MKPlayerPrefs.HasKey(prefsKey))
            SaveHatOwnedCounts();

        string jsonHats = MKPlayerPrefs.GetString(prefsKey, string.Empty);
        hats = new List<Hat>(JsonHelper.FromJson<Hat>(jsonHats));

    }

    /// <summary>
    /// For each catalogue hat with a non-empty id and no saved entry, this appends a zero-count Hat
    /// whose flag is true for exploration or quest rewards. The additions are not saved here; they
    /// persist with the next change that saves.
    /// </summary>
    void CheckForItemMismatch()
    {
        foreach (ShopHatItem hat in hatItems)
        {
            if (hat == null) continue;
            string id = hat.ItemId;
            if (string.IsNullOrEmpty(id)) continue;

            if (GetHat(id) == null)
            {
                hats.Add(new Hat(id, 0, hat.ExplorationReward || hat.QuestReward, false));
            }
        }
    }

    /// <summary>
    /// Uses the owned-hat overload, so counts are spent and returned; the cats are saved once after
    /// the whole room is processed.
    /// </summary>
    public void RandomHatForAllCatsInRoom(RoomManager room)
    {
        if (room == null)
            return;

        foreach (KittyController kitty in room.RoomKitties.KittiesInRoom)
        {
            if (kitty != null)
            {
                AssignHatToCat(kitty);
            }
        }

        PlayerKitties.Instance.SaveCats(false);
    }

    /// <summary>
    /// Unlike the room variant, this draws from the whole catalogue using Unity's integer
    /// Random.Range (upper bound exclusive) and leaves owned counts untouched.
    /// </summary>
    public void RandomHatForAllCats()
    {
        List<RoomManager> allRooms = HouseController.Instance.AllRooms();

        foreach (RoomManager room in allRooms)
        {
            if (room == null)
                continue;

            foreach (KittyController kitty in room.RoomKitties.KittiesInRoom)
            {
                if (kitty != null)
                {
                    kitty.AddHatToKitty(hatItems[Random.Range(0, hatItems.Count)].ItemId);
                }
            }
        }

        PlayerKitties.Instance.SaveCats(false);

    }

    /// <summary>
    /// Clears hats on kitties placed in rooms and on every saved cat record, so cats not loaded in
    /// a room lose theirs too; owned counts are not changed.
    /// </summary>
    public void RemoveAllHats()
    {
        List<RoomManager> allRooms = HouseController.Instance.AllRooms();

        foreach (RoomManager room in allRooms)
        {
            if (room == null)
                continue;

            foreach (KittyController kitty in room.RoomKitties.KittiesInRoom)
            {
                if (kitty != null)
                {
                    kitty.RemoveHatFromKitty();
                }
            }
        }

        foreach (CustomKittyAttributes catAttributes in PlayerKitties.Instance.CatCollection)
        {
            if (catAttributes != null)
                catAttributes.SetHat(string.Empty);
        }

        PlayerKitties.Instance.SaveCats(false);
    }

    /// <summary>
    /// Keeps drawing until it gets a hat that is neither a special-event nor a Kitty Adventures
    /// item; a null draw ends the loop and is returned.
    /// </summary>
    public ShopHatItem GetRandomHat()
    {
        ShopHatItem hat;

        do
        {
            hat = hatItems.RandomItem();
        }
        while (hat != null && (hat.IsSpecialEventItem || hat.IsKittyAdventuresItem));

        return hat;

    }

    /// <summary>
    /// Linear search returning the first entry whose identifier matches exactly, or null for an
    /// empty id or no match.
    /// </summary>
    Hat GetHat(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
            return null;

        return hats.FirstOrDefault(hat => hat.identifier == identifier);

    }
	
    /// <summary>
    /// Does nothing, and skips the save, when the hat has no saved entry.
    /// </summary>
    public void IncreaseHatOwned(ShopHatItem hatItem)
    {
        if (hatItem == null)
            return;

        Hat hat = GetHat(hatItem.ItemId);
		if (hat != null) {
			hat.ownedCount++;
			SaveHatOwnedCounts ();
		}
    }

    public bool IsHatUnlocked(ShopHatItem hatItem)
    {
        if (hatItem == null)
            return false;

        Hat hat = GetHat(hatItem.ItemId);

        if (hat == null)
            return false;

        return hat.unlocked;

    }

    public void SetHatUnlocked(ShopHatItem hatItem)
    {
        if (hatItem == null)
            return;

        Hat hat = GetHat(hatItem.ItemId);
        if (hat != null)
        {
            hat.unlocked = true;
            SaveHatOwnedCounts();
        }

    }

    public void RemoveHatOwned(ShopHatItem hatItem)
    {
        if (hatItem == null)
            return;

        Hat hat = GetHat(hatItem.ItemId);
		if (hat != null) {
			// The count is clamped at zero, so removing from a count of 0 leaves 0 but still
			// saves.
			hat.ownedCount = Mathf.Max(0, hat.ownedCount-1);
			SaveHatOwnedCounts ();
		}

    }

    /// <summary>
    /// Takes the saved record directly; callers pass the result of GetHat, which may be null.
    /// </summary>
    public void ReturnHatToInventory(Hat hat)
    {
        if (hat == null)
            return;

        hat.ownedCount++;
        SaveHatOwnedCounts();
    }


    /// <summary>
    /// Refreshes the store first, then serializes the entire list and writes it under prefsKey.
    /// </summary>
    public void SaveHatOwnedCounts()
    {
        // Refresh the store with the new hat count
        StorePanel storePanel = PanelManager.Instance.GetPanel<StorePanel>();
        if(storePanel != null)
            storePanel.Refresh();

        //save the catalog to player prefs
        var jsonHats = JsonHelper.ToJson(hats.ToArray());
        MKPlayerPrefs.SetString(prefsKey, jsonHats);
        MKPlayerPrefs.Save(true);
    }

    /// <summary>
    /// A hat counts as owned only while its count is above zero; a hat that is unlocked but has
    /// count 0 is not owned.
    /// </summary>
    public bool GetHatOwned(string itemID)
    {
        if (string.IsNullOrEmpty(itemID))
            return false;

        Hat hat = GetHat(itemID);
        if (hat == null)
            return false;

        return hat.ownedCount > 0;

    }

    public bool GetHatOwned(ShopHatItem hat)
    {
        if (hat == null)
            return false;

        return GetHatOwned(hat.ItemId);
    }

    /// <summary>
    /// Returns a new list in catalogue order, skipping null catalogue slots.
    /// </summary>
    public List<ShopHatItem> AllOwnedHats()
    {
        List<ShopHatItem> ownedHats = new List<ShopHatItem>();

        foreach (var hat in hatItems)
        {
            if (hat != null)
            {
                if (this.GetHatOwned(hat))
                    ownedHats.Add(hat);
            }
        }

        return ownedHats;

    }

    /// <summary>
    /// Returns 0 when the hat has no saved entry.
    /// </summary>
    public int GetHatOwnedCount(ShopHatItem hatItem)
    {
        Hat hat = GetHat(hatItem.ItemId);
        if (hat == null)
            return 0;

        return hat.ownedCount;

    }

    /// <summary>
    /// Returns the first catalogue entry with that id, or null.
    /// </summary>
    public ShopHatItem GetHatWithId(string hatId)
    {
        if (string.IsNullOrEmpty(hatId))
            return null;

        return hatItems.FirstOrDefault(hat => hat.ItemId == hatId);

    }

    /// <summary>
    /// Restores the HUD, unlocks furniture editing and pans the camera out, then re-enters GiveHat,
    /// which picks its step from the camera type current at that moment.
    /// </summary>
    public void ChangeRooms(ShopHatItem hat)
    {
        if(hat == null)
            return;

        OnCancelled();
        ItemPlacement.Instance.LockFurnitureEditing = false;
        MasterCamera.Instance.ReturnToPan();
        GiveHat(hat);

    }

    /// <summary>
    /// Hides the HUD buttons, then branches on the camera type: pan opens the room picker, room
    /// starts cat selection, and kitty gives the hat to the selected kitty. Any other type leaves
    /// the HUD hidden and does nothing else.
    /// </summary>
    public void GiveHat(ShopHatItem hat)
    {
        if(hat == null)
            return;

        SetHUDButtonsVisible(false);

        switch(MasterCamera.Instance.CurrentCamType)
        {
            case CameraNode.CameraNodeTypes.Pan:
                {
                    SelectRoom(hat);            
                }
                break;
            case CameraNode.CameraNodeTypes.Room:
                {
                    SelectCat(hat);
                }
                break;
            case CameraNode.CameraNodeTypes.Kitty:
                {
                    AssignHatToCat(hat);
                }
                break;

        }

    }

    void SelectRoom(ShopHatItem hat)
    {
        // On confirm, the camera switch is deferred to the end of the frame while SelectCat runs
        // immediately; cancelling only restores the HUD.
        RoomSelectorPanel panel = PanelManager.Instance.GetPanel<RoomSelectorPanel>();

        if (panel != null)
        {
            panel.ConfigureForTreats();
            panel.SetConfirmDelegate((RoomManager room) => {
                MasterCamera.Instance.StartCoroutine(SetCamNode(room));

                SelectCat(hat);
            },
            () => {
                OnCancelled();
            });

        }

    }

    /// <summary>
    /// Started on MasterCamera so it runs on that object rather than on this manager.
    /// </summary>
    IEnumerator SetCamNode(RoomManager room)
    {
        if(room == null)
            yield break;

        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterRoomCam(room, false);

    }

    /// <summary>
    /// Turns off dragging and the collider of cats that cannot wear hats, so only eligible cats can
    /// be picked; RestoreAllCats undoes this.
    /// </summary>
    void DisableNonTargetCats(RoomManager room)
    {
        if(room != null)
        {
            foreach(KittyController cat in room.RoomKitties.KittiesInRoom)
            {
                if(cat == null)
                    continue;

                if(!HatManager.CanWearHat(cat.Attributes))
                {
                    cat.GetComponent<DragKitty>().enabled = false;
                    cat.GetComponentInChildren<Collider>().enabled = false;
                }

            }

        }

    }

    /// <summary>
    /// Re-enables every cat in the room, including cats that were never disabled.
    /// </summary>
    void RestoreAllCats(RoomManager room)
    {
        if (room != null)
        {
            foreach (KittyController cat in room.RoomKitties.KittiesInRoom)
            {
                if (cat == null)
                    continue;

                cat.GetComponent<DragKitty>().enabled = true;
                cat.GetComponentInChildren<Collider>().enabled = true;

            }

        }

    }

    /// <summary>
    /// Eligible cats currently without a hat; returns an empty list for a null room.
    /// </summary>
    List<KittyController> KittiesWithoutHats(RoomManager room)
    {
        List<KittyController> cats = new List<KittyController>();

        if (room == null)
            return cats;

        foreach (KittyController cat in room.RoomKitties.KittiesInRoom)
        {
            if (cat == null)
                continue;

            if (!HatManager.CanWearHat(cat.Attributes))
                continue;

            if (!cat.Attributes.HasHat)
            {
                cats.Add(cat);
            }
        }

        return cats;

    }

	/// <summary>
	/// Enters CatSelectionState, remembers the hat and locks furniture editing. It then offers
	/// three exits: a cat's hat menu, the SelectCatPanel choice, or a room change. Each exit
	/// unlocks editing, restores the cats and exits the state if it is still current.
	/// </summary>
	void SelectCat(ShopHatItem hat)
	{
        HouseController.Instance.StateMachine.ChangeState(new CatSelectionState());

        SelectedHat = hat;

		List<KittyController> availableKitties = KittiesWithoutHats (HouseController.Instance.CurrentRoom);

        DisableNonTargetCats(HouseController.Instance.CurrentRoom);
    
        ItemPlacement.Instance.LockFurnitureEditing = true;

		foreach (KittyController kitty in availableKitties)
		{
			if(kitty == null)
				continue;

			// The list captured here is the one built when selection started; the callback sets
			// SelectedKitty, which is how the ShopHatItem overload finds the cat.
			kitty.ShowHatMenu((KittyController kat) => {

				foreach (KittyController k in availableKitties) 
				{
					if (k != null)
					{
						k.HideHatMenu ();
					}
				}

				PlayerKitties.Instance.SelectedKitty = kat.Attributes;
	            AssignHatToCat(hat);

                //hide the select bar
                PanelManager.Instance.GetPanel<SelectCatPanel>().Hide();

                ItemPlacement.Instance.LockFurnitureEditing = false;

                RestoreAllCats(HouseController.Instance.CurrentRoom);

                if (HouseController.Instance.StateMachine.IsState(typeof(CatSelectionState)))
                {
                    HouseController.Instance.StateMachine.GetCurrentState().Exit();
                }

                
			});

		}

	    SelectCatPanel panel = PanelManager.Instance.GetPanel<SelectCatPanel>();
		if(panel != null)
		{
			// The hat menus are hidden for the cats that are hatless at callback time. The hat is
			// given only if the chosen cat is in the current room, and the overload still takes
			// its target from PlayerKitties.Instance.SelectedKitty.
			panel.SetCatSelectionDelegate(new SelectCatPanel.CatSelectionDelegate((KittyController selected) => {

				//hide the hat menus
	            foreach (KittyController cat in KittiesWithoutHats(HouseController.Instance.CurrentRoom))
                {
                    cat.HideHatMenu();        
                }

                // Give the hat to the selected kitty
                if (selected != null && selected.Room == HouseController.Instance.CurrentRoom)
                {
                    this.AssignHatToCat(hat);
                }
                else
                {
                    OnCancelled();
                }
                    
    			ItemPlacement.Instance.LockFurnitureEditing = false;


				// Clears the room-change callback so it cannot fire after a cat was chosen.
				panel.AllowRoomChange(null);

                RestoreAllCats(HouseController.Instance.CurrentRoom);

                if (HouseController.Instance.StateMachine.IsState(typeof(CatSelectionState)))
                {
                    HouseController.Instance.StateMachine.GetCurrentState().Exit();
                }
			}));

	        // A room change restarts the flow through ChangeRooms with the same hat.
	        panel.AllowRoomChange(() => {
                    
                ChangeRooms(hat);
                    
                RestoreAllCats(HouseController.Instance.CurrentRoom);

                    // Go back to idle state
                if (HouseController.Instance.StateMachine.IsState(typeof(CatSelectionState)))
                {
                    HouseController.Instance.StateMachine.GetCurrentState().Exit();
                }
            });
                

			panel.Show();
		}

	}

    public void OnCancelled()
    {
		SetHUDButtonsVisible (true);
    }

	/// <summary>
	/// The owned check comes before the current hat is returned, so a player with no owned hats
	/// leaves the cat unchanged. For example, owning only A while the cat wears B returns B, then
	/// draws at random from {A, B}.
	/// </summary>
	void AssignHatToCat(KittyController kitty)
	{
		if(kitty == null)
			return;

        if (AllOwnedHats().Count == 0)
            return;

        if (!CanWearHat(kitty.Attributes))
            return;

        // Return currently wom hat
        if (kitty.Attributes.HasHat) {
            ReturnHatToInventory(GetHat(kitty.Attributes.hatId));
        }

        ShopHatItem hat = AllOwnedHats().RandomItem();
        if (hat != null)
        {
            kitty.AddHatToKitty(hat.ItemId);
            this.RemoveHatOwned(hat);
        }

	}

	/// <summary>
	/// HUD buttons are restored first, even when a later check returns early. Ownership is not
	/// checked; RemoveHatOwned simply clamps at zero. The Kitty Adventures reward is marked claimed
	/// whenever that manager exists.
	/// </summary>
	public void AssignHatToCat( ShopHatItem hat )
	{
		SetHUDButtonsVisible (true);
        if (hat == null)
            return;

        if (PlayerKitties.Instance.SelectedKitty == null)
            return;
        
        CustomKittyAttributes attributes = PlayerKitties.Instance.SelectedKitty;
        GameObject kittyObject = HouseController.Instance.FindCatInRooms(attributes.catId);

        if (kittyObject == null)
            return;

        KittyController controller = kittyObject.GetComponent<KittyController>();

        if (controller == null)
            return;

        if (!CanWearHat(controller.Attributes))
        	return;

        // Return currently wom hat
        if (controller.Attributes.HasHat) {
            ReturnHatToInventory(GetHat(controller.Attributes.hatId));
        }

        controller.AddHatToKitty(hat.ItemId, true);
        this.RemoveHatOwned(hat);

        SelectedHat = null;

        if (KittyAdventuresManager.Instance != null)
        {
            KittyAdventuresManager.Instance.IsHatRewardClaimed = true;
        }
            
	}

	/// <summary>
	/// Common cats are always allowed; other rarities need a KittyItem with hatNotAllowed false,
	/// and an unknown item means no. With checkAlreadyWearing, a cat whose saved record has a hat
	/// is also refused.
	/// </summary>
	public static bool CanWearHat(CustomKittyAttributes attributes, bool checkAlreadyWearing = false)
	{
		if (attributes == null)
			return false;


	    bool allowed = true;

        if (attributes.rarity != KittyController.Rarity.Common)
        { 
            KittyItem item = KittyManager.Instance.GetKittyItem(attributes.catId);
            if (item == null)
                return false;

            allowed = !item.Attributes.hatNotAllowed;
		}

	    if (checkAlreadyWearing)
	    {
	        return allowed && !AlreadyWearingHat(attributes);
	    }

	    return allowed;

	}

    /// <summary>
    /// Checks the saved record looked up by catId, not the attributes object that was passed in.
    /// </summary>
    static bool AlreadyWearingHat(CustomKittyAttributes attributes)
    {
        if (attributes == null)
            return false;

        CustomKittyAttributes catAttrs = PlayerKitties.Instance.GetKitty(attributes.catId);

        if (catAttrs == null)
            return false;

        return catAttrs.HasHat;
    }

    /// <summary>
    /// Sets currency buttons, HUD buttons and both quest-UI flags to the same visibility.
    /// </summary>
    void SetHUDButtonsVisible(bool visible)
    {
    	HUDPanel hudPanel = PanelManager.Instance.GetPanel<HUDPanel>();
    	if(hudPanel != null)
    	{
            hudPanel.SetCurrencyButtonsEnabled(visible);
    		if(visible)
            {
    			hudPanel.ShowButtons(true);
    		}
            else
            {
    			hudPanel.HideButtons(true);	
    		}

    	}

        QuestPopupPanel questPanel = PanelManager.Instance.GetPanel<QuestPopupPanel>();
        questPanel.SetQuestUIVisible(visible, visible);
    }

	#endregion
}
