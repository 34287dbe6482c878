/*
 * Credits reward.amount as soft coins tagged "Reward_" plus the reward source; the particle
 * variant also spawns a coin storm sized by that amount at the given screen position.
 */
using Newtonsoft.Json;
using TorvaRa;
using UnityEngine;

public class CoinReward : BaseReward {
    public CoinReward(PlayerReward reward) : base(reward) {
    }

    public override void ApplyReward () {
        base.ApplyReward();

        PlayerCurrency.Instance.AddCoins(reward.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_" + reward.source, string.Empty);
	}

	public override void ApplyWithParticles (Vector3 originScreenPos){
        ApplyReward();

		Singleton<ParticleStorms>.Instance.SpawnCoinStorm (originScreenPos, ParticleStorms.GetParticleCountForRewardSize (reward.amount));
	}
}
