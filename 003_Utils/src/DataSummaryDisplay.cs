/*
 * Fills a row of labels that summarize one saved user-data collection, local or remote, and passes
 * a button press on to a callback supplied with the data. Display must run before the button can
 * invoke anything.
 */
using UnityEngine;
using System;
using TorvaRa.Networking.UserData;
using TMPro;

public class DataSummaryDisplay : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI typeText = null;
	[SerializeField]
	private TextMeshProUGUI levelText = null;
	[SerializeField]
	private TextMeshProUGUI coinsText = null;
	[SerializeField]
	private TextMeshProUGUI gemsText = null;
	[SerializeField]
	private TextMeshProUGUI catsText = null;
	[SerializeField]
	private TextMeshProUGUI lastSaveText = null;

	private Action onSelected;

	public void Display(bool isLocal, MKUserDataCollection data, Action onSelected)
	{
		this.onSelected = onSelected;

		typeText.text = Translation.Get("MinoLio/UserData/Title/" + (isLocal ? "Local" : "Remote"));
		levelText.text = string.Format("{0} {1}", Translation.Get("Panels/Common/Term/Level"), data.GetInt("PlayerManager_Level", 1));
		coinsText.text = data.GetInt("PlayerCurrency_Coins", 0).ToString();
		gemsText.text = data.GetInt("PlayerCurrency_Gems", 0).ToString();
		catsText.text = data.GetInt("PlayerKitties_CollectionCount", 0).ToString();

		// A missing or unparsable save time falls back to the current time rather than leaving the
		// label blank.
		DateTime lastSave = GetLastSaveAsDateTime(data.GetString("MKUserData_LastSavedDateTime", string.Empty), DateTime.Now);

		lastSaveText.text = lastSave.ToString("MMM d, HH:mm:ss");
	}

	private DateTime GetLastSaveAsDateTime(string dateString, DateTime defaultValue)
	{
		DateTime date;
		if (string.IsNullOrEmpty(dateString) || !DateTime.TryParse(dateString, out date))
		{
			return defaultValue;
		}

		// Parsed values are converted with ToLocalTime before display.
		return date.ToLocalTime();
	}

	public void ButtonEvent_Selected()
	{
		// Until Display has been called there is no callback, so a press does nothing.
		if (onSelected != null)
		{
			onSelected();
		}
	}
}
