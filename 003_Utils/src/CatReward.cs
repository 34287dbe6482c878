/*
 * A reward that grants a cat and shows an unlock panel for it. ApplyReward runs the base reward,
 * works out whether a room with space is ready for building, and then takes one of three branches.
 * The branches are a forced lucky-spin tutorial panel, a common cat panel, or a panel for a
 * specific non-common kitty item that is not yet collected. Each panel is instantiated from the
 * PanelManager prefab under Parent. In the last two branches the panel is also registered with
 * ExplorationManager, and with DataController when IsDailyReward is set.
 */
using System.Linq;
using UnityEngine;

[System.Serializable]
public class CatReward : BaseReward
{
	[SerializeField]
	protected KittyItem kittyItem;
	/// <summary>
	/// Range only limits the value in the inspector; nothing in this class reads chance itself.
	/// </summary>
	[SerializeField, Range(0, 1)]
    protected float chance;
    /// <summary>
    /// The same value is exposed through the public field and the Kitty property.
    /// </summary>
    public CustomKittyAttributes kitty;
    public delegate void CompletionDelegate();
    /// <summary>
    /// Raised once from the lucky-spin panel's callback and then cleared.
    /// </summary>
    public event CompletionDelegate OnCompletion; 

    /// <summary>
    /// With this constructor kitty and kittyItem stay unset, so the common branch creates a fresh
    /// kitty. A null parent instantiates the panel without a parent.
    /// </summary>
    public CatReward(PlayerReward reward, Transform parent = null) : base(reward)
    {
        this.Parent = parent;
    }

    public CatReward(PlayerReward reward, CustomKittyAttributes kitty, Transform specialUnlockPanelParent) : base(reward)
    {
        this.kitty = kitty;
        this.Parent = specialUnlockPanelParent;
    }

    public CatReward(PlayerReward reward, KittyItem kittyItem, Transform specialUnlockPanelParent) : base(reward)
    {
        this.kittyItem = kittyItem;
        this.Parent = specialUnlockPanelParent;
    }


    public KittyItem KittyItem { get { return kittyItem; } set { kittyItem = value; } }
    public float Chance { get { return chance; } set { chance = value; } }
    public Transform Parent { get; set; }
    public bool IsCommon { get; set; }
    public CustomKittyAttributes Kitty { get { return kitty; } set { kitty = value; } }
    public bool ForceAddToHouse { get; set; }
    public bool ForcedLuckySpinFtu { get; set; }
    public bool ForcedLuckySpinFtuWin { get; set; }
    public bool IsDailyReward { get; set; }

    public override void ApplyReward()
    {
        base.ApplyReward();

        // Becomes false only when the chosen room is full and either no other room has space or
        // that room's renovation status is not Ready. For example, a full room with a next room
        // still renovating gives false.
        bool foundRoomToBuild = true;
        RoomManager room = HouseController.Instance.LastVisitedRoom ?? HouseController.Instance.DefaultRoom;
        if (room.IsFullRoom)
        {
            room = KittySpawner.Instance.FindNextRoomWithAvailableSpace();
            if (room == null || room.RenovateInfo.CurrentStatus != RenovateInfo.RenovateStatus.Ready)
            {
                foundRoomToBuild = false;
            }
        }

        // This branch ignores foundRoomToBuild and IsCommon.
        if (ForcedLuckySpinFtu || ForcedLuckySpinFtuWin)
        {
            UnlockSpecialPanel luckySpinBuddyPanel = GameObject.Instantiate<UnlockSpecialPanel>(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Parent); ;
            if (luckySpinBuddyPanel == null)
            {
                return;
            }
            // The callback runs the subscribers, then clears the event and both flags, so a later
            // ApplyReward on the same instance takes another branch.
            luckySpinBuddyPanel.ConfigureKittyForLuckySpin(kitty, StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU(), delegate
            {
                if (OnCompletion != null)
                {
                    OnCompletion();
                }

                OnCompletion = null;
                ForcedLuckySpinFtu = false;
                ForcedLuckySpinFtuWin = false;
            });
            luckySpinBuddyPanel.Show();
        }
        else if(IsCommon)
        { 
            UnlockSpecialPanel panel = GameObject.Instantiate<UnlockSpecialPanel>(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Parent);
            if (panel != null)
            {
                // When no kitty was supplied, PlayerKitties creates a new one.
                var catAttributes = kitty ?? PlayerKitties.Instance.CreateKitty();
                panel.ConfigureKitty(catAttributes, foundRoomToBuild, ForceAddToHouse, HouseController.Instance.FtuReadyToRenovateFY02);
                panel.Show();
                // Stored so that other code can reach the open panel.
                ExplorationManager.Instance.CatUnlockSpecialPanel = panel;
                if(IsDailyReward)
                {
                    DataController.Instance.DailyRewardsCatUnlockSpecialPanel = panel;
                }
            }
        }
        else
        {
            // A common-rarity kittyItem in this branch shows nothing; only rarer cats get a panel.
            if (kittyItem.Attributes.rarity != KittyController.Rarity.Common)
            {
                // The collection is matched by catId.
                if (PlayerKitties.Instance.CatCollection.FirstOrDefault(x => x.catId == kittyItem.Attributes.catId) != null) //Reward not applied if already in collection
                {
                    return;
                }

                TorvaRa.MKLog.Log("===-=-=-=-=-=-=-=-= Instantiating Special panel under: " + (Parent != null ? Parent.name : "null"));
                UnlockSpecialPanel panel = GameObject.Instantiate<UnlockSpecialPanel>(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Parent);
                if (panel != null)
                {
                    // The force-add flag is always false here, whatever ForceAddToHouse holds.
                    panel.ConfigureKitty(kittyItem, foundRoomToBuild, false, HouseController.Instance.FtuReadyToRenovateFY02);
                    panel.Show();
                    ExplorationManager.Instance.CatUnlockSpecialPanel = panel;
                    if (IsDailyReward)
                    {
                        DataController.Instance.DailyRewardsCatUnlockSpecialPanel = panel;
                    }
                }
            }
        }
    }
	
	/// <summary>
	/// The screen position is ignored; the panel flow is the same as ApplyReward.
	/// </summary>
	public override void ApplyWithParticles(Vector3 originScreenPos)
	{
		ApplyReward();
	}
}
