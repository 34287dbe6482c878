/*
 * Credits reward.amount as gems, passed with the Soft currency type and a "Reward_" source tag;
 * the particle variant also spawns a gem storm sized by that amount at the screen position.
 */
using Newtonsoft.Json;
using TorvaRa;
using UnityEngine;

public class GemReward : BaseReward {
    public GemReward(PlayerReward reward) : base(reward) {
    }

    public override void ApplyReward () {
        base.ApplyReward();

        PlayerCurrency.Instance.AddGems(reward.amount, PlayerCurrency.CurrencyTypes.Soft, "Reward_" + reward.source, string.Empty);
	}

	public override void ApplyWithParticles (Vector3 originScreenPos)
    {
        ApplyReward();

		Singleton<ParticleStorms>.Instance.SpawnGemStorm (originScreenPos, ParticleStorms.GetParticleCountForRewardSize (reward.amount));
	}
}
