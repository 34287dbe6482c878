/*
 * A yard reward picked at random as coins, gems or one hardware item, shown as an icon with a
 * count. ConfigureRewards chooses the type and amount and sets the icon. It then immediately
 * applies the reward with particles from its screen position and calls the completion callback
 * once with its own transform.
 */
using TorvaRa;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class YardReward : MonoBehaviour
{
    public delegate void CompleteDelegate(Transform tree);

    private enum YardRewardType { Coin, Gem, Hardware }

    [SerializeField] private ManagedImage reward;
    [SerializeField] private TextMeshProUGUI count;

    [SerializeField] private Sprite coin;
    [SerializeField] private Sprite gem;

    private int amount;
    private MaterialItem hardwareItem;
    private Transform tree;

    private BaseReward yardReward;
    public CompleteDelegate completeDelegate;

    private YardRewardType rewardType;

	void Start ()
    {
        transform.Rotate(90, 180, 0);
	}

    private YardRewardType ChooseRewardType()
    {
        // Values run from 0 to 99 and the stored chances are fractions. Below YardHardwareChance
        // times 100 gives hardware, below that plus YardCoinChance gives coins, and the rest gives
        // gems. With 0.2 and 0.5, 0 to 19 is hardware, 20 to 69 coins and 70 to 99 gems.
        int randomNumber = Random.Range(0, 100);

        float coinChance = PlayerDataManager.Instance.YardRewards.YardHardwareChance;
        float gemChance = coinChance + PlayerDataManager.Instance.YardRewards.YardCoinChance;
        
        if (randomNumber >= gemChance * 100)
        {
            return YardRewardType.Gem;
        }
        else if(randomNumber >= coinChance * 100)
        {
            return YardRewardType.Coin;
        }
        else
        {
            return YardRewardType.Hardware;
        }

    }

    public void ConfigureRewards(Transform tree, CompleteDelegate completeDelegate = null)
    {
        this.tree = tree;
        this.completeDelegate = completeDelegate;
        rewardType = ChooseRewardType();

        switch (rewardType)
        {
            case YardRewardType.Coin:
                reward.SetSprite(coin, ManagedSprite.LoadOrigins.Preloaded);
                // Random.Range with ints excludes the maximum, so a range of 10 to 20 yields 10 to
                // 19.
                amount = Random.Range(PlayerDataManager.Instance.YardRewards.YardCoinMinRange, PlayerDataManager.Instance.YardRewards.YardCoinMaxRange);
                yardReward = new CoinReward(new PlayerReward(PlayerReward.Reward.Coins, amount, "Reward_Yard"));
                break;
            case YardRewardType.Gem:
                reward.SetSprite(gem, ManagedSprite.LoadOrigins.Preloaded);
                amount = Random.Range(PlayerDataManager.Instance.YardRewards.YardGemMinRange, PlayerDataManager.Instance.YardRewards.YardGemMaxRange);
                yardReward = new GemReward(new PlayerReward(PlayerReward.Reward.Gems, amount, "Reward_Yard"));
                break;
            case YardRewardType.Hardware:
                List<MaterialItem> items = HardwareManager.Instance.AllHardware;
                // A hardware reward is one random item.
                hardwareItem = items[Random.Range(0, items.Count)];
                amount = 1;
                reward.SetSprite(ManagedSprite.GetParameterWrapper(hardwareItem));
                yardReward = new HardwareReward(new PlayerReward(PlayerReward.Reward.Hardware, amount, "Reward_Yard"), hardwareItem);
                break;
        }

        // Calling this here grants the reward as soon as it is configured, and the delegate runs
        // before the icon settings below.
        OnDismiss();

        reward.preserveAspect = true;
        count.text = amount.ToString();
    }
  
    private void ApplyWeightedReward()
    {
        if(yardReward != null)
        {
            yardReward.ApplyWithParticles(Camera.main.WorldToScreenPoint(transform.position));
        }
    }
    
    public void OnDismiss()
    {
        ApplyWeightedReward();
        if (completeDelegate != null)
        {
            completeDelegate(transform);
        }

        // Cleared so the callback fires at most once.
        completeDelegate = null;
    }

    private IEnumerator DestroyIE()
    {
        yield return new WaitForEndOfFrame();
        Destroy(this.gameObject);
    }
}
