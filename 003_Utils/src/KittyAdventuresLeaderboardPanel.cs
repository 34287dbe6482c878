using Galrolio.Inputs;
using TorvaRa.Networking.Leaderboard;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Kitty Adventures Challenge Leaderboard Panel
/// </summary>
/// <seealso cref="Panel" />
public class KittyAdventuresLeaderboardPanel : Panel {


	#region Private Inspector Variables

	[Header("UI Components")]
	[SerializeField] Transform scrollContent                                = default;
	/// <summary>
	/// One cell is instantiated per leaderboard row under scrollContent, and every child of
	/// scrollContent is destroyed on hide or repopulate.
	/// </summary>
	[SerializeField] KittyAdventuresCell kittyAdventuresCellPrefab          = default;
	[SerializeField] TextMeshProUGUI timer                                  = default;
	[SerializeField] KittyButton storeButton                                = default;
	[SerializeField] KittyButton closeButton                                = default;
	[SerializeField] Transform backDecorations                              = default;
	[SerializeField] Transform frontDecorations                             = default;
	/// <summary>
	/// Indexed by zero-based leaderboard position, so only as many positions as there are sprites
	/// get a medal.
	/// </summary>
	[SerializeField] Sprite[] medals                                        = default;
	/// <summary>
	/// Order matters: index 0 is Sock, 1 Frisbee, 2 Toy, 3 Coffee, matching
	/// ConfigureWithChallengeItem and GetChallengeItemIndex.
	/// </summary>
	[SerializeField] Transform[] challengeItems                             = default;
	[SerializeField] TextMeshProUGUI description                            = default;
	[SerializeField] Sprite[] collectables                                  = default;
	#endregion


	#region Private C# Variables

	/// <summary>
	/// Cached in OnShow from the event; GetChallengeItemIndex reads it and will throw if the panel
	/// was never shown with an event.
	/// </summary>
	string challengeItem;
	#endregion


	#region Private Timer Variables

	/// <summary>
	/// Seconds of unscaled time since the last timer refresh, so the countdown keeps ticking while
	/// the game is paused or time scaled.
	/// </summary>
	float updateTimer                                                       = 0.0f;
	#endregion


	#region Private Challenge Variables

	KittyAdventureEvent kittyAdventureEvent                                 = null;
	#endregion


	#region Properties

	public KittyButton StoreButton { get { return storeButton; } }
	public KittyButton CloseButton { get { return closeButton; } }
	public Sprite[] Collectables { get { return collectables; } }
	#endregion


	#region Private Panel References

	StorePanel storePanel                                       = null;
	StorePanel StorePanel {
		get {
			if(storePanel == null) {
				storePanel = PanelManager.Instance.GetPanel<StorePanel>();
			}

			return storePanel;
		}
	}
	#endregion


	#region Panel Overrides
	protected override void OnShow() {
		base.OnShow();

		// Without an event the panel keeps whatever item, description and rows it showed last.
		if (kittyAdventureEvent != null) {
			challengeItem = kittyAdventureEvent.ChallengeItem;
			ConfigureWithChallengeItem(kittyAdventureEvent.ChallengeItem);
			UpdateLeaderboard();
			PopulateItemsUsingEvent();
		}
	}


    private void UpdateLeaderboard()
    {
        if (KittyAdventuresManager.IsKittyAdventuresDisabled) {
            return;
        }

		BetterSingleton<KittyAdventuresManager>.Instance.ServerQuery(KittyAdventuresManager.ServerQueryCalls.LeaderboardUpdate);
    }

	/// <summary>
	/// Show the panel along with the challenge
	/// </summary>
	/// <param name="kittyAdventureEvent">The kitty adventure event.</param>
	public void ShowWithAdventureEvent(KittyAdventureEvent kittyAdventureEvent) {

		// The event is stored even when null, so a later OnShow with a null event leaves the old
		// content in place.
		this.kittyAdventureEvent = kittyAdventureEvent;

		if(kittyAdventureEvent == null) {
			return;
		}

		Show();
	}


	protected override void OnHide() {

		ClearItems();

		base.OnHide();
	}


	public override void OnBackPressed() {
		base.OnBackPressed();
	}
	#endregion


	#region Updates

	private void Update() {

        if (KittyAdventuresManager.IsKittyAdventuresDisabled)
        {
            return;
        }

        // Refreshes the countdown about once per second rather than every frame; the refresh lands
        // on the frame after the total passes 1.0, so each interval runs a little over a second.
        if (updateTimer >= 1.0f) {
			UpdateTimer();
			updateTimer = 0.0f;
		}
		else {
			updateTimer += Time.unscaledDeltaTime;
		}
	}
	void UpdateTimer() {

		if(KittyAdventuresManager.CurrentChallenge == null){
			return;
		}

		if (!BetterSingleton<KittyAdventuresManager>.Instance.IsMinoLioAvailable) {
			// show as offline when MinoLio has crashed
			timer.text = "Offline";
			Debug.Log ("MinoLio is Unavailable : Check Internet");
		}
        else if (BetterSingleton<KittyAdventuresManager>.Instance.IsChallengeQueued)
        {
			// Before the challenge starts this counts down to the start, afterwards to the end of
			// the adventure.
			System.TimeSpan fullTimer = BetterSingleton<KittyAdventuresManager>.Instance.CurrentChallengeStarted ? BetterSingleton<KittyAdventuresManager>.Instance.AdventureTimeRemaining : BetterSingleton<KittyAdventuresManager>.Instance.TimeRemainingUntilAdventureStarts;
			timer.text = Utils.Date.TimeFormat(fullTimer);
		}
	}
	#endregion


