/*
 * Story moment that shows its picture sequence in PicturePanel, with DefaultReminderText as an
 * optional caption. When the panel completes, it optionally gifts coins and gems and applies each
 * hardware reward before base completion.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Moment Picture.asset", menuName = "KittyKeeper/StoryMoments/MomentPicture")]
public class StoryMomentPicture : StoryMoment
{
	[SerializeField]
	private PicturePanel.PictureData[] pictureSequence;

	[SerializeField]
	private bool autoCycle;

	[SerializeField]
	private bool giftStartingCoinsAndGems;

	[SerializeField]
	private HardwareReward[] hardwareRewards;

	public string Caption 
	{
		get 
		{
			return DefaultReminderText;
		}
	}

    public override bool IsUIMoment()
    {
		return true;
	} 

    public override void TriggerMoment()
    {
		base.TriggerMoment();

		TorvaRa.MKLog.Log("Trigger picture moment: " + this.name);

		PicturePanel panel = Singleton<PanelManager>.Instance.GetPanel<PicturePanel>();
		// Without the panel, the method returns without showing anything.
		if (panel == null) {
			return;
		}

		// TriggerComplete is passed as the completion delegate, so the rewards are applied when
		// the panel closes after its last picture.
		panel.ShowPicture(pictureSequence, TriggerComplete, autoCycle);

		if (!string.IsNullOrEmpty(this.Caption)) {
			panel.ShowCaption(this.Caption);
		} 
	} 

	protected override void TriggerComplete()
	{
		if (giftStartingCoinsAndGems) {
			// Adds coins and gems in amounts equal to PlayerDataManager's currency values, both
			// recorded as soft currency with the same source tag.
			PlayerCurrency.Instance.AddCoins (PlayerDataManager.Instance.Currency.Coins, PlayerCurrency.CurrencyTypes.Soft, "FTU_GiftBox", string.Empty);
			PlayerCurrency.Instance.AddGems (PlayerDataManager.Instance.Currency.Gems, PlayerCurrency.CurrencyTypes.Soft, "FTU_GiftBox", string.Empty);
		} 
		foreach (HardwareReward reward in this.hardwareRewards) {
			reward.ApplyReward ();
		} 

        base.TriggerComplete();
    } 

	public override void SetReminder()
	{
		// no reminder for picture
	} 
} 
