/*
 * Wraps a PlayerReward so it can be applied to the player. The constructor stamps each instance
 * with a unique identifier that also keys its entry in the pending-rewards list. ApplyReward calls
 * ApplyToTriggerObject, then removes that pending entry. HardwareReward adds a chosen hardware
 * item to HardwareManager in the reward's amount, and its particle version applies the reward
 * first and then spawns a hardware particle storm.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class BaseReward : IReward<PlayerReward>
{
	[SerializeField] protected PlayerReward reward;

    /// <summary>
    /// These two values are set only through SetPendingRewardInfo; nothing in this class reads
    /// them.
    /// </summary>
    public string RewardIdentifier { get; set; }
    public int RewardAmount { get; set; }
    public string UniqueIdentifier { get; set; }

    public BaseReward (PlayerReward reward)
	{
		this.reward = reward;

        GenerateUniqueIdentifier();
	}

    /// <summary>
    /// Sets the pending reward info for the reward.
    /// </summary>
    public void SetPendingRewardInfo(string identifier, int amount)
    {
        this.RewardIdentifier = identifier;
        this.RewardAmount = amount;
    }


	public PlayerReward GetReward ()
	{ 
		return reward;
	}

	/// <summary>
	/// The pending entry is removed here, before any subclass logic runs. It is removed even when a
	/// subclass then skips granting the reward.
	/// </summary>
	public virtual void ApplyReward ()
	{
        ApplyToTriggerObject();
        // Remove from pending rewards.
        HouseController.Instance.PendingManager.RemovePendingItem(UniqueIdentifier);
    }

	public virtual void ApplyWithParticles (Vector3 originScreenPos)
	{}

    public string GenerateUniqueIdentifier ()
    {
        // Generate a Guid so that each reward has a unique Identifier.
        UniqueIdentifier = string.Format("{0}_{1}", reward.type.ToString(), Guid.NewGuid().ToString());

        return UniqueIdentifier;
    }
}

[Serializable]
public class HardwareReward : BaseReward
{
	[SerializeField] private MaterialItem hardware;
	[SerializeField] private LocationItem location;
    /// <summary>
    /// Only the hardware-only constructor sets this to true; the other constructors leave it false.
    /// </summary>
    [SerializeField] private bool ignoreLocation;

	public HardwareReward (PlayerReward reward, MaterialItem hardware) : base(reward)
	{
		this.hardware = hardware;
        this.location = null;
        this.ignoreLocation = true;
    }
	public HardwareReward (PlayerReward reward, MaterialItem hardware, LocationItem location) : base(reward)
	{
		this.hardware = hardware;
		this.location = location;
	}
	public HardwareReward (PlayerReward reward, LocationItem location) : base(reward)
	{
		this.location = location;
		List<MaterialItem> hardwares = HardwareManager.Instance.AllHardware;
        // Random.Range with int arguments excludes the upper bound, so any index from 0 to Count-1
        // can come out. An empty hardware list yields index 0, and indexing the empty list throws.
        this.hardware = hardwares[UnityEngine.Random.Range(0, hardwares.Count)];
    }
        

    public MaterialItem Hardware { get { return hardware; } }
	public LocationItem Location { get { return location; } }

	public override void ApplyReward ()
	{
		base.ApplyReward();
        
		// Without a location, hardware is granted only when ignoreLocation is set. The pending
		// entry has already been removed in either case.
		if(location == null && !ignoreLocation) return;

		(HardwareManager.Instance as HardwareManager).AddHardware(hardware, reward.amount);
	}

	public override void ApplyWithParticles (Vector3 originScreenPos)
	{
		ApplyReward();

		// The particle count depends on the reward amount, so larger rewards give larger storms.
		Singleton<ParticleStorms>.Instance.SpawnHardwareStorm(originScreenPos, ParticleStorms.GetParticleCountForRewardSize(reward.amount), hardware, null);
	}
}
