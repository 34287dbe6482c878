/*
 * Challenge-item reward that runs the base reward step and then awards its own
 * constructor-supplied count through the adventures manager. Applying with particles does the same
 * with no visual effect.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

[Serializable]
public class ChallengeItemReward : BaseReward
{
    private readonly int amount;

    public ChallengeItemReward(PlayerReward reward, int amount) : base(reward)
    {
        this.amount = amount;
    }

    public override void ApplyReward()
    {
        base.ApplyReward();

        // Awards this object's amount field, which is set separately from reward.amount.
        KittyAdventuresManager.Instance.AwardChallengeItems(amount);
    }

    private void ReportAnalytics()
    {
        var analyticsParams = new Dictionary<string, object>{
            { "type", "ChallengeItem" },
            { "amount", KittyAdventuresManager.Instance.GetChallengeItemCount() }
        };

        // Reports the item count read after the award, not the number just added.
        TorvaRa.MKAnalytics.ReportKittyEvent("challenge_item_acquired", analyticsParams);

    }

    public override void ApplyWithParticles(UnityEngine.Vector3 originScreenPos)
    {
        ApplyReward();
    }
}
