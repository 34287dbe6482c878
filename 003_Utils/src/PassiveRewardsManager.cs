/*
 * Singleton that builds idle rewards for renovated rooms that contain cats, and walks the player
 * through collecting them. CanPresentPassiveRewards decides whether enough hours have passed.
 * CheckPassiveRewardsCollectionDate stamps the collection time and hides the HUD and quest popup.
 * It then spawns one reward object per occupied room and points the camera and a tap hand at the
 * first one. CollectRewards restores the UI and, in auto-collect mode, dismisses the first reward
 * after a delay. The lists are created in Start, so the other methods need Start to have run.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class PassiveRewardsManager : MonoBehaviour
{
    [SerializeField]
    PassiveRewards passiveRewardsPrefab = null;
    [SerializeField]
    bool autoCollectRewards = false;
    [SerializeField]
    bool waitForTap = false;
    [SerializeField]
    bool disableAnimation = false;

    List<RoomManager> passiveRewardsCollection = null;
    List<PassiveRewards> rewards = null;

    public static PassiveRewardsManager Instance { get; private set; }

    public bool AutoCollectRewards { get => autoCollectRewards; }
    public bool WaitForTap { get => waitForTap; }
    public bool DisableAnimation { get => disableAnimation; }

    public List<RoomManager> PassiveRewardsCollection { get => passiveRewardsCollection; }
    public List<PassiveRewards> Rewards { get => rewards; }

    public PlayerDataPassiveRewards PassiveRewardsData => PlayerDataManager.Instance.PassiveRewards;
    public bool IsCollectingRewards { get; set; }

    void Awake()
    {
        // A later instance leaves Instance pointing at the first one and is not destroyed.
        if (Instance != null)
        {
            return;
        }

        Instance = this;
    }

    void Start()
    {
        passiveRewardsCollection = new List<RoomManager>();
        rewards = new List<PassiveRewards>();
    }

    public bool CanPresentPassiveRewards()
    {
        // Rewards stay hidden until every tutorial group is done.
        if (!StoryMomentManager.Instance.AllTutorialGroupsCompleted()) return false;

        // For example, with WaitTime 4 and a last collection 5 hours ago, 5 >= 4, so rewards can
        // be shown.
        var deltaTime = DateTime.Now - DataController.Instance.lastPassiveRewardsCollectedDate;
        return deltaTime.TotalHours >= PlayerDataManager.Instance.PassiveRewards.WaitTime;
    }

    public void CheckPassiveRewardsCollectionDate()
    {
        MasterCamera.Instance.ReturnToPan(true);
        // Stamping the date first means CanPresentPassiveRewards returns false until WaitTime
        // hours pass again.
        DataController.Instance.lastPassiveRewardsCollectedDate.Value = DateTime.Now;
        MasterCamera.Instance.MansionOverlay.gameObject.SetActive(true);
        PanelManager.Instance.GetPanel<HUDPanel>().HideButtons(false);
        PanelManager.Instance.GetPanel<QuestPopupPanel>().LockCells();
        PanelManager.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(false);

        GeneratePassiveRewards();
        if (passiveRewardsCollection.Count > 0)
        {
            var room = passiveRewardsCollection[0];
            if (room != null)
            {
                PawManager.Instance.PlayTapHandInWorld(room.RoomInfoPanel.transform, 0f, 5f);
                MasterCamera.Instance.SetPassiveCamPosition(room.RoomCameraNode.cameraPosition.position);
            }
        }

        // With waitForTap set, collection waits for a later CollectRewards call instead.
        if (autoCollectRewards && rewards.Count > 0 && !waitForTap)
        {
            CollectRewards();
        }
    }

    public void CollectRewards(float delay = 1f)
    {
        if (disableAnimation) delay = 0f;
        PawManager.Instance.CleanupWorldHands(true);

        // Without auto-collect no reward is dismissed here, but the overlay, HUD and quest popup
        // are still restored.
        if (autoCollectRewards)
        {
            StartCoroutine(CollectRewardsIE(delay));
        }

        MasterCamera.Instance.MansionOverlay.gameObject.SetActive(false);
        PanelManager.Instance.GetPanel<HUDPanel>().ShowButtons();
        PanelManager.Instance.GetPanel<QuestPopupPanel>().gameObject.SetActive(true);
        PanelManager.Instance.GetPanel<QuestPopupPanel>().UnlockCells();
    }

    IEnumerator CollectRewardsIE(float delay)
    {
        // A realtime wait, so the delay is unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(delay);

        if (rewards.Count > 0)
            rewards[0].OnDismiss();
    }

    public void GeneratePassiveRewards()
    {
        foreach (var roomManager in HouseController.Instance.RoomsRenovated)
        {
            if (roomManager != null)
                AddPassiveReward(roomManager);
        }
    }

    public void AddPassiveReward(RoomManager room)
    {
        if (room == null || passiveRewardsPrefab == null) return;

        int catCount = room.RoomKitties.KittiesInRoom.Count;

        if (catCount == 0) return;   // If no cats in room, don't give anything

        // Each amount scales with the number of cats in the room. The int overload of Random.Range
        // excludes its max, so 3 cats with an XP range of 10 to 20 give 3 × 10..19 = 30..57.
        int xpAmount = catCount * UnityEngine.Random.Range(PassiveRewardsData.MinPassiveXP, PassiveRewardsData.MaxPassiveXP);
        int coinAmount = catCount * UnityEngine.Random.Range(PassiveRewardsData.MinPassiveCoins, PassiveRewardsData.MaxPassiveCoins);
        int gemAmount = catCount * UnityEngine.Random.Range(PassiveRewardsData.MinPassiveGems, PassiveRewardsData.MaxPassiveGems);

        var passiveReward = Instantiate(passiveRewardsPrefab);

        if (passiveReward == null) return;

        passiveReward.SetGain(xpAmount, coinAmount, gemAmount, room);
        // position the passive rewards 6 points above camera position
        var position = room.RoomCameraNode.transform.position;
        position.y += 6f;
        passiveReward.transform.position = position;
        // Room and reward are added together, so index i of both lists refers to the same room.
        passiveRewardsCollection.Add(room);
        rewards.Add(passiveReward);
    }
}
