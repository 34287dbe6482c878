/*
 * Defines a ScriptableObject for one kind of cat, holding shop, event, lure and availability
 * settings plus a template CustomKittyAttributes. AddKittyRig picks a room and attributes, marks
 * the player's record owned and placed, and saves. It then gets a GameObject from KittyGenerator
 * and hands it to AddKitty, which wires the KittyController, registers it with the room and drops
 * it onto the navmesh near the room centre. RemoveKitty and RemoveCat reverse this by leaving the
 * room and destroying the object. Availability checks delegate to AvailabilityItem, using either
 * server time or a given date.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

[CreateAssetMenu(fileName = "New Kitty Item.asset", menuName = "KittyKeeper/KittyItems/Kitty")]
public class KittyItem : ScriptableObject, iAvailabilityItemChecking
{
    public enum KittyEventType { None, SpecialEvent, KittyAdventures }

    [Header("IAP")]
    [SerializeField]
    private bool purchasable;
    [SerializeField]
    private string popupDescription;
    [Header("Kitty events")]
    [SerializeField]
    private KittyEventType kittyEventType;
    [SerializeField]
    [Header("Special event")]
    private bool specialEventItem;
    [SerializeField]
    private string specialEventId;
    [SerializeField]
    private bool giftBoxItem;
    [SerializeField]
    [Header("Kitty adventures")]
    private bool kittyAdventuresItem;
    [SerializeField]
    [Header("Cost")]
    protected ShopItemCost itemCost;
    [Header("Attributes")]
    [SerializeField]
    private CustomKittyAttributes attributes;
    /// <summary>
    /// Not serialized; Rig fills this cache on first use.
    /// </summary>
    private GameObject rig;
    [SerializeField]
    private string rigId;

    [Serializable]
    public struct LureCombo
    {
        public int salmon;
        public int tuna;
        public int mackerel;

        public LureCombo(int salmon, int tuna, int mackerel)
        {
            this.salmon = salmon;
            this.tuna = tuna;
            this.mackerel = mackerel;
        }
    }

    [SerializeField]
    private LureCombo luresCombo;

    [SerializeField]
    private string introduction;

    [SerializeField]
    private int multiplier;

    [SerializeField]
    private List<AvailabilityItem> availabilityItems;

    #region Properties

    public bool Purchasable
    {
        get
        {
            return purchasable;
        }
    }

    public string PopupDescription
    {
        get
        {
            return popupDescription;
        }
    }

    public KittyEventType KittyType
    {
        get
        {
            return kittyEventType;
        }
    }

    public bool IsSpecialEventItem
    {
        get
        {
            return specialEventItem;
        }
    }

    public string SpecialEventId
    {
        get
        {
            return specialEventId;
        }
    }

    public bool IsGiftBoxItem
    {
        get
        {
            return giftBoxItem;
        }
    }

    public bool IsKittyAdventuresItem
    {
        get
        {
            return kittyAdventuresItem;
        }
    }

    public ShopItemCost ItemCost
    {
        get
        {
            return itemCost;
        }
    }

    public CustomKittyAttributes Attributes
    {
        get
        {
            return attributes;
        }
    }

    public GameObject Rig
    {
        get
        {
            if (rig == null)
            {
                // Loads "Prefabs/Cats/" plus rigId; a failed load leaves the cache null, so the
                // load is tried again on the next access.
                rig = Resources.Load<GameObject>("Prefabs/Cats/" + rigId);
            }
            return rig;
        }
    }

    public string RigId
    {
        get
        {
            return rigId;
        }
    }

    public LureCombo LuresCombo
    {
        get
        {
            return luresCombo;
        }
    }

    public string IntroductionTerm
    {
        get
        {
            // Keyed by the template's catId; catId "abc" gives "Cats/abc/Introduction".
            return string.Format("Cats/{0}/Introduction", attributes.catId);
        }
    }

    public string Introduction
    {
        get
        {
            return Translation.Get(IntroductionTerm);
        }
    }

    public int Multiplier
    {
        get { return multiplier; }
    }

    public List<AvailabilityItem> AvailabilityItems
    {
        get
        {
            // Created on demand, so the availability helpers below are never handed a null list.
            if (availabilityItems == null)
            {
                availabilityItems = new List<AvailabilityItem>();
            }
            return availabilityItems;
        }
    }
    #endregion

    public void AddCatForScreenshot(GameObject kitty, RoomManager room)
    {
        if (kitty == null)
        {
            return;
        }
        // Passes a new CustomKittyAttributes built from the template rather than the template
        // itself, and marks the cat as not a hero cat.
        AddKitty(kitty, room, false, new CustomKittyAttributes(attributes));
    }

    public void RemoveCat(GameObject kitty, RoomManager room)
    {
        if (kitty == null)
        {
            return;
        }
        KittyController controller = kitty.GetComponent<KittyController>();
        if (controller == null)
        {
            return;
        }
        // The cat is unregistered from the given room before its object is destroyed.
        room.RoomKitties.LeaveRoom(controller);
        Destroy(kitty);
    }

    /// <summary>
    /// Returns null when there is no object or it lacks a KittyController; otherwise returns the
    /// same object, now placed in the room.
    /// </summary>
    private GameObject AddKitty(GameObject kitty, RoomManager node, bool isHeroCat, CustomKittyAttributes useAttributes)
    {
        if (kitty == null)
        {
            return null;
        }

        KittyController controller = kitty.GetComponent<KittyController>();
        if (controller == null)
        {
            return null;
        }

        // Both components are read from the root object; the NavMeshAgent is used below without a
        // null check.
        controller.NavMeshAgent = kitty.GetComponent<NavMeshAgent>();
        controller.Animator = kitty.GetComponent<Animator>();

        controller.Room = node;
        controller.IsHeroCat = isHeroCat;
        controller.Attributes = useAttributes;
        // The cat is registered with the room before it is positioned and parented under it.
        node.RoomKitties.EnterRoom(controller);
        kitty.transform.position = node.GetBounds().center;
        kitty.transform.SetParent(node.transform);

        controller.NavMeshAgent.areaMask = node.NavMeshMask;
        // The agent is disabled while the transform is moved directly, then re-enabled at the new
        // spot.
        controller.NavMeshAgent.enabled = false;
        // Integer Random.Range excludes the max, so each of x and z shifts by -2 to 1; a centre of
        // (5,0,5) could become (3,0,6).
        Vector3 newPosition = kitty.transform.position + new Vector3(UnityEngine.Random.Range(-2, 2), 0, UnityEngine.Random.Range(-2, 2));
        NavMeshHit info;
        // Searches within 1 unit on the room's own area mask; if nothing is found, the raw offset
        // position is kept.
        if (NavMesh.SamplePosition(newPosition, out info, 1f, controller.NavMeshAgent.areaMask))
        {
            newPosition = info.position;
        }
        kitty.transform.position = newPosition;
        controller.NavMeshAgent.enabled = true;
        return kitty;
    }

    public GameObject AddKittyRig(RoomManager room = null, bool newCat = false, CustomKittyAttributes kitty = null)
    {
        // With no room given, the room is looked up from the template's roomNumber.
        RoomManager useRoom = room ?? HouseController.Instance.GetRoom(attributes.roomNumber);
        // The player's record for this catId is the default, but an explicitly passed kitty
        // overrides it.
        CustomKittyAttributes useKitty = PlayerKitties.Instance.GetKitty(attributes.catId);
        if (kitty != null)
        {
            useKitty = kitty;
        }

        // If neither record exists, nothing is saved and null is passed to LoadKittyRig.
        if (useKitty != null)
        {
            useKitty.roomNumber = useRoom.RoomNumber;
            useKitty.owned = true;
            useKitty.placed = true;
            PlayerKitties.Instance.SaveCats(false);
        }
        GameObject newKitty = KittyGenerator.Instance.LoadKittyRig(useKitty);
        GameObject kittyRigged = AddKitty(newKitty, useRoom, true, useKitty);
        if (kittyRigged != null && newCat)
        {
            // A ScriptableObject cannot run coroutines, so the camera's MonoBehaviour hosts it.
            MasterCamera.Instance.StartCoroutine(SetCamNode(kittyRigged));
        }
        return kittyRigged;
    }

    private IEnumerator SetCamNode(GameObject kitty)
    {
        if (kitty == null)
        {
            yield break;
        }
        // The camera switches one frame later, after the newly added cat has been set up.
        yield return new WaitForEndOfFrame();
        MasterCamera.Instance.EnterKittyCam(kitty.GetComponentInChildren<KittyController>(), false);
        yield break;
    }

    public void RemoveKitty(KittyController controller)
    {
        if (controller == null)
        {
            return;
        }

        // The camera leaves kitty cam first, so it is not left following a destroyed cat.
        if (MasterCamera.Instance.CurrentKittyCamKitty == controller)
        {
            MasterCamera.Instance.ReturnToRoom();
        }
        // Uses the controller's own room, unlike RemoveCat, which takes the room as a parameter.
        controller.Room.RoomKitties.LeaveRoom(controller);
        Destroy(controller.gameObject);
    }

    public Sprite GetSprite(bool thumbnail = false)
    {
        if (thumbnail)
        {
            // For catId "abc" this loads "Kitties/Thumbs/abc-thumb", and the full sprite is
            // "Kitties/abc".
            return SpriteManager.GetResourceSprite("Kitties/Thumbs/" + attributes.catId + "-thumb");
        }
        return SpriteManager.GetResourceSprite("Kitties/" + attributes.catId);
    }

    public void SavePhoto(CustomKittyAttributes kitty)
    {
        KittyGenerator.Instance.SaveCatImage(kitty);
    }

    #region IAvailabilityItemChecking
    public bool AvailableInStore()
    {
        // Uses the server's time rather than the device clock.
        return AvailabilityItem.CheckAvailablitiesAt(AvailabilityItems, Utils.Date.GetServerTime());
    }

    public bool AvailableInStoreAt(DateTime dateTime)
    {
        return AvailabilityItem.CheckAvailablitiesAt(AvailabilityItems, dateTime);
    }

    public bool AddAvailability(AvailabilityItem availabilityItem)
    {
        return AvailabilityItem.AddAvailability(AvailabilityItems, availabilityItem);
    }
    #endregion

    public static bool IsOwned(KittyItem kittyItem)
    {
        if (kittyItem == null)
        {
            return false;
        }
        // The query is deferred and runs on Count(); a cat counts as owned if any record in the
        // player's collection shares this catId.
        var ownedCats = from kitties in PlayerKitties.Instance.CatCollection
                        where kitties.catId == kittyItem.attributes.catId
                        select kitties;
        return ownedCats != null && ownedCats.Count() > 0;
    }
}
