/*
 * Runs one scene-wide manager that gives treats to cats. GiveTreat guards against re-entry, picks
 * which prefab variant to spawn, hides the HUD and branches on the camera type: from the pan view
 * it asks for a room, moves the camera and then asks for a cat; from a room view it asks for a
 * cat; from a kitty view it spawns at once. Both selection paths end in SpawnTreat, which places
 * the treat through AddTreatToRoom, records it on the cat's attributes and saves. treatIdx and the
 * givingTreat flag are shared across these calls. ConfigureForFTU switches to a tutorial mode that
 * narrows the candidates to one configured cat and leaves the HUD alone.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TreatsManager: MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later instances return early in Awake and never replace
    /// it.
    /// </summary>
    public static TreatsManager Instance { get; private set; }

    [Header("Items")]
    [SerializeField]
    private List<TreatItem> treats;
    public List<TreatItem> Treats {
        get { return treats; }
    }
    [SerializeField]
    [Header("Prefabs")]
    private TreatObject[] treatObjects;
    public TreatObject[] TreatObjects { get { return treatObjects; } }
    [SerializeField]
    [Header("Particles")]
    private ParticleSystem auraParticles;
    public ParticleSystem AuraParticles { get { return auraParticles; } }
    [SerializeField]
    private ParticleSystem heartParticles;
    public ParticleSystem HeartParticles { get { return heartParticles; } }
    /// <summary>
    /// Created in Awake with a fixed key and a default of false, then read as a bool to show the
    /// bonus dialogue only once.
    /// </summary>
    private Observable<bool> firstPlayDialogueShown;
    [SerializeField]
    private GameObject treatsTransitionPoints;
    private bool tutorialMode = false;

    public bool TutorialMode
    {
        get
        {
            return this.tutorialMode;
        }
        set
        {
            this.tutorialMode = value;
        }
    }

    /// <summary>
    /// Chosen in GiveTreat or GiveTreatsAll and read later by AddTreatToRoom and SetTreat, so it
    /// must be set before SpawnTreat runs for a given treat.
    /// </summary>
    private int treatIdx;

    private void Awake()
    {
        if(Instance != null)
            return;
        Instance = this;

        this.firstPlayDialogueShown = new ObservablePrefBool ("Treats_First_Play_Furniture_Shown", false);
    }

    public TreatItem GetRandomItem()
    {
        // The integer Range excludes its upper bound, so with 3 treats rnd is 0, 1 or 2.
        var rnd = UnityEngine.Random.Range(0, this.Treats.Count);

        return this.Treats[rnd];
    }

    public TreatItem GetTreatWithName(string name = null)
    {
        // A null or empty name returns null without searching; otherwise the first entry with a
        // matching TreatId wins.
        if (string.IsNullOrEmpty(name)) {
            return null;
        }

        return this.treats.FirstOrDefault(x => x.TreatId == name);
    }

    public TreatObject? GetTreatObjectWithKey(string key = null)
    {
        // Only a null or empty key yields null here; an unmatched key gives a default TreatObject
        // from FirstOrDefault, which converts to a value that has one.
        if (string.IsNullOrEmpty(key)) {
            return null;
        }

        return this.treatObjects.FirstOrDefault(x => x.key == key);
    }

    public void FurnitureInteractionWithTreatComplete()
    {
        // If this is the first time, show explanation for bonus currency
        if(!this.firstPlayDialogueShown)
        {
            // The flag is set before the dialogue opens, so the explanation shows on the first
            // completed interaction only.
            this.firstPlayDialogueShown.Value = true;
            Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>()
                .ShowDialogue(DialoguePanel.DialogueCharacters.Jude, new DialogueComponent { 
                    expression = DialoguePanel.Expressions.Neutral, 
                    text = Translation.Get("Treats/Manager/FirstPlayOnFurnitureWithBonus/Dialogue"),
                    term = "Treats/Manager/FirstPlayOnFurnitureWithBonus/Dialogue",
                    modal = false
                });
        }
    }

    public ParticleSystem GenerateParticleEffect(ParticleSystem particleSystem, Transform parent)
    {
        // Clones the given system under the parent, then snaps the clone to the parent's world
        // position and rotation.
        var go = Object.Instantiate(particleSystem, parent);
         
        if(go != null)
        {
            go.transform.position = parent.position;
            go.transform.rotation = parent.rotation;
        }

        return go;
    }

    /// <summary>
    /// Enters CatSelectionState, collects candidate cats and offers two ways to choose one: each
    /// cat's own treats menu, or the SelectCatPanel delegate. Both lead to SpawnTreat.
    /// </summary>
    void SelectCat(TreatItem treat)
    {
        if(treat == null)
            return;

        HouseController.Instance.StateMachine.ChangeState(new CatSelectionState());

    	// this happens here so that kitty menus dont show up while another one is made available
    	List<KittyController> availableKitties = KittiesWithoutTreats (HouseController.Instance.CurrentRoom);

        // Stays locked until SpawnTreat or the panel delegate unlocks it.
        ItemPlacement.Instance.LockFurnitureEditing = true;

    	foreach (KittyController kitty in availableKitties) {
    	    // The callback keeps the list built at this moment and hides every menu in it before
    	    // spawning for the tapped cat.
    	    kitty.ShowTreatsMenu (delegate(KittyController kc) { 
                // if a kitty is selected, hide the menus of all available cats
                foreach(KittyController k2 in availableKitties){
    	       	    k2.HideTreatsMenu ();
                }
    	       	PlayerKitties.Instance.SelectedKitty = kc.Attributes;
    	       	SpawnTreat (treat);
                Singleton<PanelManager>.Instance.GetPanel<SelectCatPanel>().Hide();
    	    });
    	}

        SelectCatPanel selectCatPanel = Singleton<PanelManager>.Instance.GetPanel<SelectCatPanel>();
        if(selectCatPanel != null)
        {
            // In tutorial mode the player cannot cancel cat selection.
            selectCatPanel.SetCancelEnabled(!tutorialMode);
            selectCatPanel.SetCatSelectionDelegate(delegate(KittyController selected)
            {
                // hide the menus of all available cats in the current room
                foreach(KittyController k2 in this.KittiesWithoutTreats(HouseController.Instance.CurrentRoom)){
                    k2.HideTreatsMenu ();
                }

                // A null selection, or a cat from another room, is treated as a cancel, which
                // clears the selected treat and releases the givingTreat guard.
                if(selected != null && selected.Room == HouseController.Instance.CurrentRoom)
                {
                    PlayerKitties.Instance.SelectedKitty = selected.Attributes;
                    SpawnTreat(treat);
                }
                else
                {
                    OnCancelled();
                    this.givingTreat = false;
                }

                ItemPlacement.Instance.LockFurnitureEditing = false;

                // The state is exited only if the machine is still in cat selection, so a state
                // change made elsewhere is not undone.
                if(HouseController.Instance.StateMachine.IsState(typeof(CatSelectionState))){
                    HouseController.Instance.StateMachine.GetCurrentState().Exit();
                }
            });

            selectCatPanel.Show();
        }
    }

    public void OnCancelled(){
        // remove selected treat
        PlayerTreats.Instance.SelectedTreat = null;
        this.SetHUDButtonsVisible(true);
    }

    /// <summary>
    /// In tutorial mode the room is ignored and at most one cat is returned: with "LAST_COMMON" it
    /// is the last common-rarity cat in the collection, otherwise the cat whose catId matches.
    /// Outside tutorial mode, cats with no treat are returned, and cats whose treat is complete
    /// have it cleared before being returned.
    /// </summary>
    public List<KittyController> KittiesWithoutTreats(RoomManager room)
    {
        List<KittyController> available = new List<KittyController>();

        if(this.tutorialMode)
        {
            // If in tutorial mode, use cat specified in config
            CustomKittyAttributes kitty;
            if (targetTreatCat == "LAST_COMMON") {
                kitty = PlayerKitties.Instance.CatCollection.LastOrDefault (x => x.rarity == KittyController.Rarity.Common);
            } else {
                kitty = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == this.targetTreatCat);
            }

            if(kitty != null){
                
                available.Add(HouseController.Instance.FindCatInRooms(kitty.catId).
                              GetComponent<KittyController>());
            }
            
        } else
        {
            // otherwise grab all cats in the current room without treats or completed treats
            foreach (KittyController kitty in room.RoomKitties.KittiesInRoom) {
                if (kitty == null) {
                    continue;
                }

                if (string.IsNullOrEmpty (kitty.Attributes.treatId)) {
                    available.Add (kitty);
                } else if (kitty.Attributes.IsTreatComplete () &&
                    !string.IsNullOrEmpty (kitty.Attributes.treatId)) {
                    kitty.Attributes.ClearTreat ();
                    available.Add (kitty);
                }
            }
        }

        return available;
    }

    /// <summary>
    /// Restores the HUD, unlocks editing and clears givingTreat before any check, so every exit,
    /// including a null treat, leaves a new GiveTreat free to start.
    /// </summary>
    void SpawnTreat(TreatItem treat, bool forceGive = false)
    {
        this.SetHUDButtonsVisible(true);
        ItemPlacement.Instance.LockFurnitureEditing = false;
        this.givingTreat = false;

        if(treat == null)
            return;

        var treatObject = GetTreatObjectWithKey(treat.TreatId);

        if(treatObject != null)
        {
            // In tutorial mode the treat goes to Jude in the tutorial room instead of the selected
            // cat, and nothing is recorded on cat attributes.
            if(tutorialMode && HouseController.Instance.FindJudeInTutorialRoom() != null)
            {
                var judeGo = HouseController.Instance.FindJudeInTutorialRoom().gameObject;
                if(judeGo != null)
                {
                    AddTreatToRoom(ref judeGo, treat, treatObject ?? new TreatObject());
                }

                return;
            }

            var selectedKittyGO = HouseController.Instance.FindCatInRooms(PlayerKitties.Instance.SelectedKitty.catId); 

            if (selectedKittyGO != null) {
                // if the cat is already getting a treat, we cant give it a treat
                if (this.InTreatAnimation (selectedKittyGO.GetComponent<KittyController> ())) {
                    // GiveTreatsAll passes forceGive, so a busy cat is simply skipped there. A
                    // single give instead clears the selection, leaves the kitty camera and
                    // retries later.
                    if(forceGive)
                        return;

                    PlayerTreats.Instance.SelectedTreat = null;
                    if (MasterCamera.Instance.CurrentCamType == CameraNode.CameraNodeTypes.Kitty){
                        MasterCamera.Instance.ReturnToRoom (false);
                    }
                    if (this.isActiveAndEnabled) {
                        StartCoroutine (GiveTreatIE(treat));
                    }
                    return;
                }


                AddTreatToRoom (ref selectedKittyGO, treat, treatObject ?? new TreatObject());
                var customKittyAttributes = PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == PlayerKitties.Instance.SelectedKitty.catId);
                if (customKittyAttributes != null) {
                    // Stores the treat together with the same treatIdx that chose the spawned
                    // prefab, then saves the collection.
                    customKittyAttributes.SetTreat (treat, this.treatIdx);
                    PlayerKitties.Instance.SaveCats(false);
                }
            }
        }
    }

    /// <summary>
    /// Waits 0.4 s and re-enters GiveTreat, so the branch taken depends on the camera type at that
    /// moment.
    /// </summary>
    IEnumerator GiveTreatIE(TreatItem treat)
    {
        if (treat == null)
            yield break;

        yield return new WaitForSeconds (.4f);
        GiveTreat (treat);
    }

    /// <summary>
    /// Re-entry guard for GiveTreat; it is cleared by SpawnTreat and by the cancel paths in
    /// SelectCat and SelectRoom.
    /// </summary>
    bool givingTreat = false;
    bool givingAllTreats = false;

    public bool GivingAllTreats
    {
        get
        {
            return this.givingAllTreats;
        }
        set
        {
            this.givingAllTreats = value;
        }
    }

    public void GiveTreat(TreatItem treat)
    {
        if (givingTreat)
            return;

        if (treat == null)
            return;
        
        // Set before the treat object lookup so that a second tap during selection is ignored.
        givingTreat = true;

    	// make sure the selected treat is set
		PlayerTreats.Instance.SelectedTreat = treat;

		var treatObject = GetTreatObjectWithKey(treat.TreatId);

        if(!treatObject.HasValue)
            return;

        // choose which item we will be spawning
        treatIdx = UnityEngine.Random.Range(0, treatObject.Value.items.Length);

        this.SetHUDButtonsVisible(false);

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

    /// <summary>
    /// Spends one choice of treatIdx on every eligible cat in the current room, so all of them get
    /// the same prefab variant. It does not touch the givingTreat guard or open any selection UI.
    /// </summary>
    public void GiveTreatsAll(Treat t, TreatItem treat)
    {
        // same as GiveTreat, but for every cat
        if (treat == null || t == null)
            return;

        RoomManager currentRoom = HouseController.Instance.CurrentRoom;
        if (currentRoom == null)
            return;

        List<KittyController> kitties = currentRoom.RoomKitties.KittiesInRoom;

        PlayerTreats.Instance.SelectedTreat = treat;

        var treatObject = GetTreatObjectWithKey(treat.TreatId);

        if(!treatObject.HasValue)
            return;

        // choose which item we will be spawning
        treatIdx = UnityEngine.Random.Range(0, treatObject.Value.items.Length);

        // if there arent enough treats, show the store panel and return
        if (t.amount < currentRoom.RoomInfoPanel.CheckForBuffs()) 
            Singleton<PanelManager>.Instance.GetPanel<ShopTreatsPanel>().Show();
        else {
            foreach (KittyController k in kitties) {
                if (k == null) {
                    continue;
                }
                // if there are enough treats, for every cat without a treat
                if (t != null && !k.Attributes.HasTreat) {
                    // skip animation
                    PlayerKitties.Instance.SelectedKitty = k.Attributes;
                    SpawnTreat (treat, true);
                }
            }
        }
    }

    /// <summary>
    /// Only configures the room selector. Confirming moves the camera and then asks for a cat;
    /// cancelling clears the selection and releases the guard.
    /// </summary>
    void SelectRoom(TreatItem treat)
    {
        if(treat == null)
            return;
        
        RoomSelectorPanel roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if(roomSelectorPanel != null)
        {
            roomSelectorPanel.ConfigureForTreats();
            roomSelectorPanel.SetConfirmDelegate(delegate(RoomManager room)
            {
                // The coroutine runs on MasterCamera, so its lifetime follows the camera object
                // rather than this manager.
                MasterCamera.Instance.StartCoroutine (SetCamNodeThenSelectCat (room, treat));
            }, 
            delegate()
            {
                this.OnCancelled();
                this.givingTreat = false;
            });
        }
    }

    /// <summary>
    /// SelectCat runs only after SetCamNode has waited a frame and entered the chosen room's
    /// camera.
    /// </summary>
    private IEnumerator SetCamNodeThenSelectCat(RoomManager room, TreatItem treat)
    {
        yield return SetCamNode (room);
        SelectCat (treat);
    }

    IEnumerator SetCamNode(RoomManager room)
    {
        yield return new WaitForEndOfFrame ();
        MasterCamera.Instance.EnterRoomCam (room, false);
    }

    /// <summary>
    /// Spawns the treat prefab near the cat, grounds it, fires quest and story triggers, sends the
    /// cat to the treat and, once the tutorial groups are done, spends one treat from the player's
    /// stock.
    /// </summary>
    void AddTreatToRoom(ref GameObject kittyGO, TreatItem treat, TreatObject obj)
    {
        if(kittyGO == null || treat == null)
            return;

        KittyController kitty = kittyGO.GetComponent<KittyController>();

        if(kitty == null)
            return;

        //our case, we want to make it look forwards when it stops
        if(this.forceRotation)
        {
            // The inverse of identity is identity, so the cat is turned to face world forward.
            kitty.transform.rotation = Quaternion.Inverse(Quaternion.identity);
        }
        this.forceRotation = false;

        var kittyPos = kitty.transform.position;

        //dont place it in front of the cat if it's doing a prop anim
        if (kitty.CurrentAction != KittyController.CurrentActions.RunningPropAnim)
        {
            // place a bit in front of the cat if they need to walk
            kittyPos += kitty.transform.forward;
        }
        else
        {
            // For example, if Treat_Entry has a local z of 0.5, the treat is placed 0.5 units
            // behind the cat instead of one unit in front.
            kittyPos -= kitty.transform.forward * this.treatsTransitionPoints.transform.Find("Treat_Entry").localPosition.z;
        }

        // treatIdx must index obj.items; it was drawn from that array's length in GiveTreat or
        // GiveTreatsAll.
        var treatPrefab = Resources.Load<GameObject>("Prefabs/Treats/" + obj.items[treatIdx]);

        var kittyRot = kitty.transform.eulerAngles;
        // Only the yaw is kept, so the treat stands upright even when the cat is tilted.
        kittyRot.z = kittyRot.x = 0;

        var pTreat = Object.Instantiate(treatPrefab, 
                                         kittyPos,
                                         Quaternion.Euler(kittyRot)
                                        );
        
        // Keep on ground
        kittyPos = pTreat.transform.position;
        // The height is taken from the current room, not the cat's room.
        kittyPos.y = HouseController.Instance.CurrentRoom.GroundHeight();
        pTreat.transform.position = kittyPos;

        KittyTreat treatscriptref = pTreat.GetComponent<KittyTreat>();
        treatscriptref.TreatID = treat.TreatId;

        // trigger any unfinished quests that depend on giving a treat,
        // also give treat to that cat
        FtuTriggerQuestFactory.FtuTriggerQuest.
            TriggerFTUQuestProgress(FtuTriggerQuestFactory.FTUQuestTrigger.GiveCatTreat);
        // Giving to the cat whose id matches BootsIdentifier also advances a separate quest
        // trigger.
        if (kitty.Attributes.catId == PlayerKitties.Instance.BootsIdentifier) {
            FtuTriggerQuestFactory.FtuTriggerQuest.
                TriggerFTUQuestProgress (FtuTriggerQuestFactory.FTUQuestTrigger.GiveBootsTreat);
        }
        StoryMomentManager.Instance.TriggerMomentOnCurrentGroup (StoryMomentManager.MomentTriggers.GiveTreat);

        // tell the kitty to move to the treat then return home
        kitty.MoveToTreat(treatscriptref, true);

        // Treats given during the tutorial groups are not taken from the player's stock.
        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted ()) {
            Treat tr = PlayerTreats.Instance.GetTreat (treat.TreatId);

            if (tr != null) {
                tr.amount -= 1;
                PlayerTreats.Instance.SaveTreats ();
            }
        }
    }

    /// <summary>
    /// True while the cat is walking to a treat or eating one; a null cat counts as not busy.
    /// </summary>
    public bool InTreatAnimation(KittyController kitty){
        return (kitty != null && (
            kitty.CurrentAction == KittyController.CurrentActions.WalkingToTreat ||
            kitty.CurrentAction == KittyController.CurrentActions.RunningTreatAnim));
	}
    
    // the HUD buttons are left untouched while in tutorial mode
    void SetHUDButtonsVisible(bool visible){
		// Outside tutorial mode, currency buttons, HUD buttons and quest UI are all switched
		// together.
		if(!tutorialMode){
            HUDPanel hp = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
	    	if(hp != null){
	    		hp.SetCurrencyButtonsEnabled (visible);
				if(visible){
	    			hp.ShowButtons (true);
	    		} else {
	    			hp.HideButtons (true);
	    		}
	    	}
			Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().SetQuestUIVisible(visible, visible);
	    }
    }

    /// <summary>
    /// Enables tutorial mode. targetTreatCat is either a catId or "LAST_COMMON", and forceRotation
    /// faces the cat forward on the next placement.
    /// </summary>
    public void ConfigureForFTU(string targetTreatCat, bool forceRotation = false){
        this.targetTreatCat = targetTreatCat;
        this.forceRotation = forceRotation;
        this.tutorialMode = true;
    }

    public void ReturnToNormal(){
        // Only the mode flag is reset; targetTreatCat and any unused forceRotation keep their
        // values.
        this.tutorialMode = false;
    }

    private bool forceRotation = false;

    private string targetTreatCat;
}
