/*
 * Plays a preview of a furnished house with preset cats, then puts the player's own house back and
 * completes. PrepareMoment starts RunCameraAnimIE, which pans out, builds the preview through
 * PreparePreviewData, starts the camera and furniture animators and waits before calling
 * CameraSequenceComplete. That hides the vignette and runs ClearPreviewData, which reloads the
 * player's cats, house and furniture before completing. The steps are chained by coroutines on
 * StoryMomentManager, so they run in this fixed order, with waits of 5, 17, 1 and 1.1 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TorvaRa;
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment.asset", menuName = "KittyKeeper/StoryMoments/MomentPreviewHouse")]
public class StoryMomentHousePreview: StoryMoment
{
    [SerializeField]
    TextAsset previewCats = null;

    [SerializeField]
    TextAsset previewFurnitureData = null;

    [SerializeField]
    CameraPosition[] cameraPositions = null;

    Transform cameraFollowTarget;
    int currentCameraPosition;

    /// <summary>
    /// When set, PrepareMoment completes at once, which also shows the suitcase through
    /// TriggerComplete.
    /// </summary>
    [SerializeField]
    bool skipPreview = false;

    [SerializeField]
    GameObject roomFurniturePrefab;
    /// <summary>
    /// Instance of roomFurniturePrefab created in PreparePreviewData. Its animator starts with the
    /// camera's, and ClearPreviewData destroys it.
    /// </summary>
    GameObject roomFurnitureObject;

    public override bool IsUIMoment()
    {
        return false;
    }

    public override void PrepareMoment(bool firstMomentAfterRestart = false)
    {
        if (prepared)
        {
            return;
        }

        base.PrepareMoment(false);

        if(skipPreview)
        {
            TriggerComplete();
            return;
        }

        currentCameraPosition = 0;   
        // The vignette stays up for the whole sequence; CameraSequenceComplete hides it.
        Singleton<PanelManager>.Instance.ShowPanel(typeof(VignettePanel), false);
        StoryMomentManager.Instance.StartCoroutine(RunCameraAnimIE());
        
    }

    IEnumerator PreparePreviewData()
    {
        // The HUD and quest popup are turned off for the preview and turned back on at the start
        // of ClearPreviewData.
        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().gameObject.SetActive(false);
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(false);

        //CLEANUP SAVED DATA
        var previewFurnitureDict = (Dictionary<string, object>) Facebook.MiniJSON.Json.Deserialize(previewFurnitureData.ToString());
        Dictionary<string, List<FurnitureAttributes>> previewFurnitureList = new Dictionary<string, List<FurnitureAttributes>>();

        //clear out rooms
        foreach (RoomManager room in HouseController.Instance.AllRooms())
        {
            if(room != null)
            {
                // The first pass clears furniture only; the second pass below also destroys each
                // cat object and clears furniture again.
                room.RoomFurniture.ClearRoom(true);
            }
        }

        roomFurnitureObject = GameObject.Instantiate(roomFurniturePrefab);

        //clear out rooms
        foreach (RoomManager room in HouseController.Instance.AllRooms())
        {
            if(room == null)
            {
                continue;
            }
            foreach (KittyController kc in room.RoomKitties.KittiesInRoom)
            {
                if(kc != null)
                {
                    GameObject.Destroy(kc.gameObject);
                }
            }
            // The list is emptied after destroying because Destroy is deferred to the end of the
            // frame, and the list would still hold the controllers.
            room.RoomKitties.KittiesInRoom.Clear();
            room.RoomFurniture.ClearRoom(true);
        }

        // Replaces the in-memory collection with the preview cats parsed from the JSON asset;
        // ClearPreviewData clears it and reloads.
        PlayerKitties.Instance.CatCollection = new List<CustomKittyAttributes>(JsonHelper.FromJson<CustomKittyAttributes>(previewCats.ToString()));

        foreach (CustomKittyAttributes attrs in PlayerKitties.Instance.CatCollection)
        {
            if(attrs == null)
            {
                continue;
            }
            GameObject kitty;
            // Non-common cats load as rigs and are added with their attributes. Common cats are
            // added only when owned, placed and not exploring; for example, a common cat with
            // placed false is skipped.
            if(attrs.rarity != KittyController.Rarity.Common)
            {
                kitty = KittyGenerator.Instance.LoadKittyRig(attrs);
            
                if(kitty != null)
                {
                    HouseController.Instance.AddCat(kitty, HouseController.Instance.GetRoom(attrs.roomNumber), attrs);
                }
            }
            else if(attrs.owned && attrs.placed &&!attrs.exploring)
            {
                kitty = KittyGenerator.Instance.LoadKitty(attrs);
                if(kitty != null)
                {
                    HouseController.Instance.AddCat(kitty, HouseController.Instance.GetRoom(attrs.roomNumber));
                }
            }
        }

        foreach (RoomManager room in HouseController.Instance.AllRooms())
        {
            if(room == null)
            {
                continue;
            }
            if (previewFurnitureList.ContainsKey(room.RoomNumber))
            {
                room.GetComponent<RoomFurniture>().LoadItemsForFriendsRoom(previewFurnitureList[room.RoomNumber]);
            }
            // Each room shows as unlocked and ready: debris removed, selection overlay hidden and
            // renovate info set to Ready.
            room.RoomUnlock.RemoveDebris();
            room.RoomSelectionOverlay.Hide();
            room.RenovateInfo.Configure(room, RenovateInfo.RenovateStatus.Ready);
        }

        // By the end of the frame, the objects destroyed above are gone before RunCameraAnimIE
        // resumes.
        yield return new WaitForEndOfFrame();

    }

    IEnumerator ClearPreviewData()
    {
        // One real-time second passes before the preview is torn down.
        yield return new WaitForSecondsRealtime(1);

        Singleton<PanelManager>.Instance.GetPanel<HUDPanel>().gameObject.SetActive(true);
        Singleton<PanelManager>.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(true);

        //clear out rooms
        foreach (RoomManager room in HouseController.Instance.AllRooms())
        {
                if(room == null)
                {
                    continue;
                }
                // Debris comes back, and every preview cat and piece of furniture is removed
                // before the collection is reset.
                room.RoomUnlock.ShowDebris();
                foreach (KittyController kc in room.RoomKitties.KittiesInRoom)
                {
                    GameObject.Destroy(kc.gameObject);
                }
                room.RoomKitties.KittiesInRoom.Clear();
                room.RoomFurniture.ClearRoom(true);
        }

        GameObject.Destroy(roomFurnitureObject);
        
        //Clean up collection data. Reload kitties
        PlayerKitties.Instance.ClearAllCatsInCollection(false);
        PlayerKitties.Instance.LoadCats(true);
        HouseController.Instance.LoadHouse();

        
        foreach (RoomManager room in HouseController.Instance.AllRooms())
        {
            if(room == null)
            {
                continue;
            }
            room.RoomFurniture.LoadItemsForRoom();
        }


        // Pans back out and waits 1.1 real seconds before completing.
        MasterCamera.Instance.ReturnToPan(true);
        yield return new WaitForSecondsRealtime(1.1f);
        TriggerComplete();
    }

    public override void TriggerMoment()
    {
        base.TriggerMoment();
    }

    protected override void TriggerComplete()
    {
        // Runs on both the skip path and the normal end, so the suitcase is shown again either
        // way.
        base.TriggerComplete();
        SetSuitcaseVisible(true);
    }

    IEnumerator RunCameraAnimIE()
    {
        // Starts from the pan view and waits 5 real seconds before the preview data replaces the
        // house.
        MasterCamera.Instance.ReturnToPan(false);
        yield return new WaitForSecondsRealtime(5);
        // Yielding on the started coroutine holds this one until PreparePreviewData finishes.
        yield return StoryMomentManager.Instance.StartCoroutine(PreparePreviewData());
        // Finishes any running DOTween tweens on the camera and zeroes its local position and
        // world rotation, so the follow animator starts from a fixed pose.
        MasterCamera.Instance.MainCam.transform.DOComplete();
        MasterCamera.Instance.MainCam.transform.localPosition = Vector3.zero;
        MasterCamera.Instance.MainCam.transform.eulerAngles = Vector3.zero;
        MasterCamera.Instance.CamFollowObject.GetComponent<Animator>().enabled = true;
        roomFurnitureObject.GetComponent<Animator>().enabled = true;

        SetSuitcaseVisible(false);
        // A scaled-time wait, unlike the real-time waits elsewhere, so its length follows
        // Time.timeScale.
        yield return new WaitForSeconds(17);
        CameraSequenceComplete();
    }

    [System.Serializable]
    public struct CameraPosition
    {
        public Vector3 position;
        public Vector3 rotation;
        public float tweenTime;
        public float delayTime;

    }

    void CameraSequenceComplete()
    {
        Singleton<PanelManager>.Instance.HidePanel(typeof(VignettePanel));
        StoryMomentManager.Instance.StartCoroutine(ClearPreviewData());
    }

    void SetSuitcaseVisible(bool visible)
    {
        // Finds the living room by its identifier; nothing happens if the room or its suitcase is
        // missing.
        RoomManager livingRoom = HouseController.Instance.GetRoom(HouseController.Instance.LivingRoomR01Identifier);
        if(livingRoom != null && livingRoom.KeepsakeSuitcase != null)
        {
            livingRoom.KeepsakeSuitcase.gameObject.SetActive(visible);
        }
    }

}
