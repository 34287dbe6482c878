/*
 * Shows one pending passive payout of XP, coins and gems for a room and pays it out when the
 * player dismisses it. SetGain must run first: it fills the labels, builds one reward object per
 * positive amount and registers each with the house's pending manager. OnDismiss clears those
 * pending records and applies the rewards. It then removes this object from the
 * PassiveRewardsManager lists and may start the next collection. A frame later it moves the
 * camera, refreshes room badges and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PassiveRewards : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI xpGain;

    [SerializeField]
    private TextMeshProUGUI coinGain;

    [SerializeField]
    private TextMeshProUGUI gemGain;

    [SerializeField]
    private Image gemsImage;

    private int xp;
    private int coins;
    private int gems;

    private RoomManager room;

    /// <summary>
    /// Created in SetGain. OnDismiss and CollectPendingRewards fail if SetGain was never called.
    /// </summary>
    private List<BaseReward> rewards;

    /// <summary>
    /// Projects this object's world position through the main camera; reward particles start from
    /// this point.
    /// </summary>
    Vector3 ScreenPos => Camera.main.WorldToScreenPoint(transform.position);

    private void Start()
    {
        transform.Rotate(90, 180, 0);
    }

    public void OnDismiss()
    {
        // Clears the pending records before applying, so the same rewards are not restored from
        // pending later; CollectPendingRewards empties the list, so the rewards are kept first.
        var collected = rewards.ToArray();
        CollectPendingRewards();
        foreach (var reward in collected)
        {
            reward.ApplyWithParticles(ScreenPos);
        }

        if (room != null)
        {
            PassiveRewardsManager.Instance.PassiveRewardsCollection.Remove(room);
        }

        // Runs before the auto-collect check, so Count counts only the rewards still waiting.
        PassiveRewardsManager.Instance.Rewards.Remove(this);

        if(PassiveRewardsManager.Instance.AutoCollectRewards && PassiveRewardsManager.Instance.Rewards.Count > 0)
        {
            // Chains collection while auto-collect is on, so dismissing one reward moves on to the
            // next one still in the manager's list.
            PassiveRewardsManager.Instance.CollectRewards(1f);
        }


        StartCoroutine(DestroyIE());
    }

    public void CollectPendingRewards()
    {
        // Walks backwards so that RemoveAt never shifts an entry that has not been visited yet.
        // The list is empty afterwards.
        for (int i = rewards.Count - 1; i >= 0; i--)
        {
            BaseReward reward = rewards[i];
            Debug.LogErrorFormat("Removing: {0}", reward.UniqueIdentifier);
            HouseController.Instance.PendingManager.RemovePendingItem(reward.UniqueIdentifier);
            rewards.RemoveAt(i);
        }
    }

    public void SetGain(int xp, int coins, int gems, RoomManager room)
    {
        rewards = new List<BaseReward>();
        // Doubles XP before it is stored, shown and turned into a reward, so the label and the
        // payout agree. For example, 30 XP shows and pays 60 with the doubler.
        if (PlayerLevel.Instance.HasXPDoubler)
        {
            xp *= 2;
        }

        this.xp = xp;
        this.coins = coins;
        this.gems = gems;
        this.room = room;

        xpGain.text = xp.ToString();
        coinGain.text = coins.ToString();
        gemGain.text = gems.ToString();

        if (gemsImage != null)
        {
            // Shows the gem icon only when gems are paid.
            gemsImage.gameObject.SetActive(gems > 0);
        }

        // For example, SetGain(30, 100, 0, room) without the doubler builds two rewards, coins 100
        // and XP 30, in that order.
        GeneratePlayerRewardItems(coins, gems, xp);
    }

    /// <summary>
    /// Zero and negative amounts produce no reward. The source tag is passed to each PlayerReward.
    /// </summary>
    private void GeneratePlayerRewardItems(int coins, int gems, int xp, string source = "Reward_Passive")
    {
        // Coins
        if (coins > 0)
        {
            var reward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, coins, source));

            reward.SetPendingRewardInfo("Coins", coins);
            rewards.Add(reward);
        }

        // Gems
        if (gems > 0)
        {
            var reward = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, gems, source));
            reward.SetPendingRewardInfo("Gems", gems);
            rewards.Add(reward);

        }

        //XP
        if (xp > 0)
        {
            var reward = new XPReward(new PlayerReward(PlayerReward.Reward.XP, xp, source));
            reward.SetPendingRewardInfo("XP", xp);
            rewards.Add(reward);
        }

        // Registers every reward under its unique identifier as a passive-reward pending item.
        // CollectPendingRewards later removes these entries by the same identifiers.
        foreach (var reward in rewards)
        {
            HouseController.Instance.PendingManager.AddPendingItem(reward.UniqueIdentifier, reward.RewardIdentifier, reward.RewardAmount, PendingManager.PendingType.PassiveReward, reward.GetReward().type);
        }
    }

    private IEnumerator DestroyIE()
    {

        // Waits until the end of the frame, so the manager's lists already reflect this dismissal
        // and any chained collection.
        yield return new WaitForEndOfFrame();

        if(!PassiveRewardsManager.Instance.DisableAnimation && PassiveRewardsManager.Instance.PassiveRewardsCollection.Count > 0)
        {
            // Points the passive camera at the first room that still has a reward, unless
            // animation is disabled.
            MasterCamera.Instance.SetPassiveCamPosition(PassiveRewardsManager.Instance.PassiveRewardsCollection[0].RoomCameraNode.cameraPosition.position);
        }

        foreach (RoomManager roomManager in HouseController.Instance.AllRooms())
        {
            if (roomManager != null)
            {
                roomManager.UpdateBadgeVisibility();
            }
        }

        Destroy(gameObject);
    }
}
