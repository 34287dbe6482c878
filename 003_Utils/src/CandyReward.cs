/*
 * Candy reward that runs the base reward step and adds its own constructor-supplied amount to the
 * candy total. It then reports an analytics event carrying the new total, not the amount added.
 * The particle variant only applies the reward.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class CandyReward : BaseReward
{
    /// <summary>
    /// Kept apart from reward.amount; this value is what ApplyReward adds.
    /// </summary>
    private int amount;

    public CandyReward(PlayerReward reward, int amount) : base(reward)
    {
        this.amount = amount;
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        CandyManager.Instance.CandyAmount.Value += amount;
        ReportAnalytics();
    }

    private void ReportAnalytics()
    {
        var analyticsParams = new Dictionary<string, object>{
            { "type", "Candy" },
            { "amount", CandyManager.Instance.CandyAmount.Value }
        };

        TorvaRa.MKAnalytics.ReportKittyEvent("candy_acquired", analyticsParams);
        
    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
