/*
 * Reward tied to a room; applying it with particles ignores the screen position and runs the base
 * reward logic.
 */
using UnityEngine;

public class RoomReward : BaseReward
{
    public RoomManager Room { get; private set; }

    public RoomReward (PlayerReward reward, RoomManager room) : base (reward)
    {
        this.Room = room;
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
