/*
 * A reward that grants a shop furniture item and may show an unlock panel for it. After the base
 * reward, ApplyReward shows the lucky-spin tutorial panel when either forced flag is set.
 * Otherwise it shows the exploring panel when FoundExploring is set. If neither holds, no panel
 * appears. Both panels are instantiated from the PanelManager prefab under Parent.
 */
using UnityEngine;

[System.Serializable]
public class FurnitureReward : BaseReward
{
    [SerializeField]
    private ShopItem shopItem;
    private LocationItem location;
	[SerializeField, Range(0, 1)]
    protected float chance;
    public delegate void CompletionDelegate();
    public event CompletionDelegate OnCompletion;
    /// <summary>
    /// FoundExploring defaults to false, so this reward shows no panel unless that flag or a
    /// lucky-spin flag is set.
    /// </summary>
    public FurnitureReward(PlayerReward reward, ShopItem shopItem, bool foundExploring = false) : base(reward)
    {
        this.shopItem = shopItem;
        this.FoundExploring = foundExploring;
    }

    public ShopItem ShopItem { get { return shopItem; } }
    public LocationItem Location { get { return location; } }
    public Transform Parent { get; set; }
    public bool FoundExploring { get; set; }
    public float Chance { get { return chance; } set { chance = value; } }
    public bool ForcedLuckySpinFtu { get; set; }
    public bool ForcedLuckySpinFtuWin { get; set; }
    public bool IsDailyReward { get; set; }
    public bool ForceAddFurnitureToHouse { get; set; }

    public override void ApplyReward()
    {
        base.ApplyReward();
        if (ForcedLuckySpinFtu || ForcedLuckySpinFtuWin)
        {
            UnlockSpecialPanel panel = GameObject.Instantiate<UnlockSpecialPanel>(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Parent); ;
            if (panel == null)
            {
                return;
            }
            // Runs the subscribers, then clears the event and both flags, so the tutorial branch
            // is not taken again on this instance.
            panel.ConfigureShopItemForLuckSpin(shopItem, StoryMomentManager.Instance.IsFreePlayMomentOrCompletedFTU(), delegate
            {
                if (OnCompletion != null)
                {
                    OnCompletion();
                }
                OnCompletion = null;
                ForcedLuckySpinFtu = false;
                ForcedLuckySpinFtuWin = false;
            });
            panel.Show();
        }
        else if (FoundExploring)
        {
            UnlockSpecialPanel panel = GameObject.Instantiate<UnlockSpecialPanel>(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Parent);
            if (panel != null)
            {
                // The two calls differ only in the third argument, which carries IsDailyReward.
                if (IsDailyReward)
                {
                    panel.ConfigureShopItem(shopItem, true, true, false, false, HouseController.Instance.FtuReadyToRenovateFY02);
                }
                else
                {
                    panel.ConfigureShopItem(shopItem, true, false, false, false, HouseController.Instance.FtuReadyToRenovateFY02);
                }
                if (ForceAddFurnitureToHouse)
                {
                    // This is called before Show so the flag is already set when the panel
                    // appears.
                    panel.ForceAddToHouseNextShow();
                }
                panel.Show();
            }
        }
    }

	/// <summary>
	/// The screen position is ignored.
	/// </summary>
	public override void ApplyWithParticles(Vector3 originScreenPos)
	{
		ApplyReward();
	}
}
