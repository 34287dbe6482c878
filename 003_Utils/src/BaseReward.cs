/*
 * Subtracts the reward's amount from its trigger object's RewardAmount, but only when the reward
 * has a non-null trigger object.
 */
using Newtonsoft.Json;
using TorvaRa;
using UnityEngine;

public abstract partial class BaseReward {
    protected void ApplyToTriggerObject() {
        if(AffectsTriggerObject)
        { 
            reward.triggerObject.RewardAmount -= reward.amount;
        }
    }

    public virtual bool AffectsTriggerObject
    {
        get { return reward.triggerObject != null; }
    }
}
