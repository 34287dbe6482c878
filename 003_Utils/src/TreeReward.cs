/*
 * A tapped tree yields one yard reward. SetYardReward stores a completion callback and adds a
 * particle effect, and a mouse release spawns a YardReward under the tree. The reward is applied
 * during ConfigureRewards, whose callback removes the particles and the spawned reward object and
 * then calls the completion callback once.
 */
using UnityEngine;

public class TreeReward : MonoBehaviour
{
    public delegate void CompletionDelegate(TreeReward treeReward);

    public bool HasAddedReward { get; set; }
    public bool IsAnimating { get; set; }

    private YardReward yardReward;
    public CompletionDelegate completionDelegate;

    private ParticleSystem particleSystem;

    public void SetYardReward(CompletionDelegate completionDelegate = null)
    {
        this.completionDelegate = completionDelegate;
        AddParticleEffect();
    }

    private void OnMouseUp()
    {
        // Only one reward per tree: it needs IsAnimating set and no reward added yet.
        if (yardReward == null && IsAnimating && !HasAddedReward)
        {
            yardReward = Instantiate(TreeRewardsManager.Instance.YardRewardPrefab, transform);
            yardReward.transform.position = transform.position;
            yardReward.transform.rotation = Quaternion.identity;
            HasAddedReward = true;

            yardReward.ConfigureRewards(transform, delegate (Transform obj)
            {
                if (particleSystem != null)
                {
                    Destroy(particleSystem.gameObject);
                }

                // obj is the YardReward's own transform, which its OnDismiss passes back.
                obj.localScale = Vector3.one;
                Destroy(obj.gameObject);

                if (completionDelegate != null)
                {
                    completionDelegate(this);
                }

                completionDelegate = null;
            });
        }
    }
    
    private void AddParticleEffect()
    {
        ParticleSystem prefab = null;

        prefab = Instantiate(Resources.Load<ParticleSystem>(@"Prefabs/TreeParticles"), transform);

        if (prefab != null)
        {
            particleSystem = prefab;
            particleSystem.transform.position = transform.position;
        }
    }
}
