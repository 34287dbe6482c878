/*
 * Shows a quest description and refreshes, every frame, a countdown for the kitty's giveaway:
 * start time plus the quest duration in hours, minus now.
 */
using UnityEngine;
using TMPro;

public class QuestInfo : MonoBehaviour
{
    [SerializeField]
    private Transform container;

    [SerializeField]
    private TextMeshProUGUI timeRemaining;

    [SerializeField]
    private TextMeshProUGUI description;

    private CustomKittyAttributes kitty;

    public void Configure(CustomKittyAttributes kitty, string info)
    {
        this.kitty = kitty;

        description.text = info;
    }

    private void CalculateRemainingTime()
    {
        if (kitty == null)
            return;

        // A start of DateTime.MaxValue skips the update and leaves the label as it was. Otherwise,
        // a start at 10:00 with a 24-hour duration counts down to 10:00 the next day.
        if ((System.DateTime)kitty.giveawayStart < System.DateTime.MaxValue)
        {
            var giveawayEndDate = ((System.DateTime)kitty.giveawayStart).AddHours(PlayerDataManager.Instance.Quests.GiveawayQuestDuration);
            var timeLeft = giveawayEndDate - System.DateTime.Now;
            timeRemaining.text = Utils.Date.TimeFormat(timeLeft);
        }
    }

    private void Update()
    {
        CalculateRemainingTime();
    }
}
