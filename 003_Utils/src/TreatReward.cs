using UnityEngine;

/// <summary>
/// Adds the reward amount to one treat's stock. Without a treat (a gift box's treats, which are
/// shared out elsewhere) only the base apply runs.
/// </summary>
[System.Serializable]
public class TreatReward : BaseReward
{
    private Treat treat;

    public TreatReward(PlayerReward reward, Treat treat) : base(reward)
    {
        this.treat = treat;
    }

    public static TreatItem GetTreatItem(TreatReward reward)
    {
        if (reward == null || reward.treat == null)
        {
            return null;
        }
        return TreatsManager.Instance.GetTreatWithName(reward.treat.name);
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        if (treat == null)
        {
            return;
        }

        treat.amount += reward.amount;
        PlayerTreats.Instance.SaveTreats();
    }

    public override void ApplyWithParticles(Vector3 originScreenPos)
    {
        ApplyReward();

        TreatItem treatItem = GetTreatItem(this);
        if (treatItem != null)
        {
            Singleton<ParticleStorms>.Instance.SpawnTreatsStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount), treatItem);
        }
    }
}
