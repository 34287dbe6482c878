/*
 * Turns randomly chosen trees under externalTreesParent, those named Tree_Fancy or Tree_Forest,
 * into yard rewards. For each of TotalYardRewards attempts it rolls against ShowRewardChance and
 * picks an unused accepted tree. It then starts a looping scale pulse on that tree and registers a
 * collection callback that records the collection time and stops the pulse. CanPresentTreeRewards
 * gates presentation on story progress and a cooldown in hours since the last collection.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TreeRewardsManager : MonoBehaviour
{
    public static TreeRewardsManager Instance { get; private set; }
    [SerializeField] private YardReward yardRewardPrefab = null;
    [SerializeField] private Transform externalTreesParent = null;

    public YardReward YardRewardPrefab { get => yardRewardPrefab; }

    private void Awake()
    {
        // The first instance is kept, and later ones do not replace it.
        if (Instance != null)
        {
            return;
        }
        Instance = this;
    }

    private bool AcceptedTreeTypes(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return false;
        }

        return name.StartsWith("Tree_Fancy") || name.StartsWith("Tree_Forest");
    }

    public void GenerateYardRewards()
    {

        // This includes the parent itself and nested descendants. All of them are filtered by name
        // below.
        Transform[] trees = externalTreesParent.GetComponentsInChildren<Transform>();
        List<Transform> acceptedTrees = new List<Transform>();

        foreach (Transform tree in trees)
        {
            if(AcceptedTreeTypes(tree.name))
                acceptedTrees.Add(tree);
        }

        List<Vector3> rewardsPositions = new List<Vector3>();

        for (int i = 0; i < PlayerDataManager.Instance.YardRewards.TotalYardRewards; i++)
        {
            // A reward is placed when the roll is below ShowRewardChance, so 70 gives a 70% chance.
            if (UnityEngine.Random.Range(0, 100) < PlayerDataManager.Instance.YardRewards.ShowRewardChance)
            {
                Vector3 position;
                int treeIndex;
                Transform rewardTree;

                // Stops placing rewards once every accepted tree holds one.
                if (rewardsPositions.Count >= acceptedTrees.Count)
                    break;

                // Retries until it finds an unused tree.
                do
                {
                    treeIndex = UnityEngine.Random.Range(0, acceptedTrees.Count);
                    rewardTree = acceptedTrees[treeIndex];
                    position = rewardTree.position;

                } while (rewardsPositions.Contains(position));

                rewardsPositions.Add(position);

                // Scales the tree to 1.1 over half a second, yoyoing back and forth with no end.
                rewardTree.DOScale(Vector3.one * 1.10f, 0.5f).SetLoops(-1, LoopType.Yoyo);
                // Each accepted tree is expected to carry a TreeReward component.
                rewardTree.GetComponent<TreeReward>().IsAnimating = true;

                rewardTree.GetComponent<TreeReward>().SetYardReward(
                           (treeReward) =>
                           {
                               // Stamps the collection time that CanPresentTreeRewards measures
                               // the cooldown from.
                               DataController.Instance.lastTreeTrewardsCollectedDate.Value = DateTime.Now;
                               treeReward.transform.DOKill();
                               // Killing the tween leaves the scale mid-pulse, so it is set back
                               // to one.
                               treeReward.transform.localScale = Vector3.one;
                           }
                        );
            }
        }

    }

    public bool CanPresentTreeRewards()
    {
        if (!StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU())
            return false;

        DateTime timeNow = DateTime.Now;
        DateTime lastTreeRewardCollection = DataController.Instance.lastTreeTrewardsCollectedDate;

        // Example: with a 24-hour cooldown, a collection 20 hours ago gives false and one 25 hours
        // ago gives true.
        return (timeNow - lastTreeRewardCollection).TotalHours >= PlayerDataManager.Instance.YardRewards.YardRewardCooldown;
    }
}
