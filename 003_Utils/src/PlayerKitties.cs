/*
 * Keeps the player's cat collection, the adopted list and the visiting-quest list, and stores each
 * one as JSON under its own key in MKPlayerPrefs. It also spawns collection cats into the house.
 * The collection loads lazily on the first read of CatCollection, and any entries already in
 * memory are merged into what was saved. LoadCats then runs the startup consistency passes and
 * places owned cats into rooms. Cats are added through AddToCatCollection, which keeps one entry
 * per catId and saves, and removed through RemoveCatFromCollection. A stored count stops a
 * collection that has shrunk from being written over the saved one.
 */
using UnityEngine;
using System.Collections.Generic;
using TorvaRa;
using System.Linq;
using System.Collections;
using DG.Tweening;
using System;
using UnityEngine.Profiling;

/// <summary>
/// Managed List and Dictionary related to Cat information and Things to do with catching them
/// </summary>
public class PlayerKitties : MonoBehaviour
{
    /// <summary>
    /// Key for the JSON array of the collection. ForceLoadPlayerCats treats a missing key as a new
    /// player.
    /// </summary>
    private const string prefsKey = "PlayerKitties_Collection";
    /// <summary>
    /// Key for the size last saved, which SaveCats compares against before it writes.
    /// </summary>
    private const string collectionCountKey = "PlayerKitties_CollectionCount";

    /// <summary>
    /// Backing list. Entries already here when the first load runs, for example from the Inspector,
    /// are merged into the list read from prefs.
    /// </summary>
    [SerializeField]
    private List<CustomKittyAttributes> catCollection;
    /// <summary>
    /// Set by the CatCollection getter just before it loads, so the getter triggers the load only
    /// once per instance.
    /// </summary>
    private bool catCollectionInitialized = false;
    /// <summary>
    /// Size the collection is expected to have. SaveCats refuses to write a smaller list,
    /// RemoveCatFromCollection lowers it by one before saving, and each successful save sets it to
    /// the saved size.
    /// </summary>
    private int collectionCount = 0;

    private const string adoptedPrefsKey = "PlayerKitties_Adopted";
    public List<CustomKittyAttributes> AdoptedCollection;

    private const string visitingQuestPrefsKey = "PlayerKitties_VisitingQuest";
    public List<CustomKittyAttributes> KittiesOnVisitingQuests;

    private const string specialCatAddedToCollectionText = "You can find your new special cat, {name}, in your cat collection\n<size=100><sprite name=\"CatButton\"></size>";

    /// <summary>
    /// Static flag read by LoadCats. When it is true, every cat's image is regenerated once and the
    /// flag is reset.
    /// </summary>
    public static bool needsImageRegen = false;

    /// <summary>
    /// Set by the first Awake. Later instances leave it unchanged.
    /// </summary>
    public static PlayerKitties Instance { get; private set; }

    public List<CustomKittyAttributes> CatCollection
    {
        get
        {
            if (!catCollectionInitialized)
            {
                // The flag is raised before the load because ForceLoadPlayerCats reaches this
                // getter again through AddJude, GetKitty and AddToCatCollection. Raising it
                // afterwards would recurse without end.
                catCollectionInitialized = true;
                ForceLoadPlayerCats();
            }
            return catCollection;
        }
        set { catCollection = value; }
    }

