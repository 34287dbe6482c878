/*
 * Reward that carries a location item; applying it with particles ignores the screen position and
 * just runs the base reward logic.
 */
using UnityEngine;

public class LocationReward : BaseReward
{
    public LocationItem Location { get; private set; }

    public LocationReward (PlayerReward reward, LocationItem location) : base (reward)
    {
        this.Location = location;
    }

    public override void ApplyReward ()
    {
        base.ApplyReward ();
    }

    public override void ApplyWithParticles (Vector3 originScreenPos)
    {
        this.ApplyReward ();
    }
}
