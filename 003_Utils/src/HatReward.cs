/*
 * A reward that grants a hat. After the base reward, it shows an unlock panel under Parent only
 * when FoundExploring is set. FtuMode and FtuText are passed to the panel.
 */
using UnityEngine;

[System.Serializable]
public class HatReward : BaseReward
{
    [SerializeField]
    private ShopHatItem hatItem;
    private LocationItem location;
    [SerializeField, Range(0, 1)]
    protected float chance;

    public HatReward(PlayerReward reward, ShopHatItem hatItem, bool foundExploring = false) : base(reward)
    {
        this.hatItem = hatItem;
        this.FoundExploring = foundExploring;
    }
    
    public ShopHatItem HatItem { get { return hatItem; } }
    public LocationItem Location { get { return location; } }
    public Transform Parent { get; set; }
    public bool FoundExploring { get; set; }
    public bool FtuMode { get; set; }
    public string FtuText { get; set; }
    public float Chance { get { return chance; } set { chance = value; } }
    
	public override void ApplyReward()
    {
        base.ApplyReward();
        if (FoundExploring)
        {
            UnlockSpecialPanel panel = GameObject.Instantiate<UnlockSpecialPanel>(Singleton<PanelManager>.Instance.GetPanel<UnlockSpecialPanel>(), Parent);
            if (panel != null)
            {
                // FtuText is passed as it is, even when FtuMode is false.
                panel.ConfigureHatItem(hatItem, FtuMode, FtuText);
                panel.Show();
            }
        }
    }
	
	public override void ApplyWithParticles(Vector3 originScreenPos)
	{
		ApplyReward();
	}
}