	#region Medals

	/// <summary>
	/// Medals for Positions (1st, 2nd, 3rd), this only works for the first 3
	/// </summary>
	/// <param name="pos">pos: position in leaderboard</param>
	/// <returns></returns>
	public Sprite MedalForPosition(int pos) {
		// Positions past the medal sprites, such as 3 with three sprites, get no medal; a negative
		// position is not guarded.
		if(pos >= medals.Length) {
			return null;
		}

		return medals[pos];
	}
	#endregion


	#region Challenge Item

	/// <summary>
	/// Configures using a challenge item, this helps determine which image and description to use
	/// </summary>
	/// <param name="challengeItem">Challenge item.</param>
	public void ConfigureWithChallengeItem(string challengeItem) {

		// Disable all the challenge items
		foreach (Transform challenge in challengeItems)
			challenge.gameObject.SetActive(false);

		// An empty item means there is nothing to show, so the panel closes itself after all item
		// visuals are turned off.
		if (string.IsNullOrEmpty(challengeItem))
		{
			Hide();
			return;
		}

		// Configure the new selected item
		ConfigureDescription(challengeItem);

		// Matched by prefix, so names such as "Sock2" also select the sock visual; several ifs
		// could match at once, but these four prefixes cannot overlap.
		if (challengeItem.StartsWith("Sock"))
			challengeItems[0].gameObject.SetActive(true);
		
		if (challengeItem.StartsWith("Frisbee"))
			challengeItems[1].gameObject.SetActive(true);
	
		if (challengeItem.StartsWith("Toy"))
			challengeItems[2].gameObject.SetActive(true);

		if (challengeItem.StartsWith("Coffee"))
			challengeItems[3].gameObject.SetActive(true);
		
	}

	/// <summary>
	/// Gets the index of the challenge item.
	/// </summary>
	/// <returns>The challenge item index.</returns>
	public int GetChallengeItemIndex()
	{
		// Configure the new selected item

		if (challengeItem.StartsWith("Sock"))
			return 0;
		
		if (challengeItem.StartsWith("Frisbee"))
			return 1;
		
		if (challengeItem.StartsWith("Toy"))
			return 2;
		
		if (challengeItem.StartsWith("Coffee"))
			return 3;

		// Unknown items fall back to index 0, the same as Sock.
		return 0;

	}
	#endregion


	#region Description Configuration

	/// <summary>
	/// Configures the description.
	/// </summary>
	/// <param name="challengeItem">Challenge item.</param>
	public void ConfigureDescription(string challengeItem) {

		// Get the localized Item Name
		string itemName = Translation.Get("KittyAdventures/Challenge/{0}/ItemName/Plural", new object[] { challengeItem });

		// Get the Localized Description
		string text = Translation.Get("Panels/KittyAdventuresLeaderboardPanel/Description", new object[0]);
		
		// Replace the [COLLECTABLE] Tag with the collectable item
		text = text.Replace ("[COLLECTABLE]", string.Format ("<font=\"TruenoBd SDF\" material=\"TruenoBd SDF Pink Gradient\"><color=\"white\"><b>{0}</b></color></font>", Utils.StringHelpers.AddSpacesToSentence(itemName, true)));

		description.text = text;
	}
	#endregion


	#region Leaderboard
	void ClearItems() {

		// Clear Preview Items
		foreach (Transform child in scrollContent) {
			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// Populates the items using current event. This resides in the Challenge Event because of timing constraints.
	/// </summary>
	public void PopulateItemsUsingEvent() {

		if(kittyAdventureEvent == null) {
			return;
		}

		var leaderboard = kittyAdventureEvent.CurrentLeaderboard(false);

		// Existing rows are kept when the fetched leaderboard is empty or missing.
		if(leaderboard == null || leaderboard.Count < 1) {
			Debug.LogError("No leaderboard entries found");
			return;
		}

		ClearItems();

		for(int i = 0; i < leaderboard.Count; i++) {

			// Ranks start at 1, so row i is shown as i + 1.
			KittyAdventuresCell item = Instantiate(kittyAdventuresCellPrefab, scrollContent);

			if (item == null) {
				continue;
			}

			MKLeaderboardRow row = leaderboard[i];

			item.Configure(i + 1, row.user.name, row.score);
		}
	}
	#endregion


    #region Message


    /// <summary>
    /// Button callback for the info button, shows how the leaderboard works
    /// </summary>
    public void OnInfo()
    {
        MessagePanel.ShowMessage(MessagePanel.MessageType.TitleAndMessage, new string[] { "Leaderboard", "Collect challenge items to move up the leaderboard!" });
    }


    /// <summary>
    /// Button callback for the store button, selects store category 3
    /// </summary>
    public void OnStoreSelection()
    {
        // 3 is the store category index this button opens.
        StorePanel.ShowWithCategory(3);
    }
    #endregion
}
