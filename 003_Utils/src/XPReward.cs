/*
 * Grants the reward amount as XP, doubled when the player has the XP doubler, so 50 becomes 100.
 * The particle variant applies the reward, then spawns an XP storm sized from the undoubled
 * amount.
 */
using System;
using UnityEngine;

[System.Serializable]
public class XPReward : BaseReward
{
    public XPReward(PlayerReward reward) : base(reward)
    {
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        int amount = reward.amount;

        if (PlayerLevel.Instance.HasXPDoubler)
        {
            amount *= 2;
        }

        PlayerLevel.Instance.AddXP(amount, PlayerLevel.XPSources.XPReward, false);
    }

    public override void ApplyWithParticles(Vector3 originScreenPos)
    {
        ApplyReward();

        Singleton<ParticleStorms>.Instance.SpawnXPStorm(
            originScreenPos,
            ParticleStorms.GetParticleCountForRewardSize(reward.amount));
    }
}