    /// <summary>
    /// A cat may explore only if it is in the collection, placed, not already exploring and not of
    /// Hero rarity. Relies on Instance being set.
    /// </summary>
    public static bool CatIsAvailableToExplore(CustomKittyAttributes attributes)
    {
        if (attributes == null)
            return false;

        if (!Instance.IsExploring(attributes) && Instance.IsPlaced(attributes) &&
            attributes.rarity != KittyController.Rarity.Hero)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Builds a new list on every read, so changing the result doesn't change the collection.
    /// </summary>
    public List<CustomKittyAttributes> CatsAvailableForExploration
    {
        get
        {
            return CatCollection.Where(CatIsAvailableToExplore).ToList();
        }
    }

    string SpecialCatAddedToCollectionTerm
    {
        get { return "IAP/PlayerKitties/SpecialCatAddedToCollection"; }
    }

    string SpecialCatAddedToCollectionText
    {
        get
        {
            // Resolved through Translation on every read rather than cached.
            return Translation.Get(SpecialCatAddedToCollectionTerm);
        }
    }
    /// <summary>
    /// Created in Awake, so CatCollectionTest must not run before Awake.
    /// </summary>
    public ObservablePrefBool IsCatCollectionTestLoaded { get; set; }
    private const string catCollectionTestPrefsKey = "TEST_CatCollection";

    /// <summary>
    /// Skips null entries and Hero rarity. Returns a new list on every read.
    /// </summary>
    public List<CustomKittyAttributes> CollectionWithoutHeroCats
    {
        get
        {
            List<CustomKittyAttributes> test = new List<CustomKittyAttributes>();
            foreach (CustomKittyAttributes cat in this.CatCollection)
            {
                if (cat == null)
                {
                    continue;
                }

                if (cat.rarity == KittyController.Rarity.Hero)
                {
                    continue;
                }

                test.Add(cat);
            }

            return test;
        }
    }

    /// <summary>
    /// Cats whose IsInHouse is true, with null entries skipped. GetHomeCount counts from this list.
    /// </summary>
    public List<CustomKittyAttributes> CatCollectionInHouse
    {
        get
        {
            List<CustomKittyAttributes> list = new List<CustomKittyAttributes>();
            foreach (CustomKittyAttributes attributes in this.CatCollection)
            {
                if (attributes == null)
                {
                    continue;
                }

                if (attributes.IsInHouse)
                {
                    list.Add(attributes);
                }
            }

            return list;
        }
    }

    #region HERO CATS
    /// <summary>
    /// Fixed catIds for named cats. The accessors below look each one up in the collection and
    /// return null while the player doesn't own that cat.
    /// </summary>
    public string JudeIdentifier
    {
        get { return "S0000"; }
    }
    public string BootsIdentifier
    {
        get { return "S1000"; }
    }
    public string CustardIdentifier
    {
        get { return "S2000"; }
    }
    public string TacoIdentifier
    {
        get { return "S3000"; }
    }
    public string SirHerbertSherbetIdentifier
    {
        get { return "R0004"; }
    }
    public string TippleIdentifier
    {
        get { return "R0011"; }
    }
    public string KolaIdentifier
    {
        get { return "LE005"; }
    }
    public string NosfurratuIdentifier
    {
        get { return "P0001"; }
    }
    public string JinxyIdentifier
    {
        get { return "LE008"; }
    }
    public string MerlinTheWiseIdentifier
    {
        get { return "LE009"; }
    }
    public string SkellyTheThirdIdentifier
    {
        get { return "LE010"; }
    }
    public string MrsPawsIdentifier
    {
        get { return "LE011"; }
    }
    public string FrostyIdentifier
    {
        get { return "LE012"; }
    }
    public string RudolphIdentifier
    {
        get { return "P0002"; }
    }
    public string SantaPawsIdentifier
    {
        get { return "P0003"; }
    }
    public string SnowyIdentifier
    {
        get { return "UR004"; }
    }
    public string StCatrickIdentifier
    {
        get { return "LE013"; }
    }

    public CustomKittyAttributes Jude
    {
        get { return GetCat(JudeIdentifier); }
    }
    public CustomKittyAttributes Boots
    {
        get { return GetCat(BootsIdentifier); }
    }
    public CustomKittyAttributes Custard
    {
        get { return GetCat(CustardIdentifier); }
    }
    public CustomKittyAttributes Taco
    {
        get { return GetCat(TacoIdentifier); }
    }
    public CustomKittyAttributes Tipple
    {
        get { return GetCat(TippleIdentifier); }
    }
    public CustomKittyAttributes Kola
    {
        get { return GetCat(KolaIdentifier); }
    }
    public CustomKittyAttributes SirHerbertSherbet
    {
        get { return GetCat(SirHerbertSherbetIdentifier); }
    }
    public CustomKittyAttributes Nosfurratu
    {
        get { return GetCat(NosfurratuIdentifier); }
    }
    public CustomKittyAttributes Jinxy
    {
        get { return GetCat(JinxyIdentifier); }
    }
    public CustomKittyAttributes MerlinTheWise
    {
        get { return GetCat(MerlinTheWiseIdentifier); }
    }
    public CustomKittyAttributes SkellyTheThird
    {
        get { return GetCat(SkellyTheThirdIdentifier); }
    }
    public CustomKittyAttributes Rudolph
    {
        get { return GetCat(RudolphIdentifier); }
    }
    public CustomKittyAttributes Frosty
    {
        get { return GetCat(FrostyIdentifier); }
    }
    public CustomKittyAttributes MrsPaws
    {
        get { return GetCat(MrsPawsIdentifier); }
    }
    public CustomKittyAttributes SantaPaws
    {
        get { return GetCat(SantaPawsIdentifier); }
    }

    #endregion

    public CustomKittyAttributes SelectedKitty { get; set; }

    public delegate void AddFurnitureDelegate();
    public AddFurnitureDelegate addFurnitureDelegate;

    /// <summary>
    /// Raised by OnSpecialIAPKittyAdded with the catalogue item of the special cat just granted.
    /// </summary>
    public event Action<KittyItem> onSpecialCatAddedToCollection;

    #region Static Methods
    /// <summary>
    /// Fetches the wrapper for the unknown-cat silhouette resource and passes the fallback sprite
    /// through to ManagedSprite.
    /// </summary>
    public static ManagedSprite.ParameterWrapper GetUnknownSilhouetteSpriteParameterWrapper(Sprite fallbackSprite = null)
    {
        ManagedSprite.ParameterWrapper wrapper = ManagedSprite.GetParameterWrapper("UnfoundCats/Silhouette Unknown", fallbackSprite);
        return wrapper;
    }
    #endregion


    /// <summary>
    /// CAUTION: It is better to get the actual instance of a cat from PlayerKitties.Instance.CatCollection
    /// as opposed to creating a new CustomKittyAttributes and querying that
    /// 
    /// </summary>
    /// <param name="identifier"></param>
    /// <returns></returns>
    public CustomKittyAttributes GetCat(string identifier)
    {
        // An empty id gives null without touching the collection. Otherwise this returns the
        // stored entry with that catId, or null, and reading CatCollection may trigger the first
        // load.
        if (string.IsNullOrEmpty(identifier))
            return null;
        return CatCollection.FirstOrDefault(x => x.catId == identifier);
    }

    /// <summary>
    /// Returns `true` if the sprite for the given `CustomKittyAttributes` has already been loaded in SpriteManager
    /// </summary>
    /// <param name="kitty"></param>
    /// <returns></returns>
    public bool SpriteLoadedFromResources(CustomKittyAttributes kitty)
    {
        // Decided from the cat's category alone: null, Common and adventures cats give false, and
        // every other cat gives true. SpriteManager itself is not queried.
        if (kitty == null)
            return false;

        if (kitty.rarity == KittyController.Rarity.Common)
            return false;

        if (KittyManager.Instance.IsAdventuresKitty(kitty.catId))
            return false;

        return true;
    }

    /// <summary>
    /// Only the four listed catIds count, so other cats of Hero rarity give false here. The startup
    /// rarity pass in LoadCats uses this check.
    /// </summary>
    public bool IsHeroCat(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
            return false;
        return (identifier == JudeIdentifier ||
            identifier == BootsIdentifier ||
            identifier == CustardIdentifier ||
            identifier == TacoIdentifier);
    }

    /// <summary>
    /// Static lookup that returns null instead of failing when no instance exists yet.
    /// </summary>
    public static CustomKittyAttributes GetCustomKittyAttributes(string id)
    {
        if (Instance == null)
        {
            return null;
        }
        return Instance.GetCat(id);
    }

    public CustomKittyAttributes CreateKitty()
    {
        Array randomGender = Enum.GetValues(typeof(KittyController.Gender));
        if (randomGender == null)
            return null;

        // Picks a gender uniformly. Random.Range with int arguments excludes the upper bound, so
        // the index runs from 0 to Length-1.
        KittyController.Gender genderSelection = (KittyController.Gender)randomGender.GetValue(UnityEngine.Random.Range(0, randomGender.Length));
        // Generates attributes with an empty room string. This method doesn't add the result to
        // the collection itself.
        return KittyGenerator.Instance.GenerateNewKittyAttributes(genderSelection, string.Empty, true);
    }

    void Update()
    {
        return;
    }

    #region Test code
    /// <summary>
    /// Generates the given number of cats for testing and flags that the test has been loaded.
    /// </summary>
    /// <param name="count">number of cats to load</param>
    public void CatCollectionTest(int count)
    {
        // Returns if the test pref key exists. It is the same key that Awake passes to
        // IsCatCollectionTestLoaded.
        if (MKPlayerPrefs.HasKey(catCollectionTestPrefsKey))
            return;

        IsCatCollectionTestLoaded.Value = true;

        Debug.LogErrorFormat("CatCollectionTest: loading {0} cats", count);
        CustomKittyAttributes addToCollection;
        RoomManager room = HouseController.Instance.DefaultRoom;
        Array randomGender = Enum.GetValues(typeof(KittyController.Gender));
        KittyController.Gender generatedKittyGender;

        // Each generated cat goes to the default room and is marked not visiting. The collection
        // is saved after each one rather than once at the end.
        for (int newKittys = 0; newKittys < count; newKittys++)
        {
            generatedKittyGender = (KittyController.Gender)randomGender.GetValue(UnityEngine.Random.Range(0, randomGender.Length));
            addToCollection = KittyGenerator.Instance.GenerateNewKittyAttributes(generatedKittyGender, room.RoomNumber, false);

            addToCollection.SetVisiting(false);
            addToCollection.roomNumber = room.RoomNumber;

            SaveCats();
        }
    }
    #endregion

    void Awake()
    {
        // A second instance returns here without registering the debug entry or creating the test
        // flag, and it stays alive.
        if (Instance != null)
        {
            return;
        }
        Instance = this;
        // Adds a debug menu action that spawns a cat and then closes the menu.
        DebugMenu.Instance.SetFunction("PlayerKitties_AddCat", "Add Cat", delegate
        {
            KittySpawner.Instance.AddCat(true, true);
            DebugMenu.Instance.Close();
        });

        IsCatCollectionTestLoaded = new ObservablePrefBool(catCollectionTestPrefsKey, false);
    }

    #region Commands and Analyis

    /// <summary>
    /// Returns true of the CatCollection contains a cat with a matching identifier.
    /// This takes into account both in collections and in visiting list.
    /// </summary>
    public bool ContainsKittyId(string identifier)
    {
        if (string.IsNullOrEmpty(identifier))
            return false;

        // Matches by catId only, so a different object with the same id still counts.
        return CatCollection.Where(kitty => kitty.catId == identifier).ToList().Count > 0;
    }

    /// <summary>
    /// Membership is checked by catId, but the owned flag is read from the object passed in, which
    /// may not be the collection's own entry for that id.
    /// </summary>
    public bool IsOwned(CustomKittyAttributes kitty)
    {
        if (kitty == null)
            return false;

        return (ContainsKittyId(kitty.catId) && kitty.owned);
    }

    /// <summary>
    /// Same pattern as IsOwned, reading the placed flag from the passed object.
    /// </summary>
    public bool IsPlaced(CustomKittyAttributes kitty)
    {
        if (kitty == null)
            return false;

        return (ContainsKittyId(kitty.catId) && kitty.placed);
    }

    /// <summary>
    /// Same pattern as IsOwned, reading the exploring flag from the passed object.
    /// </summary>
    public bool IsExploring(CustomKittyAttributes kitty)
    {
        if (kitty == null)
            return false;

        return (ContainsKittyId(kitty.catId) && kitty.exploring);
    }

    /// <summary>
    /// Starts at 100. A non-Common cat adds its catalogue Multiplier when that is positive, and a
    /// non-Common cat with no catalogue item yields 0. Example: a Rare cat with Multiplier 50 gives
    /// 150, which CatLevelManager then adjusts for the cat's level. A Multiplier of -20 is ignored,
    /// leaving 100.
    /// </summary>
    public int CalculateBaseXP(CustomKittyAttributes kitty)
    {
        if (kitty == null)
            return 0;

        int baseXP = 100;

        if (kitty.rarity != KittyController.Rarity.Common)
        {
            KittyItem item = KittyManager.Instance.GetKittyItem(kitty.catId);
            if (item == null)
            {
                return 0;
            }
            int bonusXP = item.Multiplier;
            if (bonusXP > 0)
            {
                baseXP += bonusXP;
            }
        }

        return Singleton<CatLevelManager>.Instance.GetAdjustedBonus(kitty.level, baseXP);
    }

    /// <summary>
    /// Reads only the exploring flag on each entry and does not consult ExplorationManager.
    /// </summary>
    public bool AreAnyKittiesExploring()
    {
        foreach (CustomKittyAttributes kitty in CatCollection)
        {
            if (kitty == null)
            {
                continue;
            }

            if (kitty.exploring)
                return true;
        }

        return false;
    }

    /// <summary>
    /// inHouse filters on the placed flag alone. With showFindable and a non-Common rarity,
    /// catalogue entries of that rarity are merged in. Union yields the owned entries first, then
    /// catalogue entries the comparer doesn't match to any of them. Example: owning 2 of a rarity
    /// whose catalogue lists 5, including those 2, gives 5 entries, and the first 2 are the
    /// collection's own objects.
    /// </summary>
    public List<CustomKittyAttributes> GetCollectionWithRarity(KittyController.Rarity rarity, bool showFindable = false, bool inHouse = false)
    {
        List<CustomKittyAttributes> catsToReturn = new List<CustomKittyAttributes>();

        foreach (CustomKittyAttributes attributes in CatCollection)
        {
            if (attributes == null)
            {
                continue;
            }

            if (inHouse)
            {
                if (!attributes.placed)
                {
                    continue;
                }
            }

            if (attributes.rarity == rarity)
                catsToReturn.Add(attributes);
        }

        if (showFindable && rarity != KittyController.Rarity.Common)
        {
            catsToReturn = catsToReturn.Union(KittyManager.Instance.GetAttributesFromRarity(rarity), new CustomKittyAttributesComparer()).ToList();
        }

        return catsToReturn;
    }

    /// <summary>
    /// Deferred query over the backing field. It is evaluated when enumerated, so it reflects the
    /// list at that moment and doesn't trigger the lazy load. Non-Common cats must also appear in
    /// KittyManager's list for that rarity, which is fetched again for each cat.
    /// </summary>
    public IEnumerable<CustomKittyAttributes> GetEnumerableCollectionWithRarity(KittyController.Rarity rarity)
    {
        if (rarity == KittyController.Rarity.Common)
        {
            return catCollection.Where(x => x.rarity == rarity);
        }
        else
        {
            return catCollection.Where(x => x.rarity == rarity && KittyManager.Instance.GetAttributesFromRarity(rarity).FirstOrDefault(y => y.catId == x.catId) != null);
        }
    }

    /// <summary>
    /// Does nothing when a cat with this catId is already in the collection or the catalogue has no
    /// item for it.
    /// </summary>
    public void AddHeroCat(string catId, bool createObject = false, string room = null)
    {
        if (string.IsNullOrEmpty(catId))
        {
            return;
        }
        KittyItem newKitty = null;
        CustomKittyAttributes foundAttributes = GetKitty(catId);

        if (foundAttributes == null)
        {
            newKitty = KittyManager.Instance.GetKittyItem(catId);

            if (newKitty != null)
            {
                // A null room falls back to the room number in the catalogue attributes. An empty
                // string is kept as given.
                room = room ?? newKitty.Attributes.roomNumber;
                // addToHouse is true, so the entry is marked owned and placed in that room before
                // it is saved.
                AddKittyToCollection(newKitty, true, room);
                if (createObject)
                {
                    // Looked up again because AddKittyToCollection stores a newly constructed
                    // attributes object, not newKitty.Attributes.
                    foundAttributes = GetKitty(catId);
                    if (foundAttributes != null)
                    {
                        GameObject kittyObject = KittyGenerator.Instance.LoadKittyRig(foundAttributes);
                        if (kittyObject != null)
                        {
                            HouseController.Instance.AddCat(kittyObject, HouseController.Instance.GetRoom(foundAttributes.roomNumber), foundAttributes);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Called during every load. AddHeroCat makes it do nothing once Jude is in the collection.
    /// </summary>
    void AddJude(bool createObject = false)
    {
        CustomKittyAttributes attributes = KittyManager.Instance.GetKittyAttributesWithId(JudeIdentifier);
        if (attributes != null)
            AddHeroCat(attributes.catId, createObject);
    }

    public void AddBoots(bool createObject = false)
    {
        CustomKittyAttributes attributes = KittyManager.Instance.GetKittyAttributesWithId(BootsIdentifier);
        if (attributes != null)
            AddHeroCat(attributes.catId, createObject);
    }

    public void AddCustard(bool createObject = false)
    {
        CustomKittyAttributes attributes = KittyManager.Instance.GetKittyAttributesWithId(CustardIdentifier);
        if (attributes != null)
            AddHeroCat(attributes.catId, createObject);
    }

    public void AddTaco(bool createObject = false)
    {
        CustomKittyAttributes attributes = KittyManager.Instance.GetKittyAttributesWithId(TacoIdentifier);
        if (attributes != null)
            AddHeroCat(attributes.catId, createObject);
    }

    /// <summary>
    /// Goes through room selection via AddToHouse, so the cat joins the collection only when the
    /// player confirms or cancels. The offer cleanup and the analytics event run straight away.
    /// </summary>
    public void AddTipple(string source, string purchaseId)
    {
        AddToHouse(KittyManager.Instance.Tipple);
        OnSpecialIAPKittyAdded(KittyManager.Instance.Tipple);

        Dictionary<string, object> analyticsSegVars = new Dictionary<string, object>()
        {
            {"type", "Cat"},
            {"cat_name", "Tipple"},
            {"source", source},
            {"purchase_id", purchaseId}
        };
        MKAnalytics.ReportKittyEvent("special_offer_tipple_acquired", analyticsSegVars);
    }
    /// <summary>
    /// Adds the cat directly without choosing a room, then shows a dialogue unless ignoreDialogues
    /// is set.
    /// </summary>
    public void AddTippleToCollection(string source, string purchaseId, bool ignoreDialogues = false)
    {
        AddKittyToCollection(KittyManager.Instance.Tipple);
        OnSpecialIAPKittyAdded(KittyManager.Instance.Tipple);

        Dictionary<string, object> analyticsSegVars = new Dictionary<string, object>()
        {
            {"type", "Cat"},
            {"cat_name", "Tipple"},
            {"source", source},
            {"purchase_id", purchaseId}
        };
        MKAnalytics.ReportKittyEvent("special_offer_tipple_acquired", analyticsSegVars);

        // The analytics event has already been sent at this point, so it fires even when no
        // dialogue panel is found.
        if (!ignoreDialogues)
        {
            DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
            if (dialoguePanel == null)
            {
                return;
            }

            // text carries the translated template, and the keywords fill {name} and
            // {catButtonSprite}. No close callback is passed here.
            dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, new DialogueComponent()
            {
                expression = DialoguePanel.Expressions.Neutral,
                text = SpecialCatAddedToCollectionText,
                term = SpecialCatAddedToCollectionTerm,
                keywords = new Translation.KeyWordReplacement[] {
                    new Translation.KeyWordReplacement() { key = "{name}", value = "Tipple" },
                    new Translation.KeyWordReplacement() { key = "{catButtonSprite}", value = "\n<size=100><sprite name=\"CatButton\"></size>"}
                }
            }, null, true);
        }
    }

    /// <summary>
    /// Same flow as AddTipple for Kola, with its own analytics event name.
    /// </summary>
    public void AddKola(string source, string purchaseId)
    {
        AddToHouse(KittyManager.Instance.Kola);
        OnSpecialIAPKittyAdded(KittyManager.Instance.Kola);

        Dictionary<string, object> analyticsSegVars = new Dictionary<string, object>()
        {
            {"type", "Cat"},
            {"cat_name", "Kola"},
            {"source", source},
            {"purchase_id", purchaseId}
        };
        MKAnalytics.ReportKittyEvent("special_offer_kola_acquired", analyticsSegVars);
    }
    /// <summary>
    /// Same flow as AddTippleToCollection for Kola.
    /// </summary>
    public void AddKolaToCollection(string source, string purchaseId, bool ignoreDialogues = false)
    {
        AddKittyToCollection(KittyManager.Instance.Kola);
        OnSpecialIAPKittyAdded(KittyManager.Instance.Kola);

        Dictionary<string, object> analyticsSegVars = new Dictionary<string, object>()
        {
            {"type", "Cat"},
            {"cat_name", "Kola"},
            {"source", source},
            {"purchase_id", purchaseId}
        };
        MKAnalytics.ReportKittyEvent("special_offer_kola_acquired", analyticsSegVars);

        if (!ignoreDialogues)
        {
            DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
            if (dialoguePanel == null)
            {
                return;
            }


            dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, new DialogueComponent()
            {
                expression = DialoguePanel.Expressions.Neutral,
                text = SpecialCatAddedToCollectionText,
                term = SpecialCatAddedToCollectionTerm,
                keywords = new Translation.KeyWordReplacement[] {
                    new Translation.KeyWordReplacement() { key = "{name}", value = "Kola" },
                    new Translation.KeyWordReplacement() { key = "{catButtonSprite}", value = "\n<size=100><sprite name=\"CatButton\"></size>"}
                }
            }, null, true);
        }
    }

    /// <summary>
    /// With showUnlockPanel, a copy of the UnlockSpecialPanel is created under ScalarParent and
    /// configured for Nosfurratu, and this method doesn't add the cat itself in that branch.
    /// Otherwise the cat goes through room selection as in AddTipple.
    /// </summary>
    public void AddNosfurratu(string source, string purchaseId, bool showUnlockPanel = false)
    {
        if (showUnlockPanel)
        {
            UnlockSpecialPanel _panelToShow = Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>();
            _panelToShow = Instantiate(_panelToShow, Singleton<PanelManager>.Instance.ScalarParent);
            if (_panelToShow != null)
            {
                _panelToShow.ConfigureKitty(KittyManager.Instance.Nosfurratu, StoryMomentManager.Instance.AllTutorialGroupsCompleted(), true, false);
                _panelToShow.Show();
            }
        }
        else
        {
            AddToHouse(KittyManager.Instance.Nosfurratu);
        }

        OnSpecialIAPKittyAdded(KittyManager.Instance.Nosfurratu);

        Dictionary<string, object> analyticsSegVars = new Dictionary<string, object>()
        {
            {"type", "Cat"},
            {"cat_name", "Nosfurratu"},
            {"source", source},
            {"purchase_id", purchaseId}
        };
        MKAnalytics.ReportKittyEvent("special_offer_nosfurratu_acquired", analyticsSegVars);
    }
    /// <summary>
    /// Same flow as AddTippleToCollection for Nosfurratu.
    /// </summary>
    public void AddNosfurratuToCollection(string source, string purchaseId, bool ignoreDialogues = false)
    {
        AddKittyToCollection(KittyManager.Instance.Nosfurratu);
        OnSpecialIAPKittyAdded(KittyManager.Instance.Nosfurratu);

        Dictionary<string, object> analyticsSegVars = new Dictionary<string, object>()
        {
            {"type", "Cat"},
            {"cat_name", "Nosfurratu"},
            {"source", source},
            {"purchase_id", purchaseId}
        };
        MKAnalytics.ReportKittyEvent("special_offer_nosfurratu_acquired", analyticsSegVars);

        if (!ignoreDialogues)
        {
            DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
            if (dialoguePanel == null)
            {
                return;
            }

            dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, new DialogueComponent()
            {
                expression = DialoguePanel.Expressions.Neutral,
                text = SpecialCatAddedToCollectionText,
                term = SpecialCatAddedToCollectionTerm,
                keywords = new Translation.KeyWordReplacement[] {
                    new Translation.KeyWordReplacement() { key = "{name}", value = "Nosfurratu" },
                    new Translation.KeyWordReplacement() { key = "{catButtonSprite}", value = "\n<size=100><sprite name=\"CatButton\"></size>"}
                }
            }, null, true);
        }
    }

    /// <summary>
    /// Adds Rudolph and Santa Paws in one purchase but runs the offer cleanup only for the Santa
    /// Paws item.
    /// </summary>
    public void AddChristmasCats(string source, string purchaseId, bool ignoreDialogues = false, AddFurnitureDelegate addFurnitureDelegate = null)
    {
        // Stored on the field as well. Inside the dialogue callback the name refers to the
        // parameter, which shadows this field.
        this.addFurnitureDelegate = addFurnitureDelegate;

        AddKittyToCollection(KittyManager.Instance.Rudolph);
        AddKittyToCollection(KittyManager.Instance.SantaPaws);
        OnSpecialIAPKittyAdded(KittyManager.Instance.SantaPaws);

        Dictionary<string, object> analyticsSegVars = new Dictionary<string, object>()
        {
            {"type", "Cat"},
            {"cat_name", "Rudolph & Santa Paws"},
            {"source", source},
            {"purchase_id", purchaseId}
        };
        MKAnalytics.ReportKittyEvent("special_offer_rudolph_and_santa_paws_acquired", analyticsSegVars);

        if (!ignoreDialogues)
        {
            DialoguePanel dialoguePanel = Singleton<PanelManager>.Instance.GetPanel<DialoguePanel>();
            if (dialoguePanel == null)
            {
                return;
            }

            dialoguePanel.ShowDialogue(DialoguePanel.DialogueCharacters.Jude, new DialogueComponent()
            {
                expression = DialoguePanel.Expressions.Neutral,
                text = SpecialCatAddedToCollectionText,
                term = SpecialCatAddedToCollectionTerm,
                keywords = new Translation.KeyWordReplacement[] {
                    new Translation.KeyWordReplacement() { key = "{name}", value = "Rudolph & Santa Paws" },
                    new Translation.KeyWordReplacement() { key = "{catButtonSprite}", value = "\n<size=100><sprite name=\"CatButton\"></size>"}
                }
            }, delegate 
            {
                // Runs the furniture callback when the dialogue closes. With ignoreDialogues it
                // isn't called from this method.
                if (addFurnitureDelegate != null)
                {
                    addFurnitureDelegate();
                }
                // Clears the captured parameter so that a repeated callback does nothing. The
                // field set above keeps its value.
                addFurnitureDelegate = null;
            }, true);
        }
    }

    /// <summary>
    /// Hides the special-cat panel if it is showing this cat, expires the HUD deal banner for it
    /// and raises onSpecialCatAddedToCollection. Each panel step is skipped when that panel is
    /// missing.
    /// </summary>
    void OnSpecialIAPKittyAdded(KittyItem kitty)
    {
        SpecialCatPanel specialCatPanel = Singleton<PanelManager>.Instance.GetPanel<SpecialCatPanel>();
        if (specialCatPanel != null)
        {
            specialCatPanel.HideIfShowingKitty(kitty);
        }
        HUDPanel hudPanel = Singleton<PanelManager>.Instance.GetPanel<HUDPanel>();
        if (hudPanel != null)
        {
            hudPanel.SpecialDealBanner.OfferExpired(kitty);
        }

        if (onSpecialCatAddedToCollection != null)
        {
            onSpecialCatAddedToCollection(kitty);
        }
    }

    /// <summary>
    /// Configures the room picker and hands it the callbacks. If PanelManager has no
    /// RoomSelectorPanel, neither callback is registered.
    /// </summary>
    void SelectRoom(RoomSelectorPanel.OnConfirmDelegate confirmDelegate, RoomSelectorPanel.OnCancelDelegate cancelDelegate = null)
    {
        RoomSelectorPanel roomSelectorPanel = Singleton<PanelManager>.Instance.GetPanel<RoomSelectorPanel>();
        if (roomSelectorPanel != null)
        {
            roomSelectorPanel.Configure(false, false);
            roomSelectorPanel.SetConfirmDelegate(confirmDelegate, cancelDelegate);
        }
    }

    /// <summary>
    /// Returns early for null. Otherwise it waits for WaitForEndOfFrame before switching the camera
    /// to the KittyController found in the cat's children.
    /// </summary>
    IEnumerator SetCamNode(GameObject newKitty)
    {
        if (newKitty == null)
            yield break;

        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(newKitty.GetComponentInChildren<KittyController>(), false);
    }

    /// <summary>
    /// Returns the camera to pan mode, then leaves the add to the room picker. Confirm adds the cat
    /// and builds its rig in the chosen room; cancel adds it to the collection without placing it.
    /// </summary>
    void AddToHouse(KittyItem kitty)
    {
        if (kitty == null)
            return;

        MasterCamera.Instance.ReturnToPan(false);
        SelectRoom((room) =>
        {
            // AddKittyToCollection is called with addToHouse false, so owned, placed and
            // roomNumber keep whatever the catalogue attributes held.
            AddKittyToCollection(kitty);

            kitty.AddKittyRig(HouseController.Instance.GetRoom(room.RoomNumber), true, null);

        }, () =>
        {
            AddKittyToCollection(kitty);
        });
    }

    /// <summary>
    /// This can be used for special story cats to return a removed cat to the collection
    /// and house.
    /// </summary>
    /// <param name="kitty"></param>
    public void ReturnToHouse(CustomKittyAttributes kitty)
    {
        // If an entry with this catId already exists, that entry is kept and the passed object is
        // not stored, but a model is still built from the passed attributes. Without a roomNumber
        // the cat is only put back in the collection.
        if (kitty == null)
            return;

        AddToCatCollection(kitty);
        if (!string.IsNullOrEmpty(kitty.roomNumber))
        {
            // Common cats get a model from LoadKitty and all others a rig from LoadKittyRig, the
            // same split AddCatsToMansion uses.
            bool isCommonCat = kitty.rarity == KittyController.Rarity.Common;
            GameObject kittyObject = isCommonCat ? KittyGenerator.Instance.LoadKitty(kitty, false) : KittyGenerator.Instance.LoadKittyRig(kitty);
            if (kittyObject != null)
                HouseController.Instance.AddCat(kittyObject, HouseController.Instance.GetRoom(kitty.roomNumber), kitty);
        }
    }

    /// <summary>
    /// This can be used for when the Player custom list is nulled or missing due to an error.
    /// This can also instantiate all the UI if we need or on demand. This is lighterweight than
    /// LoadPlayerCats but will accurately populate the Player catCollection and handle Dupes
    /// </summary>
    /// <param name="createObject"></param>
    void ForceLoadPlayerCats(bool createObject = false)
    {
        // Makes sure a list exists so the backup and merge below have something to copy.
        if (catCollection == null)
        {
            catCollection = new List<CustomKittyAttributes>();
        }

        // No saved key means a new player, so only Jude is added. That add saves, which creates
        // the key when Jude is in the catalogue.
        if (!MKPlayerPrefs.HasKey(prefsKey))
        {
            AddJude(createObject);
            return;
        }
            

        // Entries already in memory are kept aside and re-added after the saved list replaces
        // them.
        List<CustomKittyAttributes> catCollectionBackup = new List<CustomKittyAttributes>(catCollection);
        List<CustomKittyAttributes> temp = null;
        string json = MKPlayerPrefs.GetString(prefsKey, string.Empty);
        // A key holding an empty string leaves the in-memory list in place.
        if (!string.IsNullOrEmpty(json))
        {
            temp = new List<CustomKittyAttributes>(JsonHelper.FromJson<CustomKittyAttributes>(json));
            if (temp == null)
            {
                Debug.Log("Failed to load Player CatCollection from json");
                return;
            }
            catCollection = temp;
        }
        // The stored count defaults to the loaded size when no count was saved. Example: 12 cats
        // loaded and no count key gives a collectionCount of 12.
        collectionCount = MKPlayerPrefs.GetInt(collectionCountKey, catCollection.Count);
        // AddToCatCollection skips any backup entry whose catId is already loaded and saves after
        // each one it adds. Example: loaded A, B and backup B, C end as A, B, C.
        foreach (CustomKittyAttributes attributes in catCollectionBackup)
        {
            AddToCatCollection(attributes);
        }
    }

    /// <summary>
    /// Startup sequence: load, optional image regeneration, then, unless dontAddToHouse is set, the
    /// consistency passes and spawning. The passes run before AddCatsToMansion so that spawning
    /// reads the corrected rarity, exploring and level values.
    /// </summary>
    public void LoadCats(bool dontAddToHouse = false)
    {
        // This call doesn't raise catCollectionInitialized itself, so the first read of
        // CatCollection still goes through the getter's load.
        ForceLoadPlayerCats(true);

        if (needsImageRegen)
        {
            foreach (CustomKittyAttributes attributes in CatCollection)
            {
                if (attributes != null)
                {
                    KittyGenerator.Instance.SaveCatImage(attributes);
                }
            }
            needsImageRegen = false;
        }

        if (dontAddToHouse)
        {
            return;
        }

        // Jude is ensured before duplicates are removed. If Jude was added, its save set
        // collectionCount to the new size, which is the precondition RemoveDuplicateCats checks.
        AddJude();
        RemoveDuplicateCats();
        RunSpecialToHeroConversionFix();
        FixForIncorrectLocationReference();

        // Once all tutorial groups are complete, SirHerbertSherbet is granted if missing.
        if (StoryMomentManager.Instance.AllTutorialGroupsCompleted())
        {
            if (!ContainsKittyId(SirHerbertSherbetIdentifier))
            {
                AddKittyToCollection(KittyManager.Instance.GetKittyItem(SirHerbertSherbetIdentifier));
            }
        }
        CheckCatLevels();
        AddCatsToMansion();
    }

    /// <summary>
    /// With room null every eligible cat is spawned; with a room, only cats whose roomNumber
    /// matches it. Only owned, placed and non-exploring cats get a model: LoadKitty for Common and
    /// LoadKittyRig for the rest.
    /// </summary>
    void AddCatsToMansion(RoomManager room = null)
    {
        foreach (CustomKittyAttributes attributes in CatCollection)
        {
            if (attributes == null)
            {
                continue;
            }

            if (HouseController.Instance.FindCatInRooms(attributes.catId) != null)  // dont add cats that are already placed somewhere
            {
                continue;
            }

            if (room != null && attributes.roomNumber != room.RoomNumber)
            {
                continue;
            }

            GameObject kittyObject = null;

            if (attributes.owned && attributes.placed && !attributes.exploring)
            {
                if (attributes.rarity == KittyController.Rarity.Common)
                {
                    kittyObject = KittyGenerator.Instance.LoadKitty(attributes, false);
                }
                else
                {
                    kittyObject = KittyGenerator.Instance.LoadKittyRig(attributes);
                }
            }

            if (kittyObject != null)
            {
                HouseController.Instance.AddCat(kittyObject, HouseController.Instance.GetRoom(attributes.roomNumber), attributes);
            }
        }
    }

    public void LoadCatsForRoom(RoomManager room)
    {
        if (room == null)
            return;

        AddCatsToMansion(room);
    }

    /// <summary>
    /// Raises level 0 to 1. Nothing is saved here.
    /// </summary>
    void CheckCatLevels()
    {
        foreach (CustomKittyAttributes attributes in catCollection)
        {
            if (attributes == null)
            {
                continue;
            }

            if (attributes.level == 0)
            {
                attributes.SetLevel(1);
            }
        }
    }

    /// <summary>
    /// Passes each non-null cat's incremented level to SetLevel. Nothing is saved here.
    /// </summary>
    public void DebugLevelUpAllCats()
    {
        foreach (CustomKittyAttributes attributes in catCollection)
        {
            if (attributes == null)
            {
                continue;
            }

            attributes.SetLevel(attributes.level += 1);
        }
    }

    /// <summary>
    /// Only the four ids IsHeroCat accepts are set to Hero rarity. Other cats are left alone, and
    /// nothing is saved here.
    /// </summary>
    void RunSpecialToHeroConversionFix()
    {
        foreach (CustomKittyAttributes attributes in catCollection)
        {
            if (attributes == null)
            {
                continue;
            }

            if (IsHeroCat(attributes.catId))
            {
                attributes.rarity = KittyController.Rarity.Hero;
            }
        }
    }

    /// <summary>
    /// Always replaces the list, which is empty when nothing is stored. After reading, the list is
    /// written back straight away, rewriting the stored JSON.
    /// </summary>
    public void LoadAdoptedCats()
    {
        AdoptedCollection = new List<CustomKittyAttributes>();
        if (!MKPlayerPrefs.HasKey(adoptedPrefsKey))
        {
            return;
        }

        string prefs = MKPlayerPrefs.GetString(adoptedPrefsKey, string.Empty);
        AdoptedCollection = new List<CustomKittyAttributes>(JsonHelper.FromJson<CustomKittyAttributes>(prefs));
        SaveAdoptedCats();
    }

    /// <summary>
    /// Same load-then-rewrite flow as LoadAdoptedCats, for the visiting-quest list.
    /// </summary>
    public void LoadVisitingQuestCats()
    {
        KittiesOnVisitingQuests = new List<CustomKittyAttributes>();
        if (!MKPlayerPrefs.HasKey(visitingQuestPrefsKey))
        {
            return;
        }

        string prefs = MKPlayerPrefs.GetString(visitingQuestPrefsKey, string.Empty);
        KittiesOnVisitingQuests = new List<CustomKittyAttributes>(JsonHelper.FromJson<CustomKittyAttributes>(prefs));
        SaveVisitingQuestCats();
    }

    /// <summary>
    /// Works in two passes. The first clears the exploring flag of any cat that ExplorationManager
    /// doesn't list under any location. The second asks ExplorationManager to remove each cat still
    /// flagged exploring but with a null location. Nothing is saved here.
    /// </summary>
    void FixForIncorrectLocationReference()
    {
        bool foundMatch;
        foreach (CustomKittyAttributes kitty in catCollection)
        {
            if (kitty == null)
            {
                continue;
            }

            if (kitty.exploring)
            {
                foundMatch = false;

                foreach (LocationItem item in LocationManager.Instance.Locations)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    foreach (CustomKittyAttributes attributes in ExplorationManager.Instance.GetExploringCatsForLocation(item))
                    {
                        if (attributes == null)
                        {
                            continue;
                        }

                        if (attributes.catId == kitty.catId)
                        {
                            foundMatch = true;
                        }
                    }
                }

                if (!foundMatch)
                {
                    kitty.exploring = false;
                }
            }
        }
        foreach (CustomKittyAttributes kitty in CatCollection)
        {
            if (kitty == null)
            {
                continue;
            }

            if (kitty.exploring)
            {
                if (kitty.location == null)
                {
                    ExplorationManager.Instance.RemoveExploringCat(kitty, true);
                }
            }
        }
    }

    public void RemoveDuplicateCats()
    {
        // Skipped whenever the list size differs from collectionCount.
        if (CatCollection.Count != collectionCount)
            return;

        // Example: A, B, A, null with a collectionCount of 4 becomes A, B, and collectionCount
        // becomes 2.
        List<CustomKittyAttributes> dupesRemoved = new List<CustomKittyAttributes>();
        CustomKittyAttributes attributes;
        foreach (CustomKittyAttributes kitty in CatCollection)
        {
            if (kitty == null)
            {
                continue;
            }

            attributes = dupesRemoved.FirstOrDefault(x => x.catId == kitty.catId);
            if (attributes == null)
            {
                dupesRemoved.Add(kitty);
            }
        }

        // The first cat seen for each catId is kept and later copies are dropped, and null entries
        // are dropped too. collectionCount is lowered to the new size so a later SaveCats is not
        // refused.
        CatCollection = dupesRemoved;
        collectionCount = dupesRemoved.Count;
    }

    /// <summary>
    /// Spawns another player's cats into FriendHouseController, not the player's house. Non-Common
    /// cats get a rig whatever their owned, placed or exploring flags. Common cats are spawned only
    /// when owned, placed and not exploring, and are added without their attributes.
    /// </summary>
    public void LoadFriendCats(List<CustomKittyAttributes> friendCatCollection)
    {
        GameObject kittyObject;
        foreach (CustomKittyAttributes attributes in friendCatCollection)
        {
            if (attributes == null)
            {
                continue;
            }
            if (attributes.rarity != KittyController.Rarity.Common)
            {
                kittyObject = KittyGenerator.Instance.LoadKittyRig(attributes);
                FriendHouseController.Instance.AddCat(kittyObject, FriendHouseController.Instance.GetRoom(attributes.roomNumber), attributes);
            }
            else if (attributes.owned && attributes.placed && !attributes.exploring)
            {
                kittyObject = KittyGenerator.Instance.LoadKitty(attributes, false);
                FriendHouseController.Instance.AddCat(kittyObject, FriendHouseController.Instance.GetRoom(attributes.roomNumber), null);
            }
        }
    }

    /// <summary>
    /// Unless ignoreClear is set, refuses to write when the list is shorter than collectionCount.
    /// Example: a collectionCount of 10 with 9 entries logs the mismatch and returns, while 11
    /// entries saves and sets collectionCount to 11.
    /// </summary>
    public void SaveCats(bool ignoreClear = false)
    {
        if (!ignoreClear)
        {
            if (catCollection.Count < collectionCount)
            {
                MKLog.Log("================================", "red");
                MKLog.Log("CAT COLLECTION MISMATCH DETECTED", "orange");
                MKLog.Log("EXPECTED " + collectionCount + " AND FOUND " + catCollection.Count, "yellow");
                MKLog.Log("DO NOT SAVE CHANGES TO CAT COLLECTION", "green");
                MKLog.Log("================================", "blue");
                return;
            }
        }

        collectionCount = catCollection.Count;

        // The count is written before the JSON, and both are flushed by the single Save(true)
        // below.
        MKPlayerPrefs.SetInt(collectionCountKey, collectionCount);

        string jsonString = JsonHelper.ToJson(catCollection.ToArray());
        MKPlayerPrefs.SetString(prefsKey, jsonString);
        MKPlayerPrefs.Save(true);
    }

    /// <summary>
    /// Writes without any count check.
    /// </summary>
    public void SaveAdoptedCats()
    {
        string jsonString = JsonHelper.ToJson(AdoptedCollection.ToArray());
        MKPlayerPrefs.SetString(adoptedPrefsKey, jsonString);
        MKPlayerPrefs.Save(true);
    }

    public void SaveVisitingQuestCats()
    {
        Save(visitingQuestPrefsKey, KittiesOnVisitingQuests);
    }

    /// <summary>
    /// The prefsKey parameter shadows the class constant of the same name.
    /// </summary>
    void Save(string prefsKey, List<CustomKittyAttributes> kitties)
    {
        string jsonString = JsonHelper.ToJson(kitties.ToArray());
        MKPlayerPrefs.SetString(prefsKey, jsonString);
        MKPlayerPrefs.Save(true);
    }

    /// <summary>
    /// Builds a new attributes object from the catalogue item and hands it to AddToCatCollection.
    /// If that catId is already present, the existing entry comes back, and with addToHouse its
    /// owned, placed and roomNumber are overwritten. SaveCats runs again after the flags are set
    /// because AddToCatCollection saved before they changed.
    /// </summary>
    public void AddKittyToCollection(KittyItem kitty, bool addToHouse = false, string roomNumber = "")
    {
        if (kitty == null)
        {
            return;
        }

        CustomKittyAttributes attributes = AddToCatCollection(new CustomKittyAttributes(kitty.Attributes));
        if (attributes == null)
        {
            Debug.Log("Unable to add cat to collection");
            return;
        }

        MKLog.Log("ADD KITTY TO COLLECTION: " + attributes.Name, "yellow");

        if (addToHouse)
        {
            attributes.owned = true;
            attributes.placed = true;
            attributes.roomNumber = roomNumber;
        }
        KittyGenerator.Instance.SaveCatImage(attributes);
        SaveCats();
    }

    /// <summary>
    /// Keeps one entry per catId. A match returns the existing entry and drops the argument;
    /// otherwise the argument itself is stored and the collection saved. Returns null for null
    /// input or a missing list.
    /// </summary>
    public CustomKittyAttributes AddToCatCollection(CustomKittyAttributes attributes)
    {
        if (attributes == null)
        {
            Debug.Log("Invalid cat attributes. Unable to add to cat collection");
            return null;
        }

        if (CatCollection == null)
        {
            Debug.Log(string.Format("Cat Collection not configured. unable to add: {0}", attributes.catId));
            return null;
        }

        CustomKittyAttributes foundAttributes = CatCollection.FirstOrDefault(x => x.catId == attributes.catId);

        if (foundAttributes != null)
        {
            return foundAttributes;
        }

        CatCollection.Add(attributes);
        SaveCats();
        return attributes;
    }

    public CustomKittyAttributes GetKitty(string catId)
    {
        if (string.IsNullOrEmpty(catId))
            return null;
        return CatCollection.FirstOrDefault(x => x.catId == catId);
    }

    /// <summary>
    /// An id not in the collection gives null, which the overload below ignores.
    /// </summary>
    public void RemoveCatFromCollection(string catId)
    {
        if (string.IsNullOrEmpty(catId))
            return;

        RemoveCatFromCollection(GetKitty(catId));
    }

    /// <summary>
    /// Exploration is ended first, even when the object then turns out not to be in the list.
    /// </summary>
    public void RemoveCatFromCollection(CustomKittyAttributes kitty, bool instant = false)
    {
        if (kitty != null)
        {
            if (kitty.exploring)
            {
                ExplorationManager.Instance.RemoveExploringCat(kitty, false);
            }

            if (catCollection.Remove(kitty))
            {
                // Lowered before SaveCats so the shrink check passes. Any spawned model is removed
                // from its room, immediately when instant is set.
                collectionCount--;

                GameObject kittyObject = HouseController.Instance.FindCatInRooms(kitty.catId);
                if (kittyObject != null)
                {
                    KittyController controller = kittyObject.GetComponent<KittyController>();
                    if (controller != null)
                    {
                        HouseController.Instance.RemoveCat(controller, instant);
                    }
                }

                SaveCats();
            }
        }
    }

    /// <summary>
    /// With saveClear, the key is deleted and SaveCats is called with ignoreClear, so the empty
    /// list is written and collectionCount becomes 0. Without it only memory is cleared and
    /// collectionCount keeps its old value, so later SaveCats calls are refused until the list
    /// grows back to that size.
    /// </summary>
    public void ClearAllCatsInCollection(bool saveClear)
    {
        CatCollection.Clear();
        if(saveClear)
        {
            MKPlayerPrefs.DeleteKey(prefsKey);
            SaveCats(saveClear);
        }
    }

    /// <summary>
    /// Keeps entries of the rarity that also appear by catId in KittyManager's list for it. That
    /// list is fetched again for each entry.
    /// </summary>
    private List<CustomKittyAttributes> GetFilteredList(List<CustomKittyAttributes> list, KittyController.Rarity rarity)
    {
        return list.Where(kitty => kitty.rarity == rarity &&
        KittyManager.Instance.GetAttributesFromRarity(rarity).FirstOrDefault(cat => cat.catId == kitty.catId) != null)
            .ToList();
    }

    /// <summary>
    /// Common and KittyAdventures are counted by rarity alone. Other rarities must also appear in
    /// the catalogue list.
    /// </summary>
    public int GetHomeCount(KittyController.Rarity rarity)
    {
        if (rarity == KittyController.Rarity.Common || rarity == KittyController.Rarity.KittyAdventures)
        {
            return CatCollectionInHouse.Where(x => x.rarity == rarity).ToList().Count;
        }
        return GetFilteredList(CatCollectionInHouse, rarity).Count;
    }

    /// <summary>
    /// Same split as GetHomeCount, counted over the whole collection instead of the cats in the
    /// house.
    /// </summary>
    public int GetCollectionCount(KittyController.Rarity rarity)
    {
        if (rarity == KittyController.Rarity.Common || rarity == KittyController.Rarity.KittyAdventures)
        {
            return CatCollection.Where(x => x.rarity == rarity).ToList().Count;
        }
        return GetFilteredList(CatCollection, rarity).Count;
    }

    /// <summary>
    /// These rarities report no findable count.
    /// </summary>
    private bool CanIgnoreFindableCount(KittyController.Rarity rarity)
    {
        return (rarity == KittyController.Rarity.Common || rarity == KittyController.Rarity.Hero || rarity == KittyController.Rarity.KittyAdventures);
    }

    /// <summary>
    /// Returns how many catalogue cats of this rarity are still unfound. Common, Hero and
    /// KittyAdventures always give 0. Except compares the catalogue entries with the owned
    /// instances by catId.
    /// </summary>
    public int GetFindableCount(KittyController.Rarity rarity)
    {
        if (CanIgnoreFindableCount(rarity))
        {
            return 0;
        }

        List<CustomKittyAttributes> found = new List<CustomKittyAttributes>();
        foreach (CustomKittyAttributes kitty in CatCollection)
        {
            if (kitty == null)
            {
                continue;
            }

            if (kitty.rarity != rarity)
                continue;

            if (KittyManager.Instance.GetAttributesFromRarity(rarity).FirstOrDefault(cat => cat.catId == kitty.catId) != null)
            {
                found.Add(kitty);
            }
        }

        // Example: a catalogue of 6 for this rarity with 4 of them owned leaves 2.
        List<CustomKittyAttributes> remainingCats = KittyManager.Instance.GetAttributesFromRarity(rarity).Except(found, new CustomKittyAttributesComparer()).ToList();
        return remainingCats.Count;
    }

    /// <summary>
    /// Maps a trait to the matching text on the cat. A value outside the listed traits returns
    /// null.
    /// </summary>
    public string GetBioDetails(CustomKittyAttributes kitty, CatTraits index)
    {
        switch (index)
        {
            case CatTraits.Gender:
                return kitty.GenderText;
            case CatTraits.Interests:
                return kitty.Interests;
            case CatTraits.Personality:
                return kitty.Personalities;
            case CatTraits.FavouriteFood:
                return kitty.FavouriteFoods;
            case CatTraits.FavouriteToy:
                return kitty.favouriteToys;
        }
        return null;
    }

    /// <summary>
    /// Values start at 0 and follow declaration order, and GetCatTraits returns them in this order.
    /// </summary>
    public enum CatTraits : int
    {
        Gender = 0,
        Interests,
        Personality,
        FavouriteFood,
        FavouriteToy
    }

    /// <summary>
    /// Returns every trait in enum order except any listed in omit. A null omit list returns all
    /// five.
    /// </summary>
    public List<CatTraits> GetCatTraits(List<CatTraits> omit = null)
    {
        List<CatTraits> returnValues = new List<CatTraits>();
        foreach (CatTraits trait in Enum.GetValues(typeof(CatTraits)))
        {
            if (omit != null && omit.Contains(trait))
                continue;

            returnValues.Add(trait);
        }
        return returnValues;
    }

#endregion

}
