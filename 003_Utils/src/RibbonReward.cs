/*
 * Ribbon reward that runs the base reward step and adds its constructor-supplied amount to the
 * adventures manager's ribbon total. It then reports an analytics event carrying the new total
 * rather than the amount added. The particle variant only applies the reward.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

[Serializable]
public class RibbonReward : BaseReward
{
    private readonly int amount;

    public RibbonReward(PlayerReward reward, int amount) : base(reward)
    {
        this.amount = amount;
    }

    public override void ApplyReward()
    {
        base.ApplyReward(); 

        KittyAdventuresManager.Instance.RibbonAmount.Value += amount;
        ReportAnalytics();
    }

    private void ReportAnalytics()
    {
        var analyticsParams = new Dictionary<string, object>{
            { "type", "Ribbon" },
            { "amount", KittyAdventuresManager.Instance.RibbonAmount.Value }
        };

        TorvaRa.MKAnalytics.ReportKittyEvent("ribbon_acquired", analyticsParams);
    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
